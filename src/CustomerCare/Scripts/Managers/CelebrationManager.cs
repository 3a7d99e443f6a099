/*
 * Shows the level-up celebration as a coroutine. A static flag stops a second run from starting
 * while one is in progress. If the park builder is open, the coroutine first waits for the build
 * picture and entrance customization views to close. It then swaps to the cruiser views and
 * dispatches the normal game state event. Next it waits for IsInNormalGameState and for no open
 * overlay, then plays the entrance VFX. Finally it shows one LevelUpView per gained level, each
 * after the previous one closes.
 */
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Coaster;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using UnityEngine;
using DG.Tweening;
using Copper.Utils;
using Evrivik.RCTM.Views;

public class CelebrationManager {

    public static CelebrationFXManager celebrationFXManager;
    public static bool levelUpCeremonyOngoing = false;


    public static bool IsInNormalGameState = true;

    public static void PlayLevelUpCelebration() {
        if (!levelUpCeremonyOngoing) {
            levelUpCeremonyOngoing = true;
            // The first level shown is the one after the last recorded level, so a last level of 4
            // with a current level of 6 shows views for 5 and 6.
            CoroutineRunner.RunCoroutine(PlayLevelUpCelebrationWhenReady(1 + PlayerLevel.lastPlayerLevel));
        }
    }

    static IEnumerator PlayLevelUpCelebrationWhenReady(int playerLevel) {
        var viewManager = ViewManager.Instance;

        if (viewManager.IsActiveView(ViewID.PARK_BUILDER)) {
            {
                // One half-second wait object is reused for every poll of the loop below.
                var endDelay = new WaitForSeconds(0.5f);
                while (viewManager.IsActiveView(ViewID.BUILD_PICTURE)
                    || viewManager.IsActiveView(ViewID.PARK_ENTRANCE_CUSTOMIZATION_VIEW)) {
                    yield return endDelay;
                }    
            }

            
            viewManager.RemoveView(ViewID.PARK_BUILDER, null, false);
            viewManager.AddView(ViewID.PARK_CRUISER, null);
            viewManager.AddView(ViewID.GAME_HUD_LITE, null);
            viewManager.AddView(ViewID.PARK_ENTRANCE_OPENING_CELEBRATION, null);
            EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState, null);
        }

        while (!IsInNormalGameState || ViewManager.Instance.IsOverlayOpen()) {
            yield return null;
        }
        MainHUDView.ClearScreen();
        ParkManager.currentPark.GetParkEntrance().PlayLevelUpVFX();
        for (int i = playerLevel, currentPlayerLevel = Account.Instance.PlayerLevel; i <= currentPlayerLevel; i++) {
            ViewManager.Instance.AddView(ViewID.LevelUpView, i);
            // Skipping a frame gives the newly added view a frame before the loop checks whether
            // it is still active.
            yield return null;
            while (ViewManager.Instance.IsActiveView(ViewID.LevelUpView)) {
                yield return null;
            }
        }

        // Clearing the flag lets the next PlayLevelUpCelebration call start a new run.
        CelebrationManager.levelUpCeremonyOngoing = false;
    }


}
