/*
 * Runs the main in-park heads-up display. It shows player level, park value, visitor count and
 * satisfaction, and soft, hard and heart currency, and holds the buttons that open settings, shop,
 * build, terraform, achievements and social views. It registers with EventSystem in Awake and
 * unregisters in OnDestroy. Game-state, coaster-building, wallet, UI and campaign events are
 * turned into an UpdateViewCommand and passed to SetMainHUDViewType, which resets the buttons,
 * refreshes values and then hides parts by layout and tutorial progress. Update polls the wallet
 * and simulation once a second. Most of this work waits until a ParkEntered event clears
 * notInPark.
 */
namespace Evrivik.RCTM.Views
{
    using Copper.Module.ViewManagerSystem;
    using Copper.Utils;
    using DG.Tweening;
    using Evrivik.RCTM.AI;
    using Evrivik.RCTM.Cardulum;
    using Evrivik.RCTM.Database;
    using Evrivik.RCTM.DeLorean;
    using Evrivik.RCTM.Events;
    using Evrivik.RCTM.GeneratedEnums;
    using Evrivik.RCTM.GameState;
    using Evrivik.RCTM.L10N;
    using Evrivik.RCTM.ParkEditor;
    using Evrivik.RCTM.Player;
    using Evrivik.RCTM.Sound;
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;
    using Evrivik.RCTM.IAP;
    using Evrivik.RCTM.Achievements;
    using Evrivik.RCTM.UI;

    /// <summary>
    /// Acts as both a managed view (UpdateView, TransitionIn, ViewGainedFocus) and an event
    /// observer (HandleEvent). Several fields start at -1 so that the first real value always
    /// differs and gets written to its text.
    /// </summary>
    public class MainHUDView : BaseView, IEventObserver
    {
        /// <summary>
        /// Player level at or above which the financial button is shown in SetMainHUDViewType. With
        /// the value 8, level 7 hides the button and level 8 shows it.
        /// </summary>
        private const int levelToReachForHeatmaps = 8;

        [SerializeField]
        private PlayerLevel playerLevel;
        [SerializeField]
        private RectTransform iconButtons;
        [SerializeField]
        private RectTransform dailyRewardButton;
        [SerializeField]
        private Button settingsButton;
        [SerializeField]
        private Button financialButton;
        [SerializeField]
        private Button buildMenuButton;
        [SerializeField]
        private Button terraformButton;
        [SerializeField]
        private GameObject missionGroup;
        [SerializeField]
        private Button shopButton;
        [SerializeField]
        private Button achievementButton;
        [SerializeField]
        private Button socialButton;
        [SerializeField]
        private Button marketingButton;
        [SerializeField]
        private GameObject bubbleGroup;
        [SerializeField]
        private RectTransform parkValueInfoBar;
        [SerializeField]
        private RectTransform peepsInfoBar;
        [SerializeField]
        private RectTransform happinessInfoBar;
        [SerializeField]
        private RectTransform softResourcesInfoBar;
        [SerializeField]
        private RectTransform hardResourcesInfoBar;
        [SerializeField]
        private RectTransform heartResourcesInfoBar;
        [SerializeField]
        private Image heartCurrencyIcon;


        /// <summary>
        /// Holds the running heart-icon animation, or null when none is running.
        /// UpdateHeartCurrencyTextAndAnimate waits while it is non-null, so animations for
        /// back-to-back currency events play one after another.
        /// </summary>
        private IEnumerator UpdateHeartCurrencyAndAnimateCoroutine;
        [SerializeField]
        private GameObject softResourcesAddButton;
        [SerializeField]
        private GameObject hardResourcesAddButton;

        [SerializeField]
        private Text parkValueText;
        [SerializeField]
        private Text peepsAmountText;
        [SerializeField]
        private Image peepSatisfactionIcon;
        [SerializeField]
        private Text peepSatisfactionText;
        [SerializeField]
        private Text softCashText;
        [SerializeField]
        private Text hardCashText;
        [SerializeField]
        private Text heartCashText;

        [SerializeField]
        private Text mainRedBadge;

        [SerializeField]
        private GameObject coinPrefab;
        [SerializeField]
        private GameObject ticketPrefab;
        [SerializeField]
        private Sprite[] emoticonSprite;

        [SerializeField]
        private Animator openingAnimator;

        [SerializeField]
        private GameObject[] developmentControls;

        [SerializeField]
        private GameObject achievementsCheckMark;
        [SerializeField]
        private ShopPromo shopPromo;
        [SerializeField]
        private RectTransform peepUpGreenArrow;

        [SerializeField]
        private GameObject parkEditModeToggle;
        [SerializeField]
        private GameObject parkNormalModeToggle;

        /// <summary>
        /// Flipped only by UI_ToggleEditMode, and it only switches which of the two toggle objects
        /// is visible.
        /// </summary>
        private bool isInParkEditMode = false;

        /// <summary>
        /// Request flag for the red badge count, which any code can raise through RefreshRedBadge.
        /// It starts true, so the first throttled Update tick in a park computes the badge.
        /// </summary>
        public static bool updateRedBadge = true;
        /// <summary>
        /// A pack waiting for its opening ceremony. Update hands it to CardInventory on any tick
        /// where the badge branch is not taken and none of the blocking conditions hold.
        /// </summary>
        public static CardPack triggerOpenPackCeremony = null;
        public static bool triggerOpenPackCeremonyLock;

        /// <summary>
        /// The last layout applied by SetMainHUDViewType. It is replayed on ParkEntered,
        /// FirstHeartReceived and the UpdateUI command, so the HUD comes back in the same layout.
        /// It is not serialized, so each load starts from ChangeToFullView.
        /// </summary>
        [NonSerialized]
        public UpdateViewCommand lastCommand = UpdateViewCommand.ChangeToFullView;

