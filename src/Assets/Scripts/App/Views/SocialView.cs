/*
 * Runs the social screen, which has a friends tab and two leaderboard tabs. Rows for every tab are
 * instantiated from one prefab into a single scroll container. Only rows whose Filter string
 * matches the selected tab are shown and laid out by hand. TransitionIn subscribes to
 * SocialEventManager callbacks and TransitionOut unsubscribes them, so the friend list, user data,
 * profile pictures and leaderboard results arrive as callbacks while the view is open. A polling
 * coroutine waits until Facebook connection management is possible before it settles the message
 * panels. A second coroutine checks for internet access, then builds the friend list or closes the
 * game.
 */
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;
using System;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using Copper.Utils;


namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// Facebook view
    /// </summary>
    public class SocialView : BaseView
    {
        /// <summary>
        /// The social views in this file are assigned in the Inspector and are used without null
        /// checks, so each one must be set.
        /// </summary>
        [SerializeField] private Button FacebookButton;
        [SerializeField] private Sprite PlayerDisconnectedSprite;
        [SerializeField] private GameObject Banner;
        /// <summary>
        /// Shows the "gifted/25" counter written by RefreshAllGiftIcon.
        /// </summary>
        [SerializeField] private Text giftingLimit;
        [SerializeField] private GameObject giftingLimitGameObject;
        
        [Header("Background States")]
        [SerializeField] private Image background;
        [SerializeField] private Image backgroundRank;
        
        [Header("Message States")]
        [SerializeField] private Transform DisconnectedMessage;
        [SerializeField] private Transform ConnectedMessage;
        [SerializeField] private Transform DisabledMessage;
        /// <summary>
        /// Row showing the current player's own leaderboard rank and data, visible only on the
        /// leaderboard tabs.
        /// </summary>
        [SerializeField] private SocialFriendData currentUserLeaderboardData;
        
        [Header("Profile Image Content")]
        [SerializeField] private GameObject PlayerProfileImageContainer;
        [SerializeField] private Image PlayerProfileImage;
        [SerializeField] private Image PlayerProfileImageRankTransparency;
        [SerializeField] private Image FacebookProfileImage;
        
        [Space]
        [SerializeField] private Transform containerViewport;
        [SerializeField] private CategoryButton[] categoryButtons;

        /// <summary>
        /// Indexed by the integer value of SocialViewFilters in InitFilters, so the order must
        /// match the enum.
        /// </summary>
        private static readonly string[] filtersName = {"view__social__category__friends", "view__leaderboard_global", "view__leaderboard_local"};
        /// <summary>
        /// Resources path of the row prefab used for both friend and leaderboard rows.
        /// </summary>
        private static readonly string prefabFilePath = "UIElements/SocialFriendData";
        private static readonly string ErrorLevelLeaderboard = "view__leaderboard__unlock_error";
        private static readonly string ErrorFacebookLeaderboard = "view__leaderboard__not_connected_error";

        /// <summary>
        /// Compared as a string against each row's Filter and each category button's filter, so tab
        /// matching depends on the enum names.
        /// </summary>
        private SocialViewFilters currentFilter = SocialViewFilters.Friends;
        private GameObject friendInfoPrefab = null;
        /// <summary>
        /// Set as soon as a leaderboard is requested, before results arrive, so re-selecting the
        /// tab does not request it again. Reset by CleanFriendsList.
        /// </summary>
        private bool isGlobalLeaderboardLoaded = false;
        private bool isLocalLeaderboardLoaded = false;

        /// <summary>
        /// Cached when the view opens and compared against 5 to lock the leaderboard tabs.
        /// </summary>
        private int currentPlayerLevel;
        private int giftedPlayers;
        /// <summary>
        /// Time when the gift icons are next refreshed. It starts at 0, so the first Update
        /// refreshes at once.
        /// </summary>
        private float nextTime;

        /// <summary>
        /// Holds the rows of all three tabs. Rows of tabs that are not selected are deactivated,
        /// not destroyed.
        /// </summary>
        private List<SocialFriendData> displayedFriends = new List<SocialFriendData>();
        /// <summary>
        /// Finds the row already shown for a friend so that OnUserDataRetrieved can update it in
        /// place. Holds only friend rows, never leaderboard rows.
        /// </summary>
        private Dictionary<FriendInfo, SocialFriendData> mappingFriendInfoToGameObjectDisplayed = new Dictionary<FriendInfo, SocialFriendData>();
        /// <summary>
        /// Friend and row pairs that RefreshAllGiftIcon re-evaluates. They are rebuilt on each
        /// OnFriendsRetrieved.
        /// </summary>
        private List<KeyValuePair<FriendInfo, SocialFriendData>> giftIcons = new List<KeyValuePair<FriendInfo, SocialFriendData>>();

        //--------------------------------------------------------------------------


        private void Awake()
        {
            // Every Instantiate call later in the file relies on this prefab being loaded here.
            if (friendInfoPrefab == null)
            {
                friendInfoPrefab = Resources.Load<GameObject>(prefabFilePath);
            }
        }

        /// <summary>
        /// Prepares the game screen for the social view, subscribes to social events, and builds
        /// the initial UI state.
        /// </summary>
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // INPUT
            OnBackButtonPressed = UI_CloseView;
            base.TransitionIn(onInComplete);

            // UI
            MainHUDView.ClearScreen();

            // views
            ViewManager viewManager = ViewManager.Instance;
            // The HUD is reduced to its info-only form, and the help and build menu views are
            // removed. UI_CloseView restores them.
            viewManager.UpdateView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);

            if (viewManager.IsActiveView((int)ViewID.HelpView))
                viewManager.RemoveView((int)ViewID.HelpView, null);

            viewManager.RemoveView((int)ViewID.BuildMenuView, null);
            EventSystem.Dispatch(GameStateEvent.CleanUIGameState);

            // Read once here, so a level change while the view is open does not unlock the tabs
            // until it is reopened.
            currentPlayerLevel = Account.Instance.PlayerLevel;

            // Add Events
            SocialEventManager.OnFacebookAuthenticated += OnFacebookAuthenticated;
            // Every subscription here has a matching removal in TransitionOut. Without it the
            // static events would keep calling a view that is no longer shown.
            SocialEventManager.OnGamingCenterAuthenticated += OnGamingCenterAuthenticated;
            SocialEventManager.OnFriendsRetrieved += OnFriendsRetrieved;
            SocialEventManager.OnUserDataRetrieved += OnUserDataRetrieved;
            SocialEventManager.OnPlayerProfilePictureLoaded += OnPlayerProfilePictureLoaded;
            SocialEventManager.OnFacebookStatusChangeInitiated += OnFacebookUnlinkedSuccess;
            SocialEventManager.OnLeaderboardRetrieved += OnLeaderboardRetrieved;
            SocialEventManager.OnLeaderboardCurrentPlayerDataRetrieved += OnLeaderboardCurrentPlayerDataRetrieved;

            // Audio
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

            // InitFilters must run before OnFacebookAuthenticated, because ManageFacebookButton
            // later calls SetSelectedFilterUI, which reads the filter strings set up by
            // InitFilters.
            currentFilter = SocialViewFilters.Friends;
            InitFilters();
            // Calls the authentication handler directly with the current connection state so the
            // panels and banner start in the right state.
            OnFacebookAuthenticated(SocialPlatformsManager.Instance.IsFacebookConnected());
            SetItemsVisibility(currentFilter);

            // The friend list is built only after this connection check succeeds.
            CoroutineRunner.RunCoroutine(CheckInternetConnection());
        }

        /// <summary>
        /// Undoes the event subscriptions from TransitionIn before handing off to the base
        /// transition.
        /// </summary>
        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            // Remove Events
            SocialEventManager.OnFacebookAuthenticated -= OnFacebookAuthenticated;
            SocialEventManager.OnGamingCenterAuthenticated -= OnGamingCenterAuthenticated;
            SocialEventManager.OnFriendsRetrieved -= OnFriendsRetrieved;
            SocialEventManager.OnUserDataRetrieved -= OnUserDataRetrieved;
            SocialEventManager.OnPlayerProfilePictureLoaded -= OnPlayerProfilePictureLoaded;
            SocialEventManager.OnFacebookStatusChangeInitiated -= OnFacebookUnlinkedSuccess;
            SocialEventManager.OnLeaderboardRetrieved -= OnLeaderboardRetrieved;
            SocialEventManager.OnLeaderboardCurrentPlayerDataRetrieved -= OnLeaderboardCurrentPlayerDataRetrieved;

            // Audio
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

            base.TransitionOut(onOutComplete);
        }


        /// <summary>
        /// Sets the friend information.
        /// </summary>
        /// <param name="friendInfo">Friend info.</param>
        /// <param name="friendDisplayData">Game object to display the information.</param>
        private void SetFriendInformation(SocialFriendData friendDisplayData, FriendInfo friendInfo)
        {
            // Guards against duplicate keys when the same friend's data is refreshed more than
            // once.
            if (!mappingFriendInfoToGameObjectDisplayed.ContainsKey(friendInfo))
            {
                mappingFriendInfoToGameObjectDisplayed.Add(friendInfo, friendDisplayData);
            }

            // A park value of exactly 1 is shown as 0. Any other value is formatted as it is.
            friendDisplayData.SetFriendBasicInfo(friendInfo.Name, friendInfo.Level.ToString(), Localization.Instance.StringFormatParkValue(friendInfo.ParkValue != 1 ? friendInfo.ParkValue : 0));
            SetProfilePicture(friendDisplayData, friendInfo);
            // With worldPositionStays set to false, the row keeps its local layout values under
            // the container.
            friendDisplayData.transform.SetParent(containerViewport, false);
        }

        /// <summary>
        /// Throttles gift icon refreshes to one every 3 seconds instead of every frame.
        /// </summary>
        public void Update()
        {
            if (Time.time >= nextTime)
            {
                RefreshAllGiftIcon();
                nextTime = Time.time + 3f;
            }
        }
        
        /// <summary>
        /// Updates each friend row's gift icon and the gifted counter from the current gifting
        /// state.
        /// </summary>
        private void RefreshAllGiftIcon()
        {
            var count = 0;
            var hasReachedGiftingLimit = SocialInventoryManager.Instance.PlayerGiftingInfo.HasReachedGiftingLimit();

            for (int i = 0, l = giftIcons.Count; i < l; ++i)
            {
                // The local flag holds the negation of CanGiftPlayer, so it is true when
                // CanGiftPlayer returns false for that friend.
                var canGiftPlayer = !SocialInventoryManager.Instance.PlayerGiftingInfo.CanGiftPlayer(giftIcons[i].Key);
                // The icon shows only when the gifting limit is not reached and CanGiftPlayer
                // returns true for that friend.
                giftIcons[i].Value.DisplayGiftIcon(!hasReachedGiftingLimit && !canGiftPlayer);

                if (canGiftPlayer)
                {
                    count++;
                }
            }

            // The label is written only when the count changes. giftedPlayers starts at 0, so
            // while the count stays 0 this method never writes the label.
            if (count != giftedPlayers)
            {
                giftedPlayers = count;
                
                // For example, 3 friends for whom CanGiftPlayer returns false gives the text
                // "3/25".
                giftingLimit.text = giftedPlayers + "/" + 25;
            }
        }

        /// <summary>
        /// When the friend has no picture yet, the row keeps the prefab's default sprite.
        /// </summary>
        private void SetProfilePicture(SocialFriendData friendDisplayData, FriendInfo friendInfo)
        {
            Texture2D profilePic = friendInfo.GetProfilePicture();
            if (profilePic != null)
            {
                Rect rect = new Rect(0, 0, profilePic.width, profilePic.height);
                // Builds a sprite from the whole texture, pivoted at its centre.
                friendDisplayData.SetProfilePictureSprite(Sprite.Create(profilePic, rect, new Vector2(0.5f, 0.5f)));
            }
        }

        /// <summary>
        /// Puts the panels into the "disabled" state until ManageFacebookButton finds that the
        /// connection can be managed. It also hides the profile images.
        /// </summary>
        private void OnFacebookAuthenticated(bool success)
        {
            DisabledMessage.gameObject.SetActive(true);
            ConnectedMessage.gameObject.SetActive(false);
            DisconnectedMessage.gameObject.SetActive(false);
            PlayerProfileImageContainer.gameObject.SetActive(false);
            FacebookProfileImage.gameObject.SetActive(false);

            // On failure, the friend list is rebuilt from whatever the platform manager now
            // returns.
            if (!success)
            {
                OnFriendsRetrieved();
            }

            // The banner is shown only while not connected.
            Banner.SetActive(!success);
            
            CoroutineRunner.RunCoroutine(ManageFacebookButton(success));
        }
        
        /// <summary>
        /// Polls every frame until the connection can be managed, then shows the connected or
        /// disconnected panel.
        /// </summary>
        private IEnumerator ManageFacebookButton(bool success)
        {
            while (!SocialPlatformsManager.Instance.CanManageFacebookConnection)
            {
                yield return null;
            }

            DisabledMessage.gameObject.SetActive(false);
            ConnectedMessage.gameObject.SetActive(success);
            DisconnectedMessage.gameObject.SetActive(!success);
            
            Sprite playerProfile = SocialPlatformsManager.Instance.GetPlayerProfilePicture();
            // The player's picture is shown only when connected and a picture exists. Otherwise
            // the Facebook image is shown, and the profile image falls back to the disconnected
            // sprite.
            PlayerProfileImageContainer.gameObject.SetActive(success && playerProfile != null);
            PlayerProfileImage.sprite = (success && playerProfile != null) ? playerProfile : PlayerDisconnectedSprite;
            FacebookProfileImage.gameObject.SetActive(!success || playerProfile == null);

            // Turns the button back on after OnFacebookUnlinkedSuccess disabled it while a change
            // was in progress.
            FacebookButton.interactable = true;
            SetSelectedFilterUI(currentFilter);
        }

        /// <summary>
        /// Disables the Facebook button while a connection status change is under way.
        /// </summary>
        private void OnFacebookUnlinkedSuccess(bool started)
        {
            FacebookButton.interactable = !started;
        }

        private void OnGamingCenterAuthenticated(bool success)
        {
            if (!success)
            {
                OnFriendsRetrieved();
            }
        }

        /// <summary>
        /// Destroys every row, including leaderboard rows, and rebuilds the friend rows sorted by
        /// park value, highest first.
        /// </summary>
        private void OnFriendsRetrieved()
        {
            CleanFriendsList();
            List<FriendInfo> friends = SocialPlatformsManager.Instance.GetFriendsList();
            // Sorts the returned list in place, highest park value first.
            friends.Sort((x, y) => y.ParkValue.CompareTo(x.ParkValue));

            // Cleared here and not in CleanFriendsList, so the gift pairs always match the rows
            // created below.
            giftIcons.Clear();

            for (int i = 0, count = friends.Count; i < count; ++i)
            {
                FriendInfo friendInfo = friends[i];
                SocialFriendData friendDisplayData = Instantiate(friendInfoPrefab).GetComponent<SocialFriendData>();

                AddFriendButtonListener(friendDisplayData, friendInfo);
                SetFriendInformation(friendDisplayData, friendInfo);
                friendDisplayData.SetFilter(currentFilter.ToString());
                // Marks the row as a friend row with rank 0, unlike leaderboard rows.
                friendDisplayData.SetIsLeaderboardData(false, 0);
                giftIcons.Add(new KeyValuePair<FriendInfo, SocialFriendData>(friendInfo, friendDisplayData));
                
                displayedFriends.Add(friendDisplayData);
            }
            
            // Lays out the new rows and hides those that do not belong to the current tab.
            SetItemsVisibility(currentFilter);
        }

        /// <summary>
        /// Ignores data for friends without a displayed row. Otherwise it refreshes that row and
        /// reorders all rows by park value.
        /// </summary>
        private void OnUserDataRetrieved(FriendInfo friendInfo)
        {
            if (mappingFriendInfoToGameObjectDisplayed.ContainsKey(friendInfo))
            {
                SetFriendInformation(mappingFriendInfoToGameObjectDisplayed[friendInfo], friendInfo);

                List<FriendInfo> friends = SocialPlatformsManager.Instance.GetFriendsList();
                friends.Sort((x, y) => y.ParkValue.CompareTo(x.ParkValue));

                for (int i = 0, count = friends.Count; i < count; ++i)
                {
                    if (mappingFriendInfoToGameObjectDisplayed.ContainsKey(friends[i]))
                    {
                        // IndexOf returns the first position of that entry in the sorted list, and
                        // that position becomes the row's sibling order in the container.
                        int friendIndex = friends.IndexOf(friends[i]);
                        mappingFriendInfoToGameObjectDisplayed[friends[i]].transform.SetSiblingIndex(friendIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Always stores the sprite. The container is shown only once the connection can be
        /// managed. Before that, ManageFacebookButton decides visibility.
        /// </summary>
        private void OnPlayerProfilePictureLoaded(Texture2D profilePicture)
        {
            Rect rect = new Rect(0, 0, profilePicture.width, profilePicture.height);
            PlayerProfileImage.sprite = Sprite.Create(profilePicture, rect, new Vector2(0.5f, 0.5f));

            if (SocialPlatformsManager.Instance.CanManageFacebookConnection)
            {
                PlayerProfileImageContainer.gameObject.SetActive(true);
                FacebookProfileImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Appends one row per leaderboard entry, tagged with the current tab, then closes the
        /// loading view. Earlier rows stay in place and are hidden if their tab differs.
        /// </summary>
        private void OnLeaderboardRetrieved()
        {
            List<LeaderboardPlayerInfo> leaderboard = LeaderboardsManager.Instance.GetLeaderboardPlayersInfo();

            for (int i = 0, count = leaderboard.Count; i < count; ++i)
            {
                LeaderboardPlayerInfo playerInfo = leaderboard[i];
                // Leaderboard rows are not added to the friend mapping or gift list, so gift
                // refreshes and user data updates skip them.
                SocialFriendData playerDisplayData = Instantiate(friendInfoPrefab).GetComponent<SocialFriendData>();

                AddLeaderboardPlayerButtonListener(playerDisplayData, playerInfo);
                playerDisplayData.SetFriendBasicInfo(playerInfo.Name, playerInfo.Level.ToString(), Localization.Instance.StringFormatParkValue(playerInfo.ParkValue != 1 ? playerInfo.ParkValue : 0));
                playerDisplayData.SetIsLeaderboardData(true, playerInfo.Rank);
                playerDisplayData.transform.SetParent(containerViewport, false);
                playerDisplayData.SetFilter(currentFilter.ToString());
                
                displayedFriends.Add(playerDisplayData);
            }
            
            SetItemsVisibility(currentFilter);
            ViewManager.Instance.RemoveView((int)ViewID.SocialLoadingView);
        }

        /// <summary>
        /// The global statistics are chosen only when the name equals ParkValueStatistic. Any other
        /// name selects the local statistics.
        /// </summary>
        private void OnLeaderboardCurrentPlayerDataRetrieved(string statisticName)
        {
            LeaderboardPlayerInfo playerInfo = (statisticName == LeaderboardsManager.ParkValueStatistic) ? LeaderboardsManager.Instance.CurrentPlayerGlobalStatistics : LeaderboardsManager.Instance.CurrentPlayerLocalStatistics;

            // A null result leaves the current player row showing its previous data.
            if (playerInfo != null)
            {
                currentUserLeaderboardData.SetFriendBasicInfo(playerInfo.Name, playerInfo.Level.ToString(), Localization.Instance.StringFormatParkValue(playerInfo.ParkValue != 1 ? playerInfo.ParkValue : 0));
                currentUserLeaderboardData.SetIsLeaderboardData(true, playerInfo.Rank);
            }
        }

        /// <summary>
        /// Destroys all displayed rows of every tab and removes their listeners.
        /// </summary>
        private void CleanFriendsList()
        {
            for (int i = 0, count = displayedFriends.Count; i < count; ++i)
            {
                displayedFriends[i].SocialFriendButton.onClick.RemoveAllListeners();
                Destroy(displayedFriends[i].gameObject);
            }
            displayedFriends.Clear();
            mappingFriendInfoToGameObjectDisplayed.Clear();

            // Leaderboard rows were destroyed above, so their tabs must be fetched again the next
            // time they are selected.
            isGlobalLeaderboardLoaded = false;
            isLocalLeaderboardLoaded = false;
        }

        /// <summary>
        /// Opens the gift dialog for this friend when the row is clicked.
        /// </summary>
        private void AddFriendButtonListener(SocialFriendData friendData, FriendInfo friendInfo)
        {
            friendData.SocialFriendButton.onClick.AddListener( () => { OnFriendButtonClicked(friendInfo); } );
        }

        private void AddLeaderboardPlayerButtonListener(SocialFriendData playerData, LeaderboardPlayerInfo playerInfo)
        {
            playerData.SocialFriendButton.onClick.AddListener( () => { OnLeaderboardPlayerButtonClicked(playerInfo); } );
        }	

        /// <summary>
        /// Raises the friend button clicked event.
        /// </summary>
        /// <param name="friendInfo">Friend info.</param>
        private void OnFriendButtonClicked(FriendInfo friendInfo)
        {
            ViewManager.Instance.AddView((int)ViewID.SendaGiftDialogView, friendInfo);
        }

        private void OnLeaderboardPlayerButtonClicked(LeaderboardPlayerInfo playerInfo)
        {
        }

        /// <summary>
        /// Only acts on the friends tab. On the other tabs the Facebook button does nothing.
        /// </summary>
        public void UI_ToggleFacebookStatus()
        {
            if (currentFilter != SocialViewFilters.Friends)
            {
                return;
            }
            SocialPlatformsManager.Instance.ToggleFacebookConnectionStatus();
        }

        /// <summary>
        /// Closes this view and restores the views and game state that TransitionIn removed or
        /// changed.
        /// </summary>
        public void UI_CloseView()
        {
            // Views manager
            ViewManager viewManager = ViewManager.Instance;

            // Close social
            viewManager.RemoveView((int)ViewID.SocialView);
            viewManager.UpdateView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToFullView);

            // Open the buttons manager 
            viewManager.AddView((int)ViewID.BuildMenuView);
            viewManager.AddView((int)ViewID.MainHUDView);
            viewManager.AddView((int)ViewID.HelpView);

            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }

        public void UI_Facebook_LikeUs_Button()
        {
            SocialPlatformsManager.Instance.OnFacebookLikeButtonPressed();
        }

        /// <summary>
        /// Called by the tab buttons with a SocialViewFilters value as an integer. The level lock
        /// is checked first, then the Facebook connection, then whether the tab is already
        /// selected.
        /// </summary>
        public void UI_OnFilterSelected(int filter)
        {
            // Audio
            if (!SoundManager.Instance.IsSoundFXPlaying())
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
            
            // For example, a level 4 player tapping a leaderboard tab gets the unlock message with
            // 5 inserted, and the tab does not change.
            if (filter != (int)SocialViewFilters.Friends && currentPlayerLevel < 5)
            {
                // Skips the message when one is already open so repeated taps do not stack
                // dialogs.
                if (!ViewManager.Instance.IsActiveView((int)ViewID.MessageView))
                {
                    ViewManager.Instance.AddView((int)ViewID.MessageView, string.Format(Localization.Instance.GetLocalizedString(ErrorLevelLeaderboard), 5));
                }
                return;
            }
            
            if (filter != (int)SocialViewFilters.Friends && !SocialPlatformsManager.Instance.IsFacebookConnected())
            {
                if (!ViewManager.Instance.IsActiveView((int)ViewID.MessageView))
                {
                    ViewManager.Instance.AddView((int)ViewID.MessageView, Localization.Instance.GetLocalizedString(ErrorFacebookLeaderboard));
                }
                return;
            }

            if ((int)currentFilter == filter)
            {
                return;
            }

            currentFilter = (SocialViewFilters)filter;     
            SetSelectedFilterUI(currentFilter);
            SetItemsVisibility(currentFilter);

            switch (currentFilter)
            {
                // The friends tab has no case because only visibility changes for it.
                case SocialViewFilters.GlobalLeaderboard:
                    if (SocialPlatformsManager.Instance.IsFacebookConnected())
                    {
                        // The first selection requests both the player's rank and the leaderboard.
                        // Later selections only redisplay the cached player statistics.
                        if (!isGlobalLeaderboardLoaded)
                        {
                            isGlobalLeaderboardLoaded = true;
                            LeaderboardsManager.Instance.GetUserRank(LeaderboardsManager.ParkValueStatistic);
                            LeaderboardsManager.Instance.GetLeaderboard(LeaderboardsManager.ParkValueStatistic);
                        }
                        else
                        {
                            OnLeaderboardCurrentPlayerDataRetrieved(LeaderboardsManager.ParkValueStatistic);
                        }

                        AnalyticsWrapper.SendEvent(AnalyticsConstants.LeaderboardCheckEventName,
                                                   new Dictionary<string, object>()
                                                   {
                                                       {"leaderboardTab", ((SocialViewFilters)filter).ToString()}
                                                   });
                    }
                    break;
                case SocialViewFilters.LocalLeaderboard:
                    if (SocialPlatformsManager.Instance.IsFacebookConnected())
                    {
                        if (!isLocalLeaderboardLoaded)
                        {
                            isLocalLeaderboardLoaded = true;
                            // The local leaderboard statistic name is built from the player's
                            // current level.
                            string localLeaderboardStatisticName = string.Format(LeaderboardsManager.LevelParkValueStatistic, Account.Instance.PlayerLevel);
                            LeaderboardsManager.Instance.GetUserRank(localLeaderboardStatisticName);
                            LeaderboardsManager.Instance.GetLeaderboard(localLeaderboardStatisticName);
                        }
                        else
                        {
                            // Passing the unformatted name still selects the local statistics,
                            // because any name other than ParkValueStatistic does.
                            OnLeaderboardCurrentPlayerDataRetrieved(LeaderboardsManager.LevelParkValueStatistic);
                        }

                        AnalyticsWrapper.SendEvent(AnalyticsConstants.LeaderboardCheckEventName,
                                                   new Dictionary<string, object>()
                                                   {
                                                       {"leaderboardTab", ((SocialViewFilters)filter).ToString()}
                                                   });
                    }
                    break;
            }
        }

        /// <summary>
        /// Gives each category button a filter whose string is the enum name for its index. The
        /// button order must therefore match SocialViewFilters, and there can be no more buttons
        /// than filtersName entries.
        /// </summary>
        private void InitFilters()
        {
            for (int i = (int)SocialViewFilters.Friends, count = categoryButtons.Length; i < count; ++i)
            {
                categoryButtons[i].buildMenuCategory = new BuildMenuFilter();
                categoryButtons[i].buildMenuCategory.filter = ((SocialViewFilters)i).ToString();
                categoryButtons[i].buildMenuCategory.displayName = filtersName[i];      
            }
        }

        /// <summary>
        /// Updates tab highlight and lock icons, backgrounds, message panels and the current player
        /// row for the given tab.
        /// </summary>
        private void SetSelectedFilterUI(SocialViewFilters filter)
        {
            bool fbConnected = SocialPlatformsManager.Instance.IsFacebookConnected();

            for (int i = (int)SocialViewFilters.Friends, count = categoryButtons.Length; i < count; ++i)
            {
                // This local shadows the field and holds the button's filter string, not the
                // selected tab.
                var currentFilter = categoryButtons[i].buildMenuCategory.filter;
                // Leaderboard tabs show a lock when the cached level is below 5 or Facebook is not
                // connected.
                bool showLockIcon = currentFilter != SocialViewFilters.Friends.ToString() && (currentPlayerLevel < 5 || !fbConnected);
                categoryButtons[i].isEmpty = false;
                categoryButtons[i].Refresh(currentFilter == filter.ToString(), showLockIcon);
            }

            bool hasManagedFacebook = SocialPlatformsManager.Instance.CanManageFacebookConnection;
            background.gameObject.SetActive(filter == SocialViewFilters.Friends);
            backgroundRank.gameObject.SetActive(filter != SocialViewFilters.Friends);
            giftingLimitGameObject.SetActive(fbConnected && filter == SocialViewFilters.Friends);

            DisabledMessage.gameObject.SetActive(!hasManagedFacebook);
            ConnectedMessage.gameObject.SetActive(hasManagedFacebook && filter == SocialViewFilters.Friends && fbConnected);
            DisconnectedMessage.gameObject.SetActive(hasManagedFacebook && filter == SocialViewFilters.Friends && !fbConnected);
            currentUserLeaderboardData.gameObject.SetActive(hasManagedFacebook && (filter == SocialViewFilters.GlobalLeaderboard || filter == SocialViewFilters.LocalLeaderboard));
            // Reads isActiveAndEnabled after the SetActive call above, so it follows both that
            // call and whether the parent is active.
            PlayerProfileImageRankTransparency.gameObject.SetActive(currentUserLeaderboardData.isActiveAndEnabled);
            // The Facebook button is hidden only on leaderboard tabs while not connected.
            FacebookButton.gameObject.SetActive(filter == SocialViewFilters.Friends || fbConnected);
        }

        /// <summary>
        /// Shows only rows whose Filter matches the given tab. When the scroll setup is complete,
        /// it also sizes the container and places those rows by hand.
        /// </summary>
        private void SetItemsVisibility(SocialViewFilters filter)
        {
            // we do not want to unnecessary instantiate many objects for both the friends and leaderboard tabs
            // so wwe set the first start with different offsets, depending on the selected tab
            var isNewAlignmentNecessary = false;
            Vector3 firstFriendDataPosition = -120 * Vector3.right + -195 * Vector3.up;

            // Manual layout happens only when a ScrollRect parent, GridLayoutGroup,
            // ContentSizeFitter and RectTransform are all present. Otherwise rows are only toggled
            // active.
            ScrollRect scrollRect = containerViewport.GetComponentInParent<ScrollRect>();
            if (scrollRect)
            {
                GridLayoutGroup gridLayout = containerViewport.GetComponent<GridLayoutGroup>();
                if (gridLayout)
                {
                    ContentSizeFitter contentSizeFitter = containerViewport.GetComponent<ContentSizeFitter>();
                    if (contentSizeFitter)
                    {
                        RectTransform rectTransform = containerViewport.GetComponent<RectTransform>();
                        if (rectTransform)
                        {
                            scrollRect.horizontalNormalizedPosition = 0f;
                            int filterFriendsCount = 0;

                            for (int i = 0, count = displayedFriends.Count; i < count; ++i)
                            {
                                if (displayedFriends[i].Filter == filter.ToString())
                                {
                                    ++filterFriendsCount;
                                }
                            }
                            // The automatic layout components are turned off so they do not
                            // override the positions and width set here.
                            gridLayout.enabled = false;
                            contentSizeFitter.enabled = false;
                            rectTransform.offsetMax = -1686 * Vector2.right;
                            // The width grows 310 per visible row. For example, 3 rows give a
                            // right offset of -1686 + 930 = -756.
                            rectTransform.offsetMax += 310 * filterFriendsCount * Vector2.right;
                            isNewAlignmentNecessary = true;
                        }
                    }
                }
            }

            for (int i = 0, count = displayedFriends.Count; i < count; ++i)
            {
                if (displayedFriends[i].Filter == filter.ToString())
                {
                    if (isNewAlignmentNecessary)
                    {
                        // Each visible row first moves 310 to the right, so the first row sits at
                        // x = 190 and the second at x = 500, all at y = -195.
                        firstFriendDataPosition += 310 * Vector3.right;
                        displayedFriends[i].transform.localPosition = firstFriendDataPosition;
                    }
                    displayedFriends[i].gameObject.SetActive(true);
                }
                else
                {
                    displayedFriends[i].gameObject.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// Polls once per second until the connection check finishes. Without internet access it
        /// closes the game with a localized error. With access it builds the friend list and frees
        /// memory.
        /// </summary>
        private IEnumerator CheckInternetConnection()
        {
            ConnectionManager.StartCheckForInternetConnection(string.Empty);
            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1f);

            // Poll once per second until the check is done
            while (!ConnectionManager.checkingDone)
            {
                yield return waitForSecondsInstance;
            }

            if (!ConnectionManager.hasInternetConnection)
            {
                ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "SocialView:CheckInternetConnection");
            }
            else
            {
                OnFriendsRetrieved();
                MemoryCleaner.CleanMemory();
            }
        }
    }
}
