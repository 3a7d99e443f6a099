using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Social;
using PlayFab.ClientModels;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>The social features and services from the game's start, through the PlayFab, sign-in, push and
    /// Helpshift stand-ins.</summary>
    public class SocialTests : GameTest
    {
        /// <summary>Frames until the condition holds, the player closing each level-up ceremony as it shows (the
        /// popups wait for the ceremonies' end).</summary>
        static void FramesClosingLevelUps(Func<bool> condition)
        {
            FramesUntil(() => { Engine.Send("LevelUpView", "CloseButtonUi", null); return condition(); });
        }

        /// <summary>The cloud save: the player's user data in PlayFab, its packets merged.</summary>
        static Dictionary<string, string> CloudSave()
        {
            Dictionary<string, string> cloud = null;
            PlayFab.PlayFabClientAPI.GetUserData(new GetUserDataRequest(), result => cloud = SocialPlatformsUtil.MergeDownloadedPackets(result.Data), error => { });
            Engine.Frames(2);
            return cloud;
        }

        static string LocalSave(string name)
        {
            foreach (var save in SaveManager.GetAllLocalSaves()) if (save.Key.ToString() == name) return save.Value.ToString();
            return null;
        }

        static bool Active(string name) { return Engine.Find(name) != null; }

        /// <summary>The Facebook sign-in asked by the social view or the connect popup ends on the choose-save popup: the
        /// account already has this device's cloud save.</summary>
        static void ChooseSave(string choice)
        {
            FramesUntil(() => ViewManager.Instance.IsActiveView(ViewID.ChooseSaveGamePopupView));
            Assert.True(Engine.Send("ChooseSaveGamePopupView", choice, null));
            Engine.Seconds(5);
        }

        [Fact]
        public void TheLoginLoadsTheSavesAndTheCloudSaveFollowsTheParkAndThePause()
        {
            StartToPark();
            Assert.True(SocialPlatformsManager.Instance.IsPlayfabConnected());
            Engine.Seconds(5);
            Assert.DoesNotContain("Account.gd", CloudSave().Keys); // what the park entered uploaded: no account saved yet
            SkipTutorial(); // the account and the cards saved, and the tutorial's tickets sent to the server
            Assert.Equal(SaveManager.GetAllLocalSaves().Count, CloudSave().Count);
            Account.Instance.AddXP(10); // saved on the device only
            Assert.NotEqual(CloudSave()["Account.gd"], LocalSave("Account.gd"));
            Engine.Pause(true);
            Engine.Seconds(2);
            Dictionary<string, string> cloud = CloudSave();
            foreach (var save in SaveManager.GetAllLocalSaves())
                Assert.Equal(save.Value.ToString(), cloud[save.Key.ToString()]);
            Assert.Empty(Engine.Exceptions);

            // Installed anew (the device's saves and preferences gone), the game loads the cloud save; when a file of
            // it arrives empty, the load error shows instead and the cloud save is kept.
            string storeFile = System.IO.Path.Combine(DataFolder, "PlayFabLocalStore.json");
            Action reinstall = () =>
            {
                NewProcess();
                foreach (string folder in new[] { "SaveFolder", "BackupFolder" }) System.IO.Directory.Delete(System.IO.Path.Combine(DataFolder, folder), true);
                System.IO.File.Delete(System.IO.Path.Combine(DataFolder, "PlayerPrefs.json"));
                Engine.Start();
            };
            reinstall();
            FramesToPark();
            Assert.Equal(cloud["Account.gd"], LocalSave("Account.gd"));
            Engine.Seconds(5);
            var store = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(storeFile));
            store["UserData"]["Tutorial.gd0"]["Value"] = "";
            string account = store["UserData"]["Account.gd0"]["Value"].ToString();
            System.IO.File.WriteAllText(storeFile, store.ToJsonString());
            reinstall();
            FramesUntil(() => ViewManager.Instance.IsActiveView(ViewID.GameDialogView));
            Assert.StartsWith("Your park could not be loaded.", Engine.Find("GameDialogView/Message").GetComponent<UnityEngine.UI.Text>().text);
            Engine.Seconds(5);
            Assert.Equal(account, System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(storeFile))["UserData"]["Account.gd0"]["Value"].ToString());
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>Below level 5 the leaderboard tab shows its refusal; the shop opened clears the social view away.</summary>
        [Fact]
        public void TheLeaderboardTabRefusesBelowLevelFiveAndTheShopClosesTheSocialView()
        {
            StartToParkPastTheTutorial();
            Assert.True(Engine.Click("socialButton"));
            Engine.Seconds(1);
            Assert.True(Engine.Click("GlobalLeaderboard"));
            Engine.Frames(2);
            Assert.Equal("Leaderboards unlock at level 5.", Engine.Find("MessageView/warningText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(Engine.Click("shopButton"));
            Engine.Seconds(1);
            Assert.True(Active("ShopView"));
            Assert.False(Active("SocialView"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void FacebookConnectsAndDisconnectsFromTheSocialView()
        {
            StartToParkPastTheTutorial();
            Assert.True(Engine.Send("MainHUDView", "UI_ShowFacebookFriends", null));
            Engine.Seconds(2);
            Assert.True(Active("DisconnectedMessage"));
            Assert.True(Engine.Send("SocialView", "UI_ToggleFacebookStatus", null));
            ChooseSave("UI_TakeLocalSave"); // the choose-save popup clears the screen: the player opens the social view again
            Assert.True(SocialPlatformsManager.Instance.IsFacebookConnected());
            Assert.True(Engine.Click("socialButton"));
            Engine.Seconds(2);
            Assert.True(Active("ConnectedMessage"));
            Assert.False(Active("DisconnectedMessage"));

            Assert.True(Engine.Send("SocialView", "UI_ToggleFacebookStatus", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("FBDisconnectionWarningViewID", "AcceptDialog", null));
            Engine.Seconds(5);
            Assert.False(SocialPlatformsManager.Instance.IsFacebookConnected());
            Assert.True(Active("DisconnectedMessage"));
            Assert.Empty(Engine.Exceptions);
        }
    
        [Fact]
        public void ChoosingTheOnlineSaveReloadsTheParkFromTheCloud()
        {
            StartToParkPastTheTutorial();
            Account.Instance.AddXP(100000);
            int level = Account.Instance.PlayerLevel;
            Assert.True(Engine.Send("MainHUDView", "UI_ShowFacebookFriends", null));
            Engine.Seconds(2);
            Assert.True(Engine.Send("SocialView", "UI_ToggleFacebookStatus", null));
            FramesUntil(() => ViewManager.Instance.IsActiveView(ViewID.ChooseSaveGamePopupView));
            FramesClosingLevelUps(() => !CelebrationManager.levelUpCeremonyOngoing); // shown over the popup
            Assert.True(Engine.Send("ChooseSaveGamePopupView", "UI_TakeOnlineSave", null));
            FramesToPark(); // the local saves deleted, the park reloaded from the cloud's
            Assert.Equal(level, Account.Instance.PlayerLevel);
            Assert.True(SocialPlatformsManager.Instance.IsFacebookConnected());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AtLevelSevenThePopupConnectsFacebookAndTheLeaderboardsRankThePlayer()
        {
            StartToParkPastTheTutorial();
            VisitTheShop();
            while (Account.Instance.PlayerLevel < 7) { Account.Instance.AddXP(10); Engine.Frames(1); }
            FramesClosingLevelUps(() => ViewManager.Instance.IsActiveView(ViewID.ConnectToFacebookPopupView));
            Assert.True(Engine.Send("ConnectToFacebookPopupView", "UI_ConnectToFacebook", null));
            ChooseSave("UI_TakeLocalSave");
            Assert.True(SocialPlatformsManager.Instance.IsFacebookConnected());
            FramesUntil(() => ViewManager.Instance.IsActiveView(ViewID.NewRankPopupView)); // first of one player
            Assert.Equal("First place!", Engine.Find("rankedText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(Engine.Send("NewRankPopupView", "UI_CloseView", null));

            Assert.True(Engine.Send("MainHUDView", "UI_ShowFacebookFriends", null));
            Engine.Seconds(2);
            foreach (int tab in new[] { 1, 2 }) // the global and the local leaderboard
            {
                Assert.True(Engine.Send("SocialView", "UI_OnFilterSelected", tab.ToString()));
                Engine.Seconds(3);
                Assert.Equal("1", Engine.Find("currentUserLeaderboardData").transform.Find("rankLabel").GetComponent<UnityEngine.UI.Text>().text);
            }
            Assert.Empty(Engine.Exceptions);
        }
    
        /// <summary>What the backend holds before the game starts: the store's entries (friends, inventory), and title
        /// data entries beside the title's own versions.</summary>
        void Backend(string store, string titleData = "", string versionInfo = "{\"fileNames\": [], \"versions\": [], \"packets\": []}")
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataFolder, "PlayFabLocalStore.json"), store);
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataFolder, "PlayFabTitleData.json"),
                "{\"androidMinVersion\": \"1.0.0\", \"VersionInfo\": " + versionInfo + titleData + "}");
        }

        [Fact]
        public void AGiftToAFriendOfTheListCostsItsPriceAndWaitsItsCooldown()
        {
            Backend("{\"Friends\": [{\"FriendPlayFabId\": \"FRIEND1\", \"FacebookInfo\": {\"FullName\": \"Alex\"}}]}");
            StartToParkPastTheTutorial();
            Assert.True(Engine.Click("socialButton"));
            Engine.Seconds(2);
            Assert.True(Engine.Click("FacebookButton"));
            ChooseSave("UI_TakeLocalSave"); // the choose-save popup clears the screen: the player opens the social view again
            Assert.True(Engine.Click("socialButton"));
            Engine.Seconds(2);
            var friend = UnityEngine.Object.FindObjectOfType<Evrivik.RCTM.Views.SocialFriendData>();
            Assert.Equal("Alex", friend.transform.Find("nameLabel").GetComponent<UnityEngine.UI.Text>().text);

            float coins = Wallet.Instance.SoftCurrency;
            friend.SocialFriendButton.onClick.Invoke();
            Engine.Seconds(1);
            Assert.True(Active("sendGiftButtonOn"));
            Assert.True(Engine.Click("sendGiftButtonOn"));
            Engine.Seconds(1);
            Assert.Equal(coins - 100, Wallet.Instance.SoftCurrency); // Gifting's price
            Assert.Contains("FRIEND1", System.IO.File.ReadAllText(System.IO.Path.Combine(DataFolder, "PlayFabLocalStore.json")));
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.SendaGiftDialogView));

            friend.SocialFriendButton.onClick.Invoke(); // a day to wait before the next gift to this friend
            Engine.Seconds(1);
            Assert.True(Active("sendGiftButtonOff"));
            Assert.False(Active("sendGiftButtonOn"));
            Assert.StartsWith("Next gift in 23h", Engine.Find("messageSendGift").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AFriendsGiftWaitingInTheInventoryIsClaimedFromTheGiftView()
        {
            Backend("{\"Inventory\": [{\"ItemId\": \"Gift_Tickets\", \"ItemInstanceId\": \"Gift1\", \"DisplayName\": \"Tickets\", \"Annotation\": \"FRIEND1\"}]}",
                ", \"Catalog\": [{\"ItemId\": \"Gift_Tickets\", \"Container\": {\"VirtualCurrencyContents\": {\"TK\": 5}}}]");
            StartToParkPastTheTutorial();
            Assert.True(Engine.Send("MainHUDView", "UI_OpenShop", null)); // the game's normal state: the gifts waiting show
            Engine.Seconds(1);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.SocialGiftView));
            int tickets = Wallet.Instance.HardCurrency;
            Assert.True(Engine.Click("claimButton"));
            Engine.Seconds(6); // the tickets' celebration
            Assert.Equal(tickets + 5, Wallet.Instance.HardCurrency);
            Assert.DoesNotContain("Gift1", System.IO.File.ReadAllText(System.IO.Path.Combine(DataFolder, "PlayFabLocalStore.json")));
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.SocialGiftView)); // its one gift claimed
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.AnnouncementView)); // then the weekly challenge's
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>A friend's gift shown before Facebook is connected names its sender once the connection brings the
        /// friends list, in that session.</summary>
        [Fact]
        public void AGiftsRowNamesItsSenderInTheSessionFacebookIsConnected()
        {
            Backend("{\"Friends\": [{\"FriendPlayFabId\": \"FRIEND1\", \"FacebookInfo\": {\"FullName\": \"Alex\"}}], " +
                "\"Inventory\": [{\"ItemId\": \"Gift_Coins\", \"ItemInstanceId\": \"Gift1\", \"DisplayName\": \"100 Coins\", \"Annotation\": \"FRIEND1\"}]}");
            StartToParkPastTheTutorial();
            Assert.True(Engine.Click("socialButton")); // the game's normal state: the gift waiting shows
            Engine.Seconds(2);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.SocialGiftView));
            Assert.True(Engine.Click("FacebookButton"));
            ChooseSave("UI_TakeLocalSave");
            FramesUntil(() => Engine.Find("playerNameText").GetComponent<UnityEngine.UI.Text>().text == "Alex");
            Assert.Empty(Engine.Exceptions);
        }
    
        [Fact]
        public void TheServersTimeAndANewerDatabaseFromTheTitleDataAreUsed()
        {
            string gifting = Evrivik.RCTM.Utils.SaveFileUtils.CompressSaveFileString("[{\"giftCostValue\": 50, \"giftCostType\": 1, \"giftTimer\": 24}]");
            Backend("{}", ", \"DatabaseVersion\": \"7.0\", \"Gifting0\": \"" + gifting + "\"",
                "{\"fileNames\": [\"Gifting\"], \"versions\": [2], \"packets\": [1]}");
            StartToPark();
            Assert.InRange(TimeManager.Instance.GetDateTime().Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(DataFolder, "GameData", "Gifting")));
            Assert.Equal(50, SocialInventoryManager.Instance.giftingData.giftCostValue); // the built-in database says 100
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheWeeklyChallengesAnnouncementThenTheTitleNewsShowOnce()
        {
            Backend("{}", ", \"News\": [{\"NewsId\": \"N1\", \"Title\": \"Park news\", \"Body\": \"A new coaster\"}]");
            StartToParkPastTheTutorial();
            Account.Instance.AddXP(100); // news are for players past level 1
            Engine.Seconds(1);
            VisitTheShop();
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.PlayfabNewsPopupView));
            Assert.Equal("Park news", Engine.Find("titleText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(Engine.Send("PlayfabNewsPopupView", "UI_CloseView", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("MainHUDView", "UI_OpenShop", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("ShopView", "CloseUi", null));
            Engine.Seconds(1);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.PlayfabNewsPopupView));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PushOptInRateTheAppAndTheFAQAreRecordedAndNotificationsScheduled()
        {
            var log = new System.IO.StringWriter();
            System.IO.TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                StartToParkPastTheTutorial();
                ViewManager.Instance.AddView(ViewID.PushNotificationsPopupView); // as PlayerNotificationPopupManager opens it on iOS
                Engine.Seconds(1);
                Assert.True(Engine.Send("PushNotificationsPopupView", "UI_AcceptButton", null));
                Assert.True(Account.Instance.HasAskedForPushNotifications);
                VisitTheShop(); // in the game's normal state the level-up celebrations play, then the rating popup
                int xp = -Account.Instance.PlayerXP;
                for (int level = Account.Instance.PlayerLevel; level < 10; level++) xp += PlayerLevel.GetXpNeeded(level);
                Account.Instance.AddXP(xp);
                FramesClosingLevelUps(() => ViewManager.Instance.IsActiveView(ViewID.RateTheAppPopupView));
                Assert.True(Engine.Send("RateTheAppPopupView", "UI_SelectStar", "2"));
                Assert.True(Engine.Send("RateTheAppPopupView", "UI_OnRateClicked", null)); // two stars: the FAQ
                Engine.Seconds(2); // the analytics event goes once the connection is checked

                NewProcess(); // the next start schedules the notifications the player accepted
                StartToPark();
                Engine.Seconds(2);
            }
            finally { Console.SetOut(console); }
            string output = log.ToString();
            Assert.Contains("RecordEvent pushNotePopup", output);
            Assert.Contains("RecordEvent userAcceptsNotifications", output);
            Assert.Contains("RecordEvent userRatesApp", output);
            Assert.Contains("[Helpshift stand-in] showFAQs", output);
            Assert.Contains("ScheduleLocalNotification " + "pushnotes__d1".GetHashCode(), output);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