        public static bool ceremonyLock;
        /// <summary>
        /// These are true while RefreshLerpCurrency animates the matching text. Update and
        /// RefreshView skip that text meanwhile, so the polled value cannot overwrite the
        /// animation.
        /// </summary>
        private bool isLerpingSoftCurrency = false;
        private bool isLerpingHardCurrency = false;

        /// <summary>
        /// Non-null while ComputeRedBadge is running. Update checks it so that only one computation
        /// runs at a time.
        /// </summary>
        private IEnumerator ComputeRedBadgeCoroutine;

        /// <summary>
        /// The same array is passed to Register and Unregister, so the observer leaves exactly the
        /// event types it joined.
        /// </summary>
        private readonly Type[] eventsToListen =
        {
            typeof(GameStateEvent),
            typeof(AchievementEvents),
            typeof(CoasterBuildingEvent),
            typeof(WalletEvents),
            typeof(UIEvent),
            typeof(CampaignBoostEvents)
        };

        /// <summary>
        /// Earliest Time.time at which Update does its next polling pass, keeping polling to about
        /// once per second.
        /// </summary>
        private float nextTime = 0f;
        /// <summary>
        /// The cached values below are the ones last written to their texts; a text is rewritten
        /// only when the new value differs. Starting at -1 forces the first write: for example 0
        /// peeps differs from -1, so "0" is written.
        /// </summary>
        private float parkValue = -1;
        private int peepsAmount = -1;
        private float peepSatisfaction = -1;
        private float softCashAmount = -1;
        private float hardCashAmount = -1;
        private float heartCashAmount = -1;
        /// <summary>
        /// True until ParkEntered and again after ParkExited. While true, Update,
        /// SetMainHUDViewType and ConfirmQuitGame return at once.
        /// </summary>
        private Boolean notInPark = true;
        /// <summary>
        /// Layouts that SetMainHUDViewType knows. UpdateUI re-applies lastCommand. None and
        /// ViewTypeCount have no case there, so they only run the shared reset and the tutorial and
        /// level checks.
        /// </summary>
        public enum UpdateViewCommand
        {
            None,
            UpdateUI,
            ChangeToFullView,
            ChangeToOnlyInfoUIView,
            ChangeToOnlyInfoUIWithoutShopButtonsView,
            ChangeToOnlyLevelAndMoneyView,
            ChangeToOnlyLevelInfoView,
            ChangeToEmptyView,
            ViewTypeCount
        }

        /// <summary>
        /// Refreshed from MarketingCampaignsManager on ParkEntered and FirstHeartReceived.
        /// ShowAllInfoBars shows the heart bar only when this is true.
        /// </summary>
        private bool hasReceivedFirstHeart = false;

