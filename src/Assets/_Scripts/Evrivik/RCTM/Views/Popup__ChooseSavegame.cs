/*
 * Asks the player to choose between the online and the local save when both exist. Start fills two
 * columns, one from the online player info and one from the local player info. UpdateView receives
 * a bool that switches between the Facebook variant (true) and the Game Center or Google Play
 * variant (false), and sets the message and which controls are visible. Each UI handler tells
 * SocialPlatformsManager which save to keep and then closes the popup. The handlers differ on
 * whether they also restore the park menus, which depends on whether the loading screen is up and
 * which variant is shown.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Social;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class ChooseSaveGamePopupView : BaseView
    {
        #region Fields
        /// <summary>
        /// Localized format string for the level line; the level number is passed as its first
        /// argument for both columns.
        /// </summary>
        private static readonly string LEVEL_STRING_ID = "popup__choose__save_game__level";

        [SerializeField]
        private Text OnlineSavegameLevelText;

        [SerializeField]
        private Text OnlineSavegameParkValueText;

        [SerializeField]
        private Text OnlineSavegameCoinsText;

        [SerializeField]
        private Text OnlineSavegameTicketsText;

        [SerializeField]
        private Text LocalSavegameLevelText;

        [SerializeField]
        private Text LocalSavegameParkValueText;

        [SerializeField]
        private Text LocalSavegameCoinsText;

        [SerializeField]
        private Text LocalSavegameTicketsText;

        [SerializeField]
        private GameObject CloseButton;

        [SerializeField]
        private GameObject DismissMessage;

        /// <summary>
        /// True for the gaming-network variant; set in UpdateView as the inverse of the bool it
        /// receives.
        /// </summary>
        private bool IsGamingNetworkPopup = false;

        [SerializeField]
        private Text Message;

        [SerializeField]
        private GameObject BottomMessage;

        #endregion

        #region UnityMethods

        /// <summary>
        /// Both columns use the same formatting calls: park value with false as the second
        /// argument, coins as game currency, and tickets as a plain number.
        /// </summary>
        private void Start()
        {
            var localization = Localization.Instance;

            OnlineSavegameLevelText.text = string.Format(
                localization.GetLocalizedString(LEVEL_STRING_ID),
                SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.Level);

            OnlineSavegameParkValueText.text = localization.StringFormatParkValue(
                SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.ParkValue,
                false);

            OnlineSavegameCoinsText.text = localization.StringFormatGameCurrency(
                SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.Coins);

            OnlineSavegameTicketsText.text = SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.Tickets.ToString();

            LocalSavegameLevelText.text = string.Format(
                localization.GetLocalizedString(LEVEL_STRING_ID),
                SocialPlatformsManager.Instance.PlayerBasicInfo.Level);

            LocalSavegameParkValueText.text = localization.StringFormatParkValue(
                SocialPlatformsManager.Instance.PlayerBasicInfo.ParkValue,
                false);

            LocalSavegameCoinsText.text = localization.StringFormatGameCurrency(
                SocialPlatformsManager.Instance.PlayerBasicInfo.Coins);

            LocalSavegameTicketsText.text = SocialPlatformsManager.Instance.PlayerBasicInfo.Tickets.ToString();
        }

        #endregion

        #region Transition Events

        /// <summary>
        /// The back button acts like the close button, disconnecting Facebook rather than picking a
        /// save.
        /// </summary>
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            OnBackButtonPressed = UI_CloseView;
            base.TransitionIn(onInComplete);

            MemoryCleaner.CleanMemory();
        }

        #endregion

        #region UI Events

        /// <summary>
        /// During the loading screen in the gaming-network variant, player data is loaded through
        /// the PlayFab login; otherwise the server save is taken for the Facebook connection.
        /// Either way only the popup is removed, and the park menus are not re-added here.
        /// </summary>
        public void UI_TakeOnlineSave()
        {
            MemoryCleaner.CleanMemory();

            if (SocialPlatformsManager.Instance.IsInLoadingScreen && this.IsGamingNetworkPopup)
            {
                SocialPlatformsManager.Instance.LoginToPlayfabAndLoadPlayerData();
            }
            else
            {
                SocialPlatformsManager.Instance.TakeServerSaveGameOnFacebookConnected();
            }
            ViewManager.Instance.RemoveView(ViewID.ChooseSaveGamePopupView, null);
        }

        /// <summary>
        /// The loading-screen, gaming-network case passes overrideLoadingScreen true and only
        /// removes the popup. Every other case passes false and goes back to the park view set.
        /// </summary>
        public void UI_TakeLocalSave()
        {
            if (SocialPlatformsManager.Instance.IsInLoadingScreen && this.IsGamingNetworkPopup)
            {
                SocialPlatformsManager.Instance.TakeLocalSaveGameOnFacebookConnected(overrideLoadingScreen: true);
                ViewManager.Instance.RemoveView(ViewID.ChooseSaveGamePopupView, null);
            }
            else
            {
                SocialPlatformsManager.Instance.TakeLocalSaveGameOnFacebookConnected(false);
                this.BackToPark();
            }
        }

        /// <summary>
        /// Declining drops the Facebook connection, still logs in and loads player data, and allows
        /// Facebook connection handling again before returning to the park.
        /// </summary>
        public void UI_CloseView()
        {
            SocialPlatformsManager.Instance.DisconnectFacebook();
            SocialPlatformsManager.Instance.LoginToPlayfabAndLoadPlayerData();

            SocialPlatformsManager.Instance.CanManageFacebookConnection = true;

            this.BackToPark();
        }

        /// <summary>
        /// Removes the popup and re-adds the top menu, bottom menu and quests views, in that order.
        /// </summary>
        private void BackToPark()
        {
            MemoryCleaner.CleanMemory();

            var ins = ViewManager.Instance;
            ins.RemoveView(ViewID.ChooseSaveGamePopupView, null);
            ins.AddView(ViewID.View__TopMenu, null);
            ins.AddView(ViewID.View__BottomMenu, null);
            ins.AddView(ViewID.View__Quests, null);
        }

        #endregion

        /// <summary>
        /// Non-bool data is ignored. For example, false on an iPhone selects the id ending in
        /// "GameCenter", false elsewhere the one ending in "GooglePlay", and true the one ending in
        /// "Facebook". The player name is passed as the format argument.
        /// </summary>
        public override void UpdateView(object data)
        {
            if (data is bool)
            {
                var value = (bool)data;
                this.IsGamingNetworkPopup = !value;

                String messageStringId = "popup__choose__save_game__message_";
                if (this.IsGamingNetworkPopup == true)
                {
                    messageStringId += (Application.platform == RuntimePlatform.IPhonePlayer) ? "GameCenter" : "GooglePlay";
                }
                else
                {
                    messageStringId += "Facebook";
                }

                this.Message.text = String.Format(Localization.Instance.GetLocalizedString(messageStringId),
                    SocialPlatformsManager.Instance.GetPlayerName());

                // The bottom message, close button and dismiss message are shown only in the
                // Facebook variant (value true).
                this.BottomMessage.SetActive(!this.IsGamingNetworkPopup);
                this.CloseButton.SetActive(value);
                this.DismissMessage.SetActive(value);

                // In the gaming-network variant, any open Facebook connect popup and start-playing
                // view are removed so this popup is the only choice left.
                if (value == false)
                {
                    if (ViewManager.Instance.IsActiveView(ViewID.ConnectToFacebookPopupView) == true)
                    {
                        ViewManager.Instance.RemoveView(ViewID.ConnectToFacebookPopupView, null);
                    }

                    if (ViewManager.Instance.IsActiveView(ViewID.View__StartPlaying) == true)
                    {
                        ViewManager.Instance.RemoveView(ViewID.View__StartPlaying, null);
                    }
                }
            }
        }
    }
}
