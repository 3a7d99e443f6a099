/*
 * Shows one tutorial step and decides when it ends. UpdateView takes the step's
 * TutorialSequenceData, clears the static counters, localizes the text and sets up the panel, the
 * block panels, the buttons and the marker. Each frame, Update looks up the step's triggerId in
 * stepConditions and calls TutorialManager.FinishStep once the condition holds, while the step is
 * still the manager's current one. The static counters and entity fields are shared state that
 * nothing in this class raises; the conditions only read them. The static Check methods dispatch
 * named tutorial triggers, and the Give and Fill helpers prepare the game state for particular
 * steps.
 */
using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// The tutorial's step on screen (view ViewID.Tutorial, opened by TutorialManager with the step's
    /// TutorialSequenceData): the text panel where the step puts it, the blocking panels, the marker on the point of
    /// interest and the skip button. A step whose triggerId names something the player has to do ends when the game
    /// reports it (the counters TutorialManager fills from TutorialEvent); a step without one ends on the panel's tap.
    /// The static checks announce, as tutorial triggers, the moments the later sequences start on.
    /// </summary>
    public class TutorialView : BaseView
    {
        /// <summary>
        /// Used in three places: the PlaceMerryGoRound condition, the upgrade check and
        /// FillMerryGoRoundNow.
        /// </summary>
        public const string MERRY_GO_ROUND_CARD_ID = "FlatRide_MerryGoRound";
        /// <summary>
        /// Pack ids that GivePack looks up with CardPack.GetCardPackOfPackId.
        /// </summary>
        public const string TUTORIAL_07_PACK_ID = "Pack_Tutorial_07";
        public const string TUTORIAL_09_PACK_ID = "Pack_Tutorial_09";

        // What the game reports to the tutorial (TutorialManager.HandleEvent).
        public static Vector3 LastDestinationPosition;
        public static ParkEntity LastHoldEntity;
        public static ParkEntity LastTapEntity;
        public static bool IsPlacementValid;
        /// <summary>
        /// Every counter is tested as greater than zero, so a single reported action is enough to
        /// end its step.
        /// </summary>
        public static int needMoveCamera;
        public static int needZoomCamera;
        public static int needRotateCamera;
        public static int coasterChangeCounter;
        public static int coasterChangeNodeAngle;
        public static int coasterChangeNodeHeight;
        public static int coasterInsertMenu;
        public static int coasterValidateCoaster;
        public static int coasterTestCoaster;
        public static int coasterExitCoaster;
        /// <summary>
        /// Vetoes the CoasterTrackIsClosed condition: a closed track that is also too long does not
        /// end the step.
        /// </summary>
        public static bool coasterTooLongCoaster;
        public static bool coasterTrackIsClosed;
        public static bool lastNodeSelected;

        [SerializeField] private RectTransform panel;
        [SerializeField] private Text text;
        [SerializeField] private Button nextButton;
        [SerializeField] private Button skipButton;
        [SerializeField] private GameObject fullBlockPanel;
        [SerializeField] private GameObject partialBlockPanel;
        [SerializeField] private GameObject grayedBlockPanel;
        [SerializeField] private RectTransform marker;

        /// <summary>
        /// UpdateView sets this to true, and it is set to false before every FinishStep call. A
        /// step therefore cannot be finished twice, once by Update and again by a tap in the same
        /// frame.
        /// </summary>
        [NonSerialized] public bool isInView;

        /// <summary>
        /// The data from the last UpdateView. Update compares it by reference with
        /// TutorialManager's currentTuto.
        /// </summary>
        private TutorialSequenceData step;

        /// <summary>The step's end conditions by triggerId: the step ends when its condition holds.</summary>
        private static readonly Dictionary<string, Func<bool>> stepConditions = new Dictionary<string, Func<bool>>
        {
            { "MoveCamera", () => needMoveCamera > 0 },
            { "ZoomCamera", () => needZoomCamera > 0 },
            { "RotateCamera", () => needRotateCamera > 0 },
            { "ChangeNode", () => coasterChangeCounter > 0 },
            { "ChangeNodeAngle", () => coasterChangeNodeAngle > 0 },
            { "ChangeNodeHeight", () => coasterChangeNodeHeight > 0 },
            { "CoasterInsertMenu", () => coasterInsertMenu > 0 },
            { "CoasterValidateCoaster", () => coasterValidateCoaster > 0 },
            { "CoasterTestCoaster", () => coasterTestCoaster > 0 },
            { "CoasterExitCoaster", () => coasterExitCoaster > 0 },
            { "CoasterTrackIsClosed", () => coasterTrackIsClosed && !coasterTooLongCoaster },
            { "TapEntity", () => LastTapEntity != null },
            { "HoldEntity", () => LastHoldEntity != null },
            { "PlacementValid", () => IsPlacementValid },
            { "PlaceMerryGoRound", () => ParkManager.currentPark.GetParkEntitiesById(MERRY_GO_ROUND_CARD_ID).Count > 0 },
        };

        /// <summary>
        /// Listeners are added once for each instance. A button missing from the prefab is simply
        /// not wired.
        /// </summary>
        void Awake()
        {
            if (nextButton != null)
            {
                nextButton.onClick.AddListener(UI_Next);
            }
            if (skipButton != null)
            {
                skipButton.onClick.AddListener(UI_Skip);
            }
        }

        public override void UpdateView(object data)
        {
            // Any other data type gives null, and the view keeps its previous step unchanged.
            TutorialSequenceData tuto = data as TutorialSequenceData;
            if (tuto == null)
            {
                return;
            }
            step = tuto;
            // Counters are cleared before the step becomes active. Otherwise an action done
            // earlier would end it at once: for example, needMoveCamera left at 1 would finish a
            // MoveCamera step on the first Update.
            ResetCounters();
            isInView = true;

            // A step with no text shows an empty panel. Otherwise each entry is a localization key
            // and becomes one line of the panel.
            string[] lines = tuto.text ?? new string[0];
            string[] localized = new string[lines.Length];
            for (int i = 0; i < lines.Length; i++)
            {
                localized[i] = Localization.Instance.GetLocalizedString(lines[i]);
            }
            text.text = string.Join("\n", localized);

            // Both anchors are set to the same point, so the panel is anchored to a point and
            // sizeDelta is its real size.
            panel.anchorMin = new Vector2(tuto.panelAnchorHorizontal, tuto.panelAnchorVertical);
            panel.anchorMax = panel.anchorMin;
            panel.pivot = new Vector2(tuto.panelPivotHorizontal, tuto.panelPivotVertical);
            panel.anchoredPosition = new Vector2(tuto.panelPositionHorizontal, tuto.panelPositionVertical);
            // A width of zero or less keeps the prefab's width. Only the horizontal size is
            // overridden.
            if (tuto.panelWidth > 0f)
            {
                panel.sizeDelta = new Vector2(tuto.panelWidth, panel.sizeDelta.y);
            }
            // Flipping uses a negative x scale, which mirrors the panel horizontally around its
            // pivot.
            panel.localScale = new Vector3(tuto.flip ? -1f : 1f, 1f, 1f);
            text.transform.localScale = panel.localScale;

            fullBlockPanel.SetActive(tuto.fullBlockPanel);
            partialBlockPanel.SetActive(tuto.partialBlockPanel);
            grayedBlockPanel.SetActive(tuto.grayedBlockPanel);
            skipButton.gameObject.SetActive(tuto.canSkip);
            // The next button shows only for steps that nothing else ends; steps with a condition
            // wait for the player's action.
            nextButton.gameObject.SetActive(!HasCondition(tuto));
            if (tuto.triggerId == "PlaceMerryGoRound")
            {
                EventSystem.Dispatch(GameStateEvent.OpenParkEditorHUDView); // the drag step left the editor's HUD closed (ParkEditor)
            }

            // The marker is placed last, after the panel layout is set.
            PlaceMarker(tuto);
        }

        void Update()
        {
            // Skips the check when the view is idle or the manager has moved on to another step,
            // so only the current step can be finished from here.
            if (!isInView || step == null || TutorialManager.Instance.currentTuto != step)
            {
                return;
            }
            Func<bool> condition;
            // A null or unknown triggerId never ends the step here; such a step ends only through
            // UI_Next or UI_Skip.
            if (step.triggerId != null && stepConditions.TryGetValue(step.triggerId, out condition) && condition())
            {
                // Cleared first so the next frame does not call FinishStep again.
                isInView = false;
                TutorialManager.Instance.FinishStep();
            }
        }

        /// <summary>A step ends by its condition, or by the player's action that triggers the next step.</summary>
        private static bool HasCondition(TutorialSequenceData tuto)
        {
            // Looks up the following step of the same sequence, which may be null.
            TutorialSequenceData next = TutorialManager.GetTutorial(tuto.sequence, tuto.step + 1);
            // && binds tighter than ||. A known triggerId such as "TapEntity" gives true, and so
            // does a next step with a non-empty sequenceTrigger. With neither, the result is false
            // and the tap ends the step.
            return tuto.triggerId != null && stepConditions.ContainsKey(tuto.triggerId) || next != null && !string.IsNullOrEmpty(next.sequenceTrigger);
        }

        private void PlaceMarker(TutorialSequenceData tuto)
        {
            // The marker is looked for only when the step's flag is set and a name is given.
            // GameObject.Find searches active objects by name.
            GameObject pointOfInterest = tuto.marker && !string.IsNullOrEmpty(tuto.pointOfInterest)
                ? GameObject.Find(tuto.pointOfInterest)
                : null;
            // The marker stays hidden when no object is found.
            marker.gameObject.SetActive(pointOfInterest != null);
            if (pointOfInterest == null)
            {
                return;
            }
            marker.position = pointOfInterest.transform.position;
            float angle;
            // Invariant culture makes "12.5" parse the same on every device locale. A null or
            // unparsable angle keeps the marker's previous rotation.
            if (float.TryParse(tuto.markerAngle, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out angle))
            {
                marker.localRotation = Quaternion.Euler(0f, 0f, angle);
            }
        }

        /// <summary>
        /// Clears the counters and entity fields listed below, so a new step starts from zero for
        /// these.
        /// </summary>
        private static void ResetCounters()
        {
            needMoveCamera = 0;
            needZoomCamera = 0;
            needRotateCamera = 0;
            coasterChangeCounter = 0;
            coasterChangeNodeAngle = 0;
            coasterChangeNodeHeight = 0;
            coasterInsertMenu = 0;
            coasterValidateCoaster = 0;
            coasterTestCoaster = 0;
            coasterExitCoaster = 0;
            LastTapEntity = null;
            LastHoldEntity = null;
            IsPlacementValid = false;
        }

        /// <summary>Hides the grayed block while a celebration plays over the step.</summary>
        public void ResetBlockGrayed()
        {
            grayedBlockPanel.SetActive(false);
        }

        /// <summary>The panel's tap: ends a step that waits for nothing else.</summary>
        public void UI_Next()
        {
            // A tap does nothing while the step waits for an action, so the player cannot tap past
            // a step that needs something done.
            if (!isInView || step == null || HasCondition(step))
            {
                return;
            }
            isInView = false;
            TutorialManager.Instance.FinishStep();
        }

        public void UI_Skip()
        {
            // Checked here as well as by hiding the button, so a call from code also respects
            // canSkip.
            if (step == null || !step.canSkip)
            {
                return;
            }
            isInView = false;
            // The only FinishStep call here that passes true.
            TutorialManager.Instance.FinishStep(true);
        }

        private static void Trigger(string sequenceTrigger)
        {
            // The trigger name is carried as the event's argument with TutorialEvent.Tutorial.
            EventSystem.Dispatch(TutorialEvent.Tutorial, sequenceTrigger);
        }

        public static void CheckCanUpgradeMerryGoRound()
        {
            // Null when the player does not own the card; then no trigger is sent.
            Card card = CardInventory.Instance.GetOwnedCardById(MERRY_GO_ROUND_CARD_ID);
            if (card != null && card.IsUpgradable())
            {
                Trigger("CanUpgradeMerryGoRound");
            }
        }

        public static void CheckReceiveMechaBooth()
        {
            // Dispatched with no condition, whenever it is called.
            Trigger("ReceiveMechaBooth");
        }

        public static void CheckReceiveInfoBooth()
        {
            Trigger("ReceiveInfoBooth");
        }

        public static void CheckReceiveJanitorBooth()
        {
            Trigger("ReceiveJanitorBooth");
        }

        /// <summary>Once the player holds the tickets a paid marketing campaign costs, its tutorial may start.</summary>
        public static void CheckOnEnoughTicket()
        {
            MarketingBonusData marketing = SimulationParameters.GetMarketingBonusValue();
            // Missing marketing data sends nothing. For example, 50 tickets against a paidPrice of
            // 50 sends EnoughTicket.
            if (marketing != null && Wallet.Instance.HardCurrency >= marketing.paidPrice)
            {
                Trigger("EnoughTicket");
            }
        }

        public static void CheckReceiveColor(CardPack pack)
        {
            if (pack == null || pack.cards == null)
            {
                return;
            }
            // Returns at the first Color card, so one pack sends the trigger at most once.
            foreach (Card card in pack.cards)
            {
                if (card.entityData != null && card.entityData.cardType == CardTypeEnum.Color)
                {
                    Trigger("ReceiveColor");
                    return;
                }
            }
        }

        /// <summary>The sequences these start carry the level they need (triggerLevel); TutorialManager checks it.</summary>
        public static void CheckLevelUpForCoaster()
        {
            Trigger("LevelUpForCoaster");
        }

        public static void CheckLevelUpForParkExpansion()
        {
            Trigger("LevelUpForParkExpansion");
        }

        /// <summary>Fills the merry-go-round's cash so that the collect mission can be done at once.</summary>
        public static void FillMerryGoRoundNow()
        {
            // With no current park there is nothing to fill.
            if (!ParkManager.currentPark)
            {
                return;
            }
            foreach (ParkEntity entity in ParkManager.currentPark.GetParkEntitiesById(MERRY_GO_ROUND_CARD_ID))
            {
                // Entities without a CollectableBrick are skipped.
                CollectableBrick brick = entity.construction.GetBrick<CollectableBrick>();
                if (brick != null)
                {
                    brick.FillCash();
                }
            }
        }

        public static void GivePackTutorial07()
        {
            GivePack(TUTORIAL_07_PACK_ID);
        }

        public static void GivePackTutorial09()
        {
            GivePack(TUTORIAL_09_PACK_ID);
        }

        private static void GivePack(string packId)
        {
            // An unknown pack id gives null, and no pack is given.
            CardPack packData = CardPack.GetCardPackOfPackId(packId);
            if (packData == null)
            {
                return;
            }
            // A fresh pack is generated from the definition, opened, and only then handed to the
            // opening ceremony.
            CardPack pack = new CardPack();
            pack.Generate(packData);
            pack.OpenPack();
            CardInventory.Instance.StartOpenPackCeremony(pack);
        }
    }
}
