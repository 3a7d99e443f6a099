using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Social;
using PlayFab.ClientModels;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>Issue 15: the social features and services from the game's start, through the PlayFab, sign-in, push and
    /// Helpshift stand-ins.</summary>
    public class SocialTests : GameTest
    {
        /// <summary>Frames until the condition holds (thirty seconds of game time at most).</summary>
        static void FramesUntil(Func<bool> condition)
        {
            for (int i = 0; i < 30 * 30 && !condition(); i++) Engine.Frame();
            Assert.True(condition());
        }

        /// <summary>The cloud save: the player's user data in PlayFab, its packets merged.</summary>
        static Dictionary<string, string> CloudSave()
        {
            Dictionary<string, string> cloud = null;
            PlayFab.PlayFabClientAPI.GetUserData(new GetUserDataRequest(), result => cloud = SocialPlatformsUtil.MergeDownloadedPackets(result.Data), error => { });
            Engine.Frames(2);
            return cloud;
        }

        static bool Active(string name) { return Engine.Find(name) != null; }

        /// <summary>The player skips the tutorial and closes its card pack, as stubs/Player/example.txt does.</summary>
        static void SkipTutorial()
        {
            Assert.True(Engine.Send("Tutorial", "UI_Skip", null));
            Engine.Seconds(2);
            Engine.Send("CardOpening(Clone)", "UI_Skip", null);
            Engine.Seconds(2);
            Engine.Send("CardOpening(Clone)", "UI_Close", null);
            Engine.Seconds(2);
        }

        /// <summary>The player opens the shop and closes it: the game is back in its normal state, and the weekly
        /// challenge's announcement shows; the player closes it.</summary>
        static void VisitTheShop()
        {
            Assert.True(Engine.Send("MainHUDView", "UI_OpenShop", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("ShopView", "CloseUi", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("AnnouncementView", "UI_CloseButton", null));
            Engine.Seconds(1);
        }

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
            SkipTutorial(); // saves the account and the cards
            Engine.Pause(true);
            Engine.Seconds(2);
            Dictionary<string, string> cloud = CloudSave();
            foreach (var save in SaveManager.GetAllLocalSaves())
                Assert.Equal(save.Value.ToString(), cloud[save.Key.ToString()]);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void FacebookConnectsAndDisconnectsFromTheSocialView()
        {
            StartToPark();
            SkipTutorial();
            Assert.True(Engine.Send("MainHUDView", "UI_ShowFacebookFriends", null));
            Engine.Seconds(2);
            Assert.True(Active("DisconnectedMessage"));
            Assert.True(Engine.Send("SocialView", "UI_ToggleFacebookStatus", null));
            ChooseSave("UI_TakeLocalSave");
            Assert.True(SocialPlatformsManager.Instance.IsFacebookConnected());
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
            StartToPark();
            SkipTutorial();
            Account.Instance.AddXP(100000);
            int level = Account.Instance.PlayerLevel;
            Assert.True(Engine.Send("MainHUDView", "UI_ShowFacebookFriends", null));
            Engine.Seconds(2);
            Assert.True(Engine.Send("SocialView", "UI_ToggleFacebookStatus", null));
            FramesUntil(() => ViewManager.Instance.IsActiveView(ViewID.ChooseSaveGamePopupView));
            Assert.True(Engine.Send("ChooseSaveGamePopupView", "UI_TakeOnlineSave", null));
            FramesToPark(); // the local saves deleted, the park reloaded from the cloud's
            Assert.Equal(level, Account.Instance.PlayerLevel);
            Assert.True(SocialPlatformsManager.Instance.IsFacebookConnected());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AtLevelSevenThePopupConnectsFacebookAndTheLeaderboardsRankThePlayer()
        {
            StartToPark();
            SkipTutorial();
            VisitTheShop();
            while (Account.Instance.PlayerLevel < 7) { Account.Instance.AddXP(10); Engine.Frames(1); }
            FramesUntil(() => ViewManager.Instance.IsActiveView(ViewID.ConnectToFacebookPopupView));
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
    }
}
