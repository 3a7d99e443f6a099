/*
 * Drives the game from launch to the park scene through the GameTest helpers and checks the active
 * scene, the visible HUD and an empty exception log. The second test plays past the tutorial,
 * builds a ride, then changes the wallet, an achievement, a mission and the marketing state. It
 * takes all of this as one string, starts again in the same data folder, and requires the same
 * string and the ride back after loading.
 */
using System.IO;
using System.Linq;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Player;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void TheStartRunsFromTheSplashToTheParkWithTheMainHUD()
        {
            StartToPark();
            Assert.Equal("Park", SceneManager.GetActiveScene().name);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.MainHUDView));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AFirstStartSavesTheParkAndASecondStartLoadsItBack()
        {
            StartToParkPastTheTutorial();
            string ride = BuildFirstRide();
            Assert.Empty(Engine.Exceptions);
            // A first start must have written these three save files before anything is read back.
            foreach (string file in new[] { "Park.gd", "Account.gd", "CardInventory.gd" })
                Assert.True(File.Exists(Path.Combine(DataFolder, "SaveFolder", file)), file);
            // A campaign, an achievement's progress and a resolved mission too; then all the player has, to be read back.
            MarketingCampaignsManager.Instance.StartMarketingCampaign(MarketingCampaignState.Paid);
            AchievementManager.Instance.AddProgress("Achievement_CarHonk", 1);
            EventSystem.Dispatch(MissionEnum.Mission, MissionManager.Instance.GetMissionAtPos(1).GetActionGoal());
            // Two frames let the game handle the campaign, progress and dispatched mission goal
            // before the snapshot is taken.
            Engine.Frames(2);
            // Joins every checked value into one string, so a single Assert.Equal compares them
            // all. Because it reads the singletons each time it is called, calling it after
            // NewProcess reads the reloaded state.
            string Player() => string.Join(" | ", Wallet.Instance.SoftCurrency, Wallet.Instance.HardCurrency,
                CardInventory.Instance.Cards.Sum(c => c.amount), Account.Instance.PlayerLevel + "/" + Account.Instance.PlayerXP,
                string.Join(",", MissionManager.Instance.Missions.Select(m => m.assetName + ":" + m.counter)) + MissionManager.Instance.GetMissionStateAtPos(1),
                AchievementManager.Instance.GetAchievementProgress("Achievement_CarHonk").Value,
                ChallengeManager.Instance.GetCurrentChallenge().assetName,
                MarketingCampaignsManager.Instance.CurrentMarketingState + "" + MarketingCampaignsManager.Instance.MarketingCampaignStartDateTime,
                TutorialManager.Instance.IsSequenceCompleted(1));
            string before = Player();

            // A second start in the same data folder, as a new process.
            NewProcess();
            StartToPark();

            // The ride's identification name returned by BuildFirstRide must be among the reloaded
            // park's entities.
            Assert.Contains(ParkManager.currentPark.GetParkEntitiesAsList(), e => e.parkEntityData.identificationName == ride);
            Assert.Equal(before, Player());
            // The tutorial sequence was completed before saving, so the second start must not show
            // the tutorial view.
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.Tutorial));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
