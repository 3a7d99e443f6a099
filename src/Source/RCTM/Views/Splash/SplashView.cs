/*
 * Shows the splash screen until the game reports that initial loading has completed and at least
 * two seconds of unscaled time have passed. It then swaps to the main menu and creates a
 * LoadManager object. HandleEvent sets the flag that the coroutine started in TransitionIn polls
 * each frame. TransitionOut unloads the logo and background sprites and unregisters from game
 * state events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Sound;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
    public class SplashView : BaseView, IEventObserver
    {
        #region CONSTANTS
        private const float SPLASH_TIMEOUT_MILLISECONDS = 2000;
        #endregion

        #region ATTRIBUTES
        [SerializeField]
        private UnityEngine.UI.Image logo1;
        [SerializeField]
        private UnityEngine.UI.Image logo2;
        [SerializeField]
        private UnityEngine.UI.Image bg;

        private Stopwatch splashStopwatch;
        /// <summary>
        /// Set only by HandleEvent on INITIAL_LOADING_COMPLETED; the coroutine keeps the splash
        /// open while it is false.
        /// </summary>
        private bool isInitialLoadingDone;
        #endregion

        #region OVERRIDE METHODS
        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is GameStateEvent)
                if ((GameStateEvent)gameEvent == GameStateEvent.INITIAL_LOADING_COMPLETED)
                    isInitialLoadingDone = true;
        }
        #endregion

        #region CUSTOM METHODS
        private IEnumerator CloseSplashOnTimeout()
        {
            // Time.unscaledTime counts from application start, so the two-second minimum is
            // measured from startup rather than from when the splash opened, and time scale does
            // not affect it.
            while (!isInitialLoadingDone || Time.unscaledTime * 1000f < SPLASH_TIMEOUT_MILLISECONDS)
            {
                yield return null;
            }

            ViewManager.Instance.RemoveView(viewID);
            ViewManager.Instance.AddView((int) ViewID.MainMenu);

            // Start the game by opening the park:
            new GameObject("LoadManager").AddComponent<Evrivik.RCTM.Social.LoadManager>();
        }
        #endregion

        #region TRANSITIONS
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // Registers before the coroutine starts, so the completion event can set the flag from
            // the first frame onward.
            EventSystem.Register(this, typeof(GameStateEvent));

            // Start real time counter, else the game can be halted by the splash yet waiting before going to the main menu
            splashStopwatch = new Stopwatch();
            splashStopwatch.Start();

            // Watch timeout to see if the splash time needs to be closed without fully waiting for the game loading to finish
            CoroutineRunner.RunCoroutine(CloseSplashOnTimeout());

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            // Unloading Assets
            Resources.UnloadAsset(logo1.sprite);
            Resources.UnloadAsset(logo2.sprite);
            Resources.UnloadAsset(bg.sprite);

            splashStopwatch.Stop();
            splashStopwatch = null;

            EventSystem.Unregister(this, typeof(GameStateEvent));
            base.TransitionOut(onOutComplete);
        }
        #endregion
    }
}
