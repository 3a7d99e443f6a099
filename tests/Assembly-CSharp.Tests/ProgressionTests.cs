using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Sound;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>Issue 8: missions, achievements, challenge, marketing, tutorial — through the game's managers,
    /// after the login and loads the game's start makes.</summary>
    public class ProgressionTests : GameTest, System.IDisposable
    {
        /// <summary>What ParkManager.LoadWorld does before the park's world: databases, then the player's saves.</summary>
        void LoadGame()
        {
            LogIn();
            SoundManager.Instance.Initialize();
            CardDatabase.InitializeDatabase();
            CardPack.LoadCardPackDatabase();
            PlayerLevel.LoadPlayerLevelDatabase();
            PlayerLevel.LoadPlayerLevelRelatedDatabases();
            SimulationParameters.Initialize();
            CardInventory.Instance.Load();
            Wallet.Instance.Load();
            Account.Instance.LoadAccount(CardInventory.Instance);
        }

        /// <summary>What ParkManager.ContinueLoading does: the clock, then the login that loads the player's cloud save.</summary>
        bool LogIn()
        {
            // the backend's title data: the lowest version allowed and the server's database versions (none newer)
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataFolder, "PlayFabTitleData.json"),
                "{\"androidMinVersion\": \"1.0.0\", \"VersionInfo\": \"{}\"}");
            bool? loaded = null;
            System.Action<bool> onLoaded = success => loaded = success;
            SocialEventManager.OnPlayerSaveGameLoaded += onLoaded;
            SaveManager.StartSaveManager();
            GameDataManager.StartGameDataManager();
            Settings.Instance.LoadSettings();
            TimeManager.Instance.Initialize();
            SocialPlatformsManager.Instance.Initialize();
            for (int i = 0; i < 6000 && loaded == null; i++) Engine.Frames(1);
            SocialEventManager.OnPlayerSaveGameLoaded -= onLoaded;
            Assert.Empty(Engine.Exceptions);
            return loaded == true;
        }

        /// <summary>What ParkManager.CleanAndGoToScene disposes when the park is left.</summary>
        void System.IDisposable.Dispose()
        {
            CardInventory.Instance.Dispose();
            MissionManager.Instance.Dispose();
            ChallengeManager.Instance.Dispose();
            Wallet.Instance.Dispose();
            Account.Instance.Dispose();
            TutorialManager.Instance.Dispose();
            MarketingCampaignsManager.Instance.Dispose();
            SaveManager.isAllowedToSave = false;
            base.Dispose();
        }

        [Fact]
        public void MissionsFillThreeSlotsProgressFromEventsAndGiveTheirReward()
        {
            LoadGame();
            MissionManager.Instance.Load();
            for (int pos = 0; pos < 3; pos++)
                Assert.NotNull(MissionManager.Instance.GetMissionAtPos(pos).MissionTable);

            MissionItem openPack = MissionManager.Instance.Missions.First(m => m.assetName == "Mission_OpenPack_Any");
            int slot = System.Array.IndexOf(MissionManager.Instance.Missions, openPack);
            EventSystem.Dispatch(MissionEnum.Mission, openPack.GetActionGoal());
            Engine.Frames(2);
            Assert.Equal(MissionState.Resolved, MissionManager.Instance.GetMissionStateAtPos(slot));

            int tickets = Wallet.Instance.HardCurrency;
            MissionManager.Instance.GiveReward(slot);
            Assert.True(Wallet.Instance.HardCurrency > tickets);
            Assert.Contains("Mission_OpenPack_Any", MissionManager.Instance.FinishedMission);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SkippedMissionCostsItsTicketsThroughTheDialogAndGivesItsReward()
        {
            LoadGame();
            MissionManager.Instance.Load();
            Wallet.Instance.AddHardCurrency(20);
            MissionItem mission = MissionManager.Instance.GetMissionAtPos(0);
            int tickets = Wallet.Instance.HardCurrency;
            float coins = Wallet.Instance.SoftCurrency;
            MissionManager.Instance.CompleteMission(0);
            Engine.Frames(2);
            UnityEngine.Object.FindObjectOfType<GameDialogView>().AcceptDialog();
            Engine.Frames(2);
            Assert.Equal(tickets - mission.MissionTable.skipValue, Wallet.Instance.HardCurrency);
            Assert.True(Wallet.Instance.SoftCurrency > coins); // slot 0 rewards coins
            Assert.Contains(mission.assetName, MissionManager.Instance.FinishedMission);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AchievementProgressesFromItsGoalEventResolvesAtItsAmountAndIsClaimed()
        {
            LoadGame();
            AchievementManager.Instance.Load();
            EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.PeepCount, 60);
            Assert.Equal(AchievementState.InProgress, AchievementManager.Instance.GetAchievementProgress("Achievement_PeepCount").State);
            EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.PeepCount, 100);
            Assert.Equal(AchievementState.Resolved, AchievementManager.Instance.GetAchievementProgress("Achievement_PeepCount").State);
            EventSystem.Dispatch(AchievementEvents.ClaimAchievement, "Achievement_PeepCount");
            Assert.Equal(AchievementState.Closed, AchievementManager.Instance.GetAchievementProgress("Achievement_PeepCount").State);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PaidMarketingCampaignBoostsPeepsForItsTime()
        {
            LoadGame();
            MarketingCampaignsManager.Instance.Load();
            Assert.True(MarketingCampaignsManager.Instance.StartMarketingCampaign(MarketingCampaignState.Paid));
            Assert.Equal(0.5f, MarketingCampaignsManager.Instance.GetCurrentMarketingCampaignPeepBonus());
            double minutesLeft = MarketingCampaignsManager.Instance.GetNextMarketingCampaignTime().Value.TotalMinutes;
            Assert.InRange(minutesLeft, 239, 240); // Marketing's paidTimer
            Assert.False(MarketingCampaignsManager.Instance.StartMarketingCampaign(MarketingCampaignState.Free));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TutorialStartsOnGameStartAndItsStepEndsOnTap()
        {
            LoadGame();
            new UnityEngine.GameObject("CelebrationFX").AddComponent<CelebrationFXManager>(); // the park scene's
            TutorialManager.Instance.Load();
            EventSystem.Dispatch(GameStateEvent.ParkEntered);
            EventSystem.Dispatch(TutorialEvent.Tutorial, "GameStart");
            Engine.Seconds(1.5f);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.Tutorial));

            UnityEngine.Object.FindObjectOfType<TutorialView>().UI_Next();
            Assert.Equal(2, TutorialManager.Instance.currentTuto.step);
            EventSystem.Dispatch(TutorialEvent.Tutorial, new object[] { "MoveCamera" });
            Engine.Frames(2);
            Assert.Equal(3, TutorialManager.Instance.currentTuto.step);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void WeeklyChallengeIsPickedForThePlayersLevelUntilItsStartingDay()
        {
            LoadGame();
            SaveManager.isAllowedToSave = true; // what entering the park allows (SocialPlatformsManager, ParkBeingEntered)
            ChallengeManager.Instance.Initialize();
            Engine.Frames(2);
            Assert.Equal("Challenge_Week1", ChallengeManager.Instance.GetCurrentChallenge().assetName);
            System.TimeSpan left = ChallengeManager.Instance.GetDelta().Value;
            Assert.True(left.TotalSeconds > 0 && left.TotalDays <= 7);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