        /// <summary>
        /// Button handlers dispatch MainHUDUIButtonPressed before doing their own work, so
        /// listeners see the generic press first.
        /// </summary>
        public void UI_OpenSettings()
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed);
            ViewManager.Instance.AddView((int)ViewID.SETTINGS_MENU);
        }
        /// <summary>
        /// Only dispatches the terraform state; HandleEvent then receives TerraformEditorState and
        /// switches to the info-only layout.
        /// </summary>
        public void UI_TerraformButton()
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed);
            EventSystem.Dispatch<GameStateEvent>(GameStateEvent.TerraformEditorState);
        }

        /// <summary>
        /// Collapses the HUD to the info-only layout before adding the entity selection view, then
        /// plays the menu-open sound.
        /// </summary>
        public void UI_BuildButton()
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed);
            EventSystem.Dispatch<UIEvent>(UIEvent.BuildButtonPressed);
            SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
            ViewManager.Instance.AddView(ViewID.ParkEntitySelectionView);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen, 1f);
        }

        /// <summary>
        /// Dispatches the seasonal disable before FinanceButtonPressed, so seasonal listeners react
        /// before the finance listeners.
        /// </summary>
        public void UI_FinanceButton()
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed);
            EventSystem.Dispatch<SeasonalEvent>(SeasonalEvent.DisableSeasonal);
            EventSystem.Dispatch<UIEvent>(UIEvent.FinanceButtonPressed);
        }

        public void UI_DebugButton()
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.DebugButtonPressed);
            ViewManager.Instance.AddView((int)ViewID.DebugPlayerSettingsView);
        }

        /// <summary>
        /// Debug helper. It schedules a local notification one minute after TimeManager's current
        /// time and shows a dialog with that time in local long-time format. The dialog has no
        /// close button, so Ok is the only way out.
        /// </summary>
        public void UI_DebugPushNoteButton()
        {
            GameDialog gameDialog;
            DateTime pushTime = TimeManager.Instance.GetDateTime().Value.AddMinutes(1);
            NotificationsManager.Instance.ScheduleNotification(pushTime, "Here is a push note, enjoy!", NotificationType.SlimeTime);
            gameDialog = new GameDialog(string.Format("Push note scheduled for {0}\nPush the home button and wait!", pushTime.ToLocalTime().ToLongTimeString()));
            gameDialog.title = "Push Note Test";
            gameDialog.closeButtonEnabled = false;
            gameDialog.acceptButtonString = "Ok";
            ViewManager.Instance.AddView((int)ViewID.GameDialogView, gameDialog);
        }

        public void UI_ShowFacebookFriends()
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed);
            ViewManager.Instance.AddView((int)ViewID.SocialView);
        }

        /// <summary>
        /// Purely visual: it swaps which toggle object is active and changes no park state.
        /// </summary>
        public void UI_ToggleEditMode()
        {
            isInParkEditMode = !isInParkEditMode;
            parkEditModeToggle.SetActive(isInParkEditMode);
            parkNormalModeToggle.SetActive(!isInParkEditMode);
        }

        /// <summary>
        /// Connects to the store before the shop opens, switches the HUD to info-only, and
        /// dispatches ShopButtonPressed last, after the shop UI is open. The default None opens the
        /// shop with no category chosen.
        /// </summary>
        public void OpenShopUI(ShopCategoryEnum category = ShopCategoryEnum.None)
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed);
            InAppPurchaseManager.Instance.ConnectToStore();
            Shop.Instance.OpenShopUi(category);
            SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
            EventSystem.Dispatch<UIEvent>(UIEvent.ShopButtonPressed);
        }

        /// <summary>
        /// These wrappers exist because UI button bindings cannot pass an enum. Each opens the shop
        /// on one category.
        /// </summary>
        public void UI_OpenShop()
        {
            OpenShopUI(ShopCategoryEnum.None);
        }

        public void UI_OpenShopCoin()
        {
            OpenShopUI(ShopCategoryEnum.Coins);
        }

        public void UI_OpenShopTicket()
        {
            OpenShopUI(ShopCategoryEnum.Tickets);
        }

        public void UI_OpenShopCardsPack()
        {
            OpenShopUI(ShopCategoryEnum.CardsPack);
        }

        /// <summary>
        /// Debug toggles that hand the call straight to TimeManager and FPSGuard.
        /// </summary>
        public void UI_OpenCloseTimeManagement()
        {
            TimeManager.Instance.OpenCloseTimeManagementUi();
        }

        public void UI_OpenCloseQualitySettings()
        {
            FPSGuard.Instance.ToggleDebugMenuVisibility();
        }

        public void UI_OpenAchievements()
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed);
            ViewManager.Instance.AddView((int)ViewID.AchievementsView);
        }

        /// <summary>
        /// Sets the green arrow from the current campaign state before registering, so the arrow is
        /// correct even if no campaign event arrives later.
        /// </summary>
        public void Awake()
        {
            UpdatePeepGreenArrowState();
            EventSystem.Register(this, eventsToListen);
        }

        /// <summary>
        /// Unity stops a MonoBehaviour's coroutines when its GameObject is deactivated. A lerp cut
        /// short would leave its flag true and freeze the currency text, so the flags are cleared
        /// here.
        /// </summary>
        private void OnEnable()
        {
            isLerpingSoftCurrency = false;
            isLerpingHardCurrency = false;
        }


        /// <summary>
        /// Handles the event coming in
        /// </summary>
        public void HandleEvent(IComparable gameEvent, System.Object data)
        {
            // Each branch casts gameEvent to one of the registered enum types. Values of that type
            // without a case are ignored.
            if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent)gameEvent)
                {
                    // Sets notInPark, which freezes polling and layout changes until the next
                    // ParkEntered.
                    case GameStateEvent.ParkExited:
                        notInPark = true;
                        break;
                    case GameStateEvent.ParkEntered:
                        {
                            // The HUD may have been deactivated while outside a park; it is
                            // activated again so Update and its coroutines can run.
                            if (!isActiveAndEnabled)
                            {
                                gameObject.SetActive(true);
                            }
                            // Order matters here. notInPark must be false before
                            // SetMainHUDViewType, or that call returns early.
                            // hasReceivedFirstHeart must be read before it, because
                            // ShowAllInfoBars uses it.
                            notInPark = false;
                            hasReceivedFirstHeart = MarketingCampaignsManager.Instance.HasReceivedFirstHeart;
                            SetMainHUDViewType(lastCommand);

                            // Same steps as in Update, done at once instead of waiting for the
                            // next poll. Satisfaction is divided by 100 before the index lookup,
                            // so 75 is passed as 0.75. An index outside emoticonSprite keeps the
                            // previous sprite.
                            if (peepSatisfactionText != null)
                            {
                                float currentSatisfaction = SimulationManager.Instance.GetPeepsSatisfactionOnEnterPark();
                                if (currentSatisfaction != peepSatisfaction)
                                {
                                    peepSatisfaction = currentSatisfaction;
                                    peepSatisfactionText.text = Localization.Instance.StringFormatPercentage(peepSatisfaction);

                                    int peepOverallEmoticonIndex = SimulationParameters.GetPeepOverallSatisfactionIndex(peepSatisfaction/100);
                                    if (peepOverallEmoticonIndex >= 0 && peepOverallEmoticonIndex < emoticonSprite.Length)
                                    {
                                        peepSatisfactionIcon.sprite = emoticonSprite[peepOverallEmoticonIndex];
                                    }
                                }
                            }
                            // Plays the opening animation. StopMainHUDAnimatorWhenDone disables
                            // the animator again once it reaches its Finished state and then may
                            // start the tutorial.
                            openingAnimator.enabled = true;
                            CoroutineRunner.RunCoroutine(StopMainHUDAnimatorWhenDone());
                            break;
                        }
                    // Editor and overlay states shrink the HUD; the matching quit states and
                    // NormalGameState restore the full layout.
                    case GameStateEvent.NormalGameState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToFullView);
                        break;
                    case GameStateEvent.ParkEditorState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView);
                        break;
                    case GameStateEvent.TerraformEditorState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
                        break;
                    case GameStateEvent.CoasterBuildingState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView);
                        break;
                    case GameStateEvent.QuitCoasterBuildingState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToFullView);
                        break;
                    case GameStateEvent.HeatmapsState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
                        break;
                    case GameStateEvent.QuitHeatmapsState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToFullView);
                        break;
                    case GameStateEvent.OpenParkEditorHUDView:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
                        break;
					// Received but needs no HUD change.
					case GameStateEvent.CheckParkEntitiesConnections :
						break;
                }
            }
            else if (gameEvent is AchievementEvents) 
            {
                switch((AchievementEvents) gameEvent) 
                {
                    // Data that is not a bool is ignored, so the check mark keeps its current
                    // state.
                    case AchievementEvents.AchievementCheckMark :
                        if(data is bool) 
                        {
                            SetAchievementCheckMark((bool)data);
                        }
                        break;
                }
            }
            else if (gameEvent is CoasterBuildingEvent)
            {
                switch ((CoasterBuildingEvent)gameEvent)
                {
                    // A coaster test run hides the whole HUD. Returning to edit mode shows the
                    // info bars without the shop buttons, as in CoasterBuildingState.
                    case CoasterBuildingEvent.SwitchCoasterBuilderModeEditToRunTestMode :
                        SetMainHUDViewType(UpdateViewCommand.ChangeToEmptyView);
                        break;
                    case CoasterBuildingEvent.SwitchCoasterBuilderModeRunTestToEditMode :
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView);
                        break;
                }
            }
            else if (gameEvent is WalletEvents)
            {
                switch ((WalletEvents)gameEvent)
                {
                    // Refreshes and animates the heart counter. The call goes through the queueing
                    // coroutine, so several events in a row each get their own animation in turn.
                    case WalletEvents.HardCurrencyChanged:
                        CoroutineRunner.RunCoroutine(UpdateHeartCurrencyTextAndAnimate());
                        break;
                }
            }
            else if (gameEvent is UIEvent)
            {
                switch ((UIEvent)gameEvent)
                {
                    // Re-reads the flag and re-applies the current layout, so the heart bar
                    // appears without changing layout.
                    case UIEvent.FirstHeartReceived:
                       
                        hasReceivedFirstHeart = MarketingCampaignsManager.Instance.HasReceivedFirstHeart;
                        SetMainHUDViewType(lastCommand);
                        break;
                }
            }
            else if (gameEvent is CampaignBoostEvents)
            {
                switch ((CampaignBoostEvents)gameEvent)
                {
                    // Any change in campaign state re-evaluates whether visitor numbers are
                    // rising, which shows or hides the green arrow.
                    case CampaignBoostEvents.OnMarketingCampaignStateChanged:
                    case CampaignBoostEvents.OnCloseMarketingCampaignFeedBack:
                    case CampaignBoostEvents.OnTrainStationCampaignStopped:
                    case CampaignBoostEvents.OnTrainStationCampaignStarted:
                    case CampaignBoostEvents.OnBonusLerpingFinished:
                        UpdatePeepGreenArrowState();
                        break;
                }
            }
        }

        /// <summary>
        /// An UpdateViewCommand changes the layout. Any other data, including null, only refreshes
        /// the displayed values. ChangeToOnlyLevelAndMoneyView, None and ViewTypeCount have no case
        /// here and are ignored.
        /// </summary>
        public override void UpdateView(object data)
        {
            base.UpdateView(data);

            if (data is UpdateViewCommand)
            {
                UpdateViewCommand command = (UpdateViewCommand)data;
                switch (command)
                {
                    case UpdateViewCommand.UpdateUI:
                        SetMainHUDViewType(lastCommand);
                        break;
                    case UpdateViewCommand.ChangeToFullView:
                    case UpdateViewCommand.ChangeToOnlyInfoUIView:
                    case UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView:
                    case UpdateViewCommand.ChangeToOnlyLevelInfoView:
                    case UpdateViewCommand.ChangeToEmptyView:
                        SetMainHUDViewType(command);
                        break;
                }
            }
            else
            {
                RefreshView();
            }
        }

        public void Update()
        {

            // Outside a park nothing is polled. nextTime is not advanced either, so the first tick
            // after entering a park polls at once.
            if (notInPark)
            {
                return;
            }

            if (ParkManager.currentPark != null && Time.time >= nextTime)
            {
                // Texts are rewritten only when the wallet value differs from the cached one. A
                // running lerp skips its currency entirely.
                if (softCashText != null && !isLerpingSoftCurrency)
                {
                    float soft = Wallet.Instance.SoftCurrency;
                    if (soft != softCashAmount)
                    {
                        softCashAmount = soft;
                        softCashText.text = Localization.Instance.StringFormatGameCurrency(softCashAmount);
                    }
                }

                if (hardCashText != null && !isLerpingHardCurrency)
                {
                    float hard = Wallet.Instance.HardCurrency;
                    if (hard != hardCashAmount)
                    {
                        hardCashAmount = hard;
                        hardCashText.text = Localization.Instance.StringFormatGameCurrency(hardCashAmount);
                    }
                }

                // Update Total Peeps and Park Value
                if ((ParkManager.currentPark != null) && (ParkManager.currentPark.PeepSpawner != null))
                {
                    // A field that is not assigned in the inspector skips its part of the update.
                    if (peepSatisfactionText != null)
                    {
                        float currentSatisfaction = SimulationManager.Instance.GetPeepsSatisfactionOnEnterPark();
                        if (currentSatisfaction != peepSatisfaction)
                        {
                            peepSatisfaction = currentSatisfaction;
                            peepSatisfactionText.text = Localization.Instance.StringFormatPercentage(peepSatisfaction);

                            int peepOverallEmoticonIndex = SimulationParameters.GetPeepOverallSatisfactionIndex(peepSatisfaction/100);
                            if (peepOverallEmoticonIndex >= 0 && peepOverallEmoticonIndex < emoticonSprite.Length)
                            {
                                peepSatisfactionIcon.sprite = emoticonSprite[peepOverallEmoticonIndex];
                            }
                        }
                    }

                    if (peepsAmountText != null)
                    {
                        UpdatePeepAmountText();
                    }

                    if (parkValueText != null)
                    {
                        UpdateParkValueText();
                    }
                }

                // Update the red badge count
                if (mainRedBadge != null && updateRedBadge)
                {
                    if (ComputeRedBadgeCoroutine == null)
                    {
                        updateRedBadge = false;
                        ComputeRedBadgeCoroutine = ComputeRedBadge();
                        StartCoroutine(ComputeRedBadgeCoroutine);
                    }
                }
                else if (!PlayerLevel.isRefreshLerp && !ViewManager.Instance.IsOverlayOpen() && triggerOpenPackCeremony != null &&
                         !CelebrationManager.levelUpCeremonyOngoing && !TutorialManager.Instance.IsInSequence)
                {
                    CardInventory.Instance.StartOpenPackCeremony(triggerOpenPackCeremony);
                }

                // The next poll is one second after this tick whether or not any value changed.
                nextTime = Time.time + 1f;
            }
        }

        /// <summary>
        /// Flashes the given saving indicator for one second: red when online, white otherwise. An
        /// online save always flashes; an offline one flashes only if the indicator is not already
        /// showing.
        /// </summary>
        private IEnumerator ShowIsSaving(GameObject savingImage, bool online)
        {
            if (online || !savingImage.activeSelf)
            {
                if (online)
                {
                    savingImage.GetComponent<Image>().color = Color.red;
                }
                else
                {
                    savingImage.GetComponent<Image>().color = Color.white;
                }

                savingImage.SetActive(true);
                yield return new WaitForSeconds(1f);
                savingImage.SetActive(false);
            }

            yield return null;
        }

        /// <summary>
        /// Static reset to the default in-park screen. It closes the info panel through its own
        /// close command and removes the listed overlays. It then re-adds the default views and
        /// dispatches NormalGameState, which this view turns into the full layout.
        /// </summary>
        public static void ClearScreen()
        {
            // Close info panel.
            if (ViewManager.Instance.IsActiveView((int)ViewID.InfoPanelView))
            {
                InfoPanelView.InfoPanelViewCommandStruct infoPanelViewCommandStruct = new InfoPanelView.InfoPanelViewCommandStruct();
                infoPanelViewCommandStruct.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW;
                ViewManager.Instance.UpdateView((int)ViewID.InfoPanelView, infoPanelViewCommandStruct);
            }

            // Close card details overlay.
            if (ViewManager.Instance.IsActiveView((int)ViewID.CARD_DETAILS_VIEW))
            {
                ViewManager.Instance.RemoveView((int)ViewID.CARD_DETAILS_VIEW);
            }

            // Close card inventory view
            if (ViewManager.Instance.IsActiveView((int)ViewID.CARD_INVENTORY))
            {
                ViewManager.Instance.RemoveView((int)ViewID.CARD_INVENTORY);
            }

            // Close settings view
            if (ViewManager.Instance.IsActiveView((int)ViewID.SETTINGS_MENU))
            {
                ViewManager.Instance.RemoveView((int)ViewID.SETTINGS_MENU);
            }

            // Close facebook list view
            if (ViewManager.Instance.IsActiveView((int)ViewID.SocialView))
            {
                ViewManager.Instance.RemoveView((int)ViewID.SocialView);
            }

            // Close mission bubble
            MissionBubble.CloseMissionBubble();

            // Open Default views
            ViewManager.Instance.AddView((int)ViewID.CAMPAIGN_STATUS);
            ViewManager.Instance.AddView((int)ViewID.WALLET_STATUS);
            ViewManager.Instance.AddView((int)ViewID.MainHUDView);
            ViewManager.Instance.AddView((int)ViewID.SHOP_PROMO_PANEL);

            EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState);
        }

        // We set the updateRedBadge to true to tell the view to update the red badge
        public static void RefreshRedBadge()
        {
            updateRedBadge = true;
        }

        /// <summary>
        /// Counts cards that are not of the Color type, are marked new, and belong to a build-menu
        /// filter that is active. The loop has no yield, so the count is done within a single
        /// frame. For example, three new cards with one in an inactive filter give a badge of 2.
        /// </summary>
        private IEnumerator ComputeRedBadge()
        {
            int totalRedBadge = 0;
            int cardCount = CardDatabase.AllCardDatabase.Count;

            for (int i = 0; i < cardCount; ++i)
            {
                if (CardDatabase.AllCardDatabase[i].cardType != CardTypeEnum.Color)
                {
                    Card card = CardDatabase.AllCardDatabase[i].GetCard();

                    if (card != null && card.IsNewCard())
                    {
                        // Cards whose filter has no entry in buildMenuFilterBySubFilter are not
                        // counted.
                        if (CardDatabase.buildMenuFilterBySubFilter.ContainsKey(card.entityData.filter))
                        {
                            BuildMenuFilter filter = CardDatabase.buildMenuFilterBySubFilter[card.entityData.filter];
                            if (filter.isActive)
                            {
                                totalRedBadge++;
                            }
                        }
                    }
                }
            }

            // Update UI
            mainRedBadge.transform.parent.gameObject.SetActive(false);
            if (totalRedBadge > 0)
            {
                mainRedBadge.text = totalRedBadge.ToString();
                mainRedBadge.transform.parent.gameObject.SetActive(true);
            }

            // Cleared before the final yield, so Update can start a new run on its next tick.
            ComputeRedBadgeCoroutine = null;
            yield return null;
        }

        #region Refresh currency text

        /// <summary>
        /// The flag is set before the coroutine starts, so a poll in the same frame already skips
        /// the text. If softCashText is missing, nothing happens and the flag stays false.
        /// </summary>
        public void StartRefreshLerpSoftCurrency(float lastCurrency,float newCurrency)
        {
            if (softCashText)
            {
                isLerpingSoftCurrency = true;
                StartCoroutine(RefreshLerpCurrency(softCashText, lastCurrency, newCurrency));
            }
        }

        /// <summary>
        /// Same as the soft version. The integer amounts become floats when passed to
        /// RefreshLerpCurrency.
        /// </summary>
        public void StartRefreshLerpHardCurrency(int lastCurrency,int newCurrency)
        {
            if (hardCashText)
            {
                isLerpingHardCurrency = true;
                StartCoroutine(RefreshLerpCurrency(hardCashText, lastCurrency, newCurrency));               
            }
        }


        /// <summary>
        /// Waits 1.2 seconds, then counts from lastCurrency to newCurrency over 0.5 seconds and
        /// writes the formatted value every frame. Mathf.Lerp clamps t, so the last frame shows
        /// newCurrency exactly. For example, 100 to 200 shows 150 at 0.25 seconds.
        /// </summary>
        public IEnumerator RefreshLerpCurrency(Text currencyText,float lastCurrency, float newCurrency)
        {
            yield return new WaitForSeconds(1.2f);

            float startValue = lastCurrency;
            float endValue = newCurrency;

            float totalTime = 0.5f;
            float timeElapsed = 0;

            while (timeElapsed < totalTime)
            {
                timeElapsed += Time.deltaTime;
                float value = Mathf.Lerp(startValue, endValue, timeElapsed / totalTime);
                currencyText.text = Localization.Instance.StringFormatGameCurrency(value);
                yield return null;
            }
           
            // The flag to clear is chosen by comparing text references. Any text other than
            // softCashText clears the hard-currency flag.
            if (currencyText == softCashText)
            {
                isLerpingSoftCurrency = false;
            }
            else
            {
                isLerpingHardCurrency = false;
            }
               
        }
        #endregion

        /// <summary>
        /// Does nothing outside a park. First it re-enables the seven buttons that the tutorial can
        /// hide, refreshes the values and drops the back-button action. Then the chosen layout
        /// hides what it does not show. Tutorial and level checks run last, so they override the
        /// layout.
        /// </summary>
        public void SetMainHUDViewType(UpdateViewCommand command)
        {

            if (notInPark)
            {
                return;
            }

            // Resetting these buttons every call undoes hiding left by an earlier tutorial step or
            // layout.
            buildMenuButton.gameObject.SetActive(true);
            terraformButton.gameObject.SetActive(true);
            missionGroup.gameObject.SetActive(true);
            shopButton.gameObject.SetActive(true);
            achievementButton.gameObject.SetActive(true);
            socialButton.gameObject.SetActive(true);
            dailyRewardButton.gameObject.SetActive(true);
            RefreshView();
            UnregisterBackButtonAction();
            switch (command)
            {
                // Only the full layout is clickable and registers a back-button action, and only
                // outside a tutorial sequence.
                case UpdateViewCommand.ChangeToFullView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(true);
                    // Both the level widget and its parent carry a Button. They are enabled or
                    // disabled together so neither stays clickable alone.
                    playerLevel.gameObject.GetComponent<Button>().enabled = true;
                    playerLevel.transform.parent.gameObject.GetComponent<Button>().enabled = true;
                    ShowAllInfoBars(true, true);
                    iconButtons.gameObject.SetActive(true);
                    bubbleGroup.gameObject.SetActive(true);
                    dailyRewardButton.gameObject.SetActive(true);

                    if (!TutorialManager.Instance.IsInSequence)
                        RegisterBackButtonAction();

                    break;
                case UpdateViewCommand.ChangeToOnlyInfoUIView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(true);
                    playerLevel.gameObject.GetComponent<Button>().enabled = false;
                    playerLevel.transform.parent.gameObject.GetComponent<Button>().enabled = false;
                    // ShowAllInfoBars with false, false keeps the bars visible but not clickable
                    // and hides the add-currency buttons.
                    ShowAllInfoBars(false, false);
                    iconButtons.gameObject.SetActive(false);
                    bubbleGroup.gameObject.SetActive(false);
                    dailyRewardButton.gameObject.SetActive(false);
                    break;
                case UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(false); //levelgrid
                    playerLevel.gameObject.GetComponent<Button>().enabled = false;
                    playerLevel.transform.parent.GetComponent<Button>().enabled = false;
                    ShowAllInfoBars(false, false);
                    iconButtons.gameObject.SetActive(false);
                    bubbleGroup.gameObject.SetActive(false);
                    dailyRewardButton.gameObject.SetActive(false);
                    break;
                case UpdateViewCommand.ChangeToOnlyLevelAndMoneyView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(true);
                    playerLevel.gameObject.GetComponent<Button>().enabled = false;
                    playerLevel.transform.parent.gameObject.GetComponent<Button>().enabled = false;
                    ShowOnlyResourcesInfoBars();
                    iconButtons.gameObject.SetActive(false);
                    bubbleGroup.gameObject.SetActive(false);
                    dailyRewardButton.gameObject.SetActive(false);
                    break;
                case UpdateViewCommand.ChangeToOnlyLevelInfoView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(true);
                    playerLevel.gameObject.GetComponent<Button>().enabled = false;
                    playerLevel.transform.parent.gameObject.GetComponent<Button>().enabled = false;
                    HideAllInfoBars();
                    iconButtons.gameObject.SetActive(false);
                    bubbleGroup.gameObject.SetActive(false);
                    dailyRewardButton.gameObject.SetActive(false);
                    break;
                // The level buttons are not touched here because the level object is inactive
                // anyway.
                case UpdateViewCommand.ChangeToEmptyView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(false);
                    HideAllInfoBars();
                    iconButtons.gameObject.SetActive(false);
                    bubbleGroup.gameObject.SetActive(false);
                    dailyRewardButton.gameObject.SetActive(false);
                    break;
            }
            //hide button in tutorial step
            if (TutorialManager.Instance.isLoaded && TutorialManager.Instance.IsInSequence &&
                !TutorialManager.Instance.IsSequenceCompleted(1))
            {
                if (!TutorialManager.Instance.IsStepFinised(1, 4))//claim reward
                {
                    dailyRewardButton.gameObject.SetActive(false);
                }
                if (!TutorialManager.Instance.IsStepFinised(1, 5))//Build menu
                {
                    buildMenuButton.gameObject.SetActive(false);
                }
                if (!TutorialManager.Instance.IsStepFinised(1, 10))//Missions
                {
                    missionGroup.gameObject.SetActive(false);
                }
                if (!TutorialManager.Instance.IsStepFinised(1, 12))//Terraform
                {
                    terraformButton.gameObject.SetActive(false);
                }
                shopButton.gameObject.SetActive(false);
                achievementButton.gameObject.SetActive(false);
                socialButton.gameObject.SetActive(false);
            }

            // These run after the layout and tutorial checks, so an unmet level requirement hides
            // the button in every layout.
            financialButton.gameObject.SetActive(Account.Instance.PlayerLevel >= levelToReachForHeatmaps);
            marketingButton.gameObject.SetActive(Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockMarketing);
        }

        /// <summary>
        /// clickEnabled sets whether the bars react to taps; buttonEnabled shows or hides the
        /// add-currency buttons. The heart bar shows only after the first heart, and its button is
        /// found with GetComponentInChildren. It is clickable only when both conditions hold.
        /// </summary>
        private void ShowAllInfoBars(bool clickEnabled, bool buttonEnabled)
        {
            parkValueInfoBar.gameObject.SetActive(true);
            parkValueInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            peepsInfoBar.gameObject.SetActive(true);
            peepsInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            happinessInfoBar.gameObject.SetActive(true);
            happinessInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            softResourcesInfoBar.gameObject.SetActive(true);
            softResourcesInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            hardResourcesInfoBar.gameObject.SetActive(true);
            hardResourcesInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            heartResourcesInfoBar.gameObject.SetActive(hasReceivedFirstHeart);
            heartResourcesInfoBar.gameObject.GetComponentInChildren<Button>().enabled = (!hasReceivedFirstHeart) ? false : clickEnabled;
            softResourcesAddButton.gameObject.SetActive(buttonEnabled);
            hardResourcesAddButton.gameObject.SetActive(buttonEnabled);
        }

        private void HideAllInfoBars()
        {
            softResourcesAddButton.gameObject.SetActive(false);
            hardResourcesAddButton.gameObject.SetActive(false);
            parkValueInfoBar.gameObject.SetActive(false);
            peepsInfoBar.gameObject.SetActive(false);
            happinessInfoBar.gameObject.SetActive(false);
            softResourcesInfoBar.gameObject.SetActive(false);
            hardResourcesInfoBar.gameObject.SetActive(false);
            heartResourcesInfoBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows only the soft and hard currency bars, without their add buttons.
        /// </summary>
        private void ShowOnlyResourcesInfoBars()
        {
            softResourcesAddButton.gameObject.SetActive(false);
            hardResourcesAddButton.gameObject.SetActive(false);
            parkValueInfoBar.gameObject.SetActive(false);
            peepsInfoBar.gameObject.SetActive(false);
            happinessInfoBar.gameObject.SetActive(false);
            softResourcesInfoBar.gameObject.SetActive(true);
            hardResourcesInfoBar.gameObject.SetActive(true);
            heartResourcesInfoBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike the polled values, satisfaction here is always rewritten and comes from
        /// GetPeepsSatisfaction(true). Soft and hard currency respect the lerp flags. Heart
        /// currency is written whenever it changed, even during its icon animation.
        /// </summary>
        private void RefreshView()
        {
            playerLevel.Refresh(false);

            // Update Total Peeps and Park Value
            UpdateParkValueText();
            UpdatePeepAmountText();
            peepSatisfactionText.text = Localization.Instance.StringFormatPercentage(SimulationManager.Instance.GetPeepsSatisfaction(true));

            // Fill Data for BottomBar
            float money = Wallet.Instance.SoftCurrency;
            if (softCashText != null && !isLerpingSoftCurrency)
            {
                if (money != softCashAmount)
                {
                    softCashAmount = money;
                    softCashText.text = Localization.Instance.StringFormatGameCurrency(softCashAmount);
                }
            }

            money = Wallet.Instance.HardCurrency;
            if (hardCashText != null && !isLerpingHardCurrency)
            {
                if (money != hardCashAmount)
                {
                    hardCashAmount = money;
                    hardCashText.text = Localization.Instance.StringFormatGameCurrency(hardCashAmount);
                }
            }

            money = Wallet.Instance.HeartCurrency;

            if (money != heartCashAmount)
            {
                heartCashAmount = money;
                heartCashText.text = Localization.Instance.StringFormatGameCurrency(heartCashAmount);
            }

            // Shop promo
            shopPromo.RefreshPromotionPanel(ShopCategoryEnum.None);
        }

        /// <summary>
        /// Each time the view comes in, the back button is bound to the quit confirmation and every
        /// development control is hidden. This happens before the base transition runs.
        /// </summary>
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            this.OnBackButtonPressed = new InputSystem.BackButtonPressedHandler(ConfirmQuitGame);
            if (developmentControls != null)
            {
                for (int i = 0, n = developmentControls.Length; i < n; ++i)
                {
                    developmentControls[i].SetActive(false);
                }
            }

            base.TransitionIn(onInComplete);
        }

        /// <summary>
        /// A park value of exactly 1 is shown as 0; any other value is shown as it is, so 1.5 shows
        /// 1.5.
        /// </summary>
        private void UpdateParkValueText()
        {
            float currentParkValue = SimulationManager.Instance.ParkValue;
            if (currentParkValue != parkValue)
            {
                parkValue = currentParkValue;
                parkValueText.text = Localization.Instance.StringFormatParkValue((parkValue != 1) ? parkValue : 0, false);
            }
        }

        /// <summary>
        /// Waits until no heart animation is running, then starts a new one through
        /// CoroutineRunner. Because CoroutineRunner is used rather than this view, the animation is
        /// independent of this view's own coroutines.
        /// </summary>
        private IEnumerator UpdateHeartCurrencyTextAndAnimate()
        {
            while (UpdateHeartCurrencyAndAnimateCoroutine != null)
            {
                yield return null;
            }
            UpdateHeartCurrencyAndAnimateCoroutine = DoUpdateHeartCurrencyTextAndAnimate();
            CoroutineRunner.RunCoroutine(UpdateHeartCurrencyAndAnimateCoroutine);
        }

        /// <summary>
        /// Enlarges the icon by 0.25 on each axis over 0.2 seconds, for example scale 1 to 1.25. It
        /// then writes the new amount and tweens back to the original scale. The lock is cleared
        /// without waiting for the shrink tween.
        /// </summary>
        private IEnumerator DoUpdateHeartCurrencyTextAndAnimate()
        {
            Vector3 originalScale = heartCurrencyIcon.transform.localScale;
            Vector3 boostedScale = new Vector3(originalScale.x + 0.25f, originalScale.y + 0.25f, originalScale.z + 0.25f);
            heartCurrencyIcon.transform.DOScale(boostedScale, 0.2f);
            yield return new WaitForSeconds(0.2f);

            heartCashAmount = Wallet.Instance.HeartCurrency;
            heartCashText.text = Localization.Instance.StringFormatGameCurrency(heartCashAmount);
            heartCurrencyIcon.transform.DOScale(originalScale, 0.2f);
            UpdateHeartCurrencyAndAnimateCoroutine = null;
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides any base OnDestroy. It unregisters
        /// with the same array used in Awake.
        /// </summary>
        new public void OnDestroy()
        {
            // Unregister from the game event
            EventSystem.Unregister(this, eventsToListen);
        }

        /// <summary>
        /// Waits frame by frame until layer 0 reaches the state named Finished. If the animator is
        /// inactive or disabled, the loop ends at once.
        /// </summary>
        private IEnumerator StopMainHUDAnimatorWhenDone()
        {
            while (openingAnimator.isActiveAndEnabled && !openingAnimator.GetCurrentAnimatorStateInfo(0).IsName("Finished"))
            {
                yield return null;
            }

            openingAnimator.enabled = false;
            // Start tutorial.
            if (ParkManager.currentParkManager.startTutorial)
            {
                EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "GameStart");
                ParkManager.currentParkManager.startTutorial = false;
            }
        }

        public Button GetSettingsButton()
        {
            return settingsButton;
        }

        private void SetAchievementCheckMark(bool isOn) 
        {
            achievementsCheckMark.SetActive(isOn);
        }

        /// <summary>
        /// Bound to the back button in TransitionIn and ignored outside a park. Accepting the
        /// dialog calls QuitGame; the close button dismisses it without quitting.
        /// </summary>
        private void ConfirmQuitGame()
        {
            if (notInPark)
            {
                return;
            }

            Localization localizationInstance = Localization.Instance;
			GameDialog gameDialog = new GameDialog(localizationInstance.GetLocalizedString("quit_game__confirm_message"));
			gameDialog.title = localizationInstance.GetLocalizedString("quit_game__title");
			gameDialog.acceptButtonString = localizationInstance.GetLocalizedString("generic__yes");
			gameDialog.acceptButtonCallback = QuitGame;
			gameDialog.closeButtonEnabled = true;
			ViewManager.Instance.AddView((int)ViewID.GameDialogView, gameDialog);
        }

        /// <summary>
        /// The optional object parameter lets this method serve as the dialog's accept callback.
        /// The data is ignored.
        /// </summary>
        private void QuitGame(System.Object data = null)
        {
            ParkManager.currentParkManager.CloseGame(string.Empty, string.Empty);
        }

        /// <summary>
        /// While a tutorial sequence runs, the base focus handling is skipped.
        /// </summary>
        public override void ViewGainedFocus()
        {
            if (!TutorialManager.Instance.IsInSequence)
            {
                base.ViewGainedFocus();
            }

        }

        #region Peeps

        /// <summary>
        /// With no park, "0" is shown without touching the cache, so the next real count is always
        /// compared with the last value that was cached. Otherwise the count is written only when
        /// it changes.
        /// </summary>
        private void UpdatePeepAmountText()
        {
            if (ParkManager.currentPark == null)
            {
                peepsAmountText.text = "0";
                return;
            }

            int amountOfPeeps = ParkManager.currentPark.PeepSpawner.GetAmountOfPeeps();
            if (amountOfPeeps != peepsAmount)
            {
                peepsAmount = amountOfPeeps;
                peepsAmountText.text = peepsAmount.ToString("0");
            }
        }

        #endregion

        /// <summary>
        /// The arrow shows only while MarketingCampaignsManager reports the visitor bonus rising.
        /// It is set in Awake and again on campaign events.
        /// </summary>
        private void UpdatePeepGreenArrowState()
        {
            peepUpGreenArrow.gameObject.SetActive(MarketingCampaignsManager.Instance.PeepBonusIsGoingUp());
        }
    }
}
