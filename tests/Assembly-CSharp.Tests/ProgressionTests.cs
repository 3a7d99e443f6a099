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
    /// <summary>Missions, achievements, challenge, marketing, tutorial — through the game's managers,
    /// after the login and loads the game's start makes.</summary>
    public class ProgressionTests : GameTest, System.IDisposable
    {
        /// <summary>What ParkManager.LoadWorld does before the park's world: databases, then the player's saves.</summary>
        void LoadGame()
        {
            // The login comes first, so the cloud save is loaded before the databases and the
            // player read it.
            LogIn();
            SoundManager.Instance.Initialize();
            CardDatabase.InitializeDatabase();
            CardPack.LoadCardPackDatabase();
            PlayerLevel.LoadPlayerLevelDatabase();
            PlayerLevel.LoadPlayerLevelRelatedDatabases();
            SimulationParameters.Initialize();
            // The inventory is loaded before the account, which is loaded with it.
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
            // Null means no answer yet, false a failed load; the wait below stops on either.
            bool? loaded = null;
            System.Action<bool> onLoaded = success => loaded = success;
            // Subscribed before the managers start, so an answer raised during their start is not
            // missed.
            SocialEventManager.OnPlayerSaveGameLoaded += onLoaded;
            SaveManager.StartSaveManager();
            GameDataManager.StartGameDataManager();
            Settings.Instance.LoadSettings();
            TimeManager.Instance.Initialize();
            SocialPlatformsManager.Instance.Initialize();
            // The wait is at most 6000 frames. If the event never fires, loaded stays null and
            // LogIn returns false.
            for (int i = 0; i < 6000 && loaded == null; i++) Engine.Frames(1);
            // The handler is removed because the event is static and would outlive this test.
            SocialEventManager.OnPlayerSaveGameLoaded -= onLoaded;
            Assert.Empty(Engine.Exceptions);
            // Only a successful load returns true; both null and false return false.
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
            // Saving is switched off again, so the next test saves nothing before it enters its
            // park.
            SaveManager.isAllowedToSave = false;
            base.Dispose();
        }

        static int TutorialStep => TutorialManager.Instance.currentTuto.step;
        static bool Shown(string name) => Engine.Find(name) != null;

        [Fact]
        public void AchievementsViewListsThemByFilterAndClaimsOneForItsStatueAndTickets()
        {
            StartToParkPastTheTutorial();
            Engine.Send("missionGroup", "OpenCloseBubble", null);
            BuildBesideTheEntrance("FlatRide_MerryGoRound"); // 300 coins spent
            // The 300 coins spent on the merry-go-round resolve the spending achievement.
            Assert.Equal(AchievementState.Resolved, AchievementManager.Instance.GetAchievementProgress("Achievement_SpendCoins_1").State);

            Assert.True(Engine.Send("MainHUDView", "UI_OpenAchievements", null));
            Engine.Seconds(1);
            Assert.True(Shown("containerViewport/AchievementInfoData(Clone)/achievementsMedal1")); // the resolved medal, first
            Assert.Equal("Big spender", Engine.Find("AchievementInfoData(Clone)/achievementsMedal1/title").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(Engine.Send("AchievementsView", "OnFilterSelected", "Coaster"));
            Engine.Frames(2);
            Assert.Equal("Coaster fan", Engine.Find("AchievementInfoData(Clone)/achievementsTrophy0/title").GetComponent<UnityEngine.UI.Text>().text);
            // Under the Park filter the first listed entry is the spending achievement, which is
            // the one claimed; the reload below checks it is closed.
            Assert.True(Engine.Send("AchievementsView", "OnFilterSelected", "Park"));
            Engine.Frames(2);
            int tickets = Wallet.Instance.HardCurrency;
            Assert.True(Engine.Send("AchievementInfoData(Clone)", "OnClaimAchievement", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("AchievementsView", "UI_CloseView", null));
            // The lion statue arrives as a card, so its opening is skipped and closed after the
            // view.
            SkipAndCloseTheCardOpening();
            Assert.Equal(tickets + 5, Wallet.Instance.HardCurrency);
            Assert.NotNull(CardInventory.Instance.GetOwnedCardById("Prop_StatueLion"));
            Assert.Empty(Engine.Exceptions);

            NewProcess(); // the claim was saved (Achievements.gd)
            StartToPark();
            // A claimed achievement goes from Resolved to Closed.
            Assert.Equal(AchievementState.Closed, AchievementManager.Instance.GetAchievementProgress("Achievement_SpendCoins_1").State);
        }

        [Fact]
        public void MarketingCampaignsFromTheHUDButtonAFreeOneThroughTheAdsVideoAndAPaidOneForTickets()
        {
            StartToParkPastTheTutorial();
            VisitTheShop();
            Account.Instance.AddXP(30); // past marketing's unlock level (3)
            // Up to ten seconds, closing each level-up view, until the marketing button appears.
            for (int i = 0; i < 10 && !Shown("marketingButton"); i++)
            {
                Engine.Seconds(1);
                Engine.Send("LevelUpView", "CloseButtonUi", null);
            }
            Assert.True(Engine.Send("marketingButton", "UI_OpenMarketingCampaigns", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("MarketingCampaignsView", "UI_FreeCampaign", null)); // the ads stand-in's video plays through
            Engine.Seconds(2);
            Assert.Equal(MarketingCampaignState.Free, MarketingCampaignsManager.Instance.CurrentMarketingState);
            // The free campaign gives 0.2, shown as +20% guests.
            Assert.Equal(0.2f, MarketingCampaignsManager.Instance.GetCurrentMarketingCampaignPeepBonus());
            Assert.Equal("+20% guests", Engine.Find("marketingButton/peepBoost").GetComponent<UnityEngine.UI.Text>().text);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.MarketingCampaignsView));

            // its hour over, the HUD's button ends it
            TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddMinutes(61));
            Engine.Seconds(2);
            Assert.Equal(MarketingCampaignState.None, MarketingCampaignsManager.Instance.CurrentMarketingState);

            int tickets = Wallet.Instance.HardCurrency;
            Assert.True(Engine.Send("marketingButton", "UI_OpenMarketingCampaigns", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("MarketingCampaignsView", "UI_PaidCampaign", null));
            Engine.Seconds(1);
            // The paid campaign costs 10 tickets and gives 0.5.
            Assert.Equal(tickets - 10, Wallet.Instance.HardCurrency);
            Assert.Equal(0.5f, MarketingCampaignsManager.Instance.GetCurrentMarketingCampaignPeepBonus());
            Assert.Empty(Engine.Exceptions);

            NewProcess(); // the running campaign was saved (Marketing.gd)
            StartToPark();
            Assert.Equal(MarketingCampaignState.Paid, MarketingCampaignsManager.Instance.CurrentMarketingState);
        }

        [Fact]
        public void TheTrainStationsBubbleSendsThePeepTrainFromItsLevel()
        {
            StartToParkPastTheTutorial();
            VisitTheShop();
            Account.Instance.AddXP(450); // past the train station's level (10)
            // Up to thirty seconds, closing every level-up view and the rate popup while the
            // ceremony runs.
            for (int i = 0; i < 30 && CelebrationManager.levelUpCeremonyOngoing; i++)
            {
                Engine.Seconds(1);
                Engine.Send("LevelUpView", "CloseButtonUi", null);
                Engine.Send("RateTheAppPopupView", "UI_OnCloseClicked", null); // the level 10 popup, if shown
            }
            // The station is touched at its screen position, as a player would tap it.
            UnityEngine.Vector3 station = UnityEngine.Camera.main.WorldToScreenPoint(Engine.Find("TrainStation").transform.position);
            Engine.Touch(station.x, station.y);
            Engine.Seconds(1);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.TrainStationIconMarkerView));
            // The boost is taken before the train is sent, so the rise can be measured.
            float boost = MarketingCampaignsManager.Instance.GetOverallTargetPeepsBoost();
            Assert.True(Engine.Send("TrainStationIconMarkerUI(Clone)", "UI_SendTrain", null));
            Engine.Seconds(2);
            Assert.True(MarketingCampaignsManager.Instance.IsTrainStationSent);
            Assert.True(MarketingCampaignsManager.Instance.GetOverallTargetPeepsBoost() > boost);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.TrainStationIconMarkerView));
            Assert.Empty(Engine.Exceptions);

            NewProcess(); // the train sent was saved (Marketing.gd)
            StartToPark();
            Assert.True(MarketingCampaignsManager.Instance.IsTrainStationSent);
        }

        [Fact]
        public void TheFirstTutorialRunsFromTheGameStartThroughThePlayersActions()
        {
            StartToPark();
            Engine.Seconds(2);
            Assert.Equal(1, TutorialStep);
            Assert.True(Engine.Send("Tutorial", "UI_Next", null));
            // One UI_Next moves from step 1 to step 2, and the drag finishes step 2, so step 3
            // follows.
            Engine.Drag(640, 300, 640, 500); // the camera moved
            Engine.Seconds(1);
            Assert.Equal(3, TutorialStep);
            Engine.Send("Tutorial", "UI_Next", null);
            Engine.Send("Tutorial", "UI_Next", null);
            Engine.Seconds(1);
            Engine.Send("Tutorial", "UI_Next", null); // step 5 waits for the daily pack, not for a tap
            Assert.Equal(5, TutorialStep);
            Assert.True(Engine.Click("dailyRewardButton/button"));
            SkipAndCloseTheCardOpening();
            Assert.Equal(6, TutorialStep);
            PanToEntrance();
            Assert.True(Engine.Send("MainHUDView", "UI_BuildButton", null));
            Engine.Seconds(1);
            // Picking the merry-go-round in the build list moves the tutorial to step 7.
            Assert.True(Engine.Send("peDataListElementPrefab_FlatRide_MerryGoRound", "UI_OnClick", null));
            Engine.Seconds(1);
            Assert.Equal(7, TutorialStep);
            // The drag moves the ride beside the entrance, and confirming it moves the tutorial to
            // step 8.
            Engine.Drag(939, 571, 863, 676);
            Assert.True(Engine.Click("confirmButton"));
            Engine.Seconds(2);
            Assert.Equal(8, TutorialStep);
            for (int step = 8; step <= 13; step++)
            {
                // Checked before each step's UI_Next. Missions show from step 11 and terraforming
                // from step 13, so at step 11 the bubble shows but terraforming does not.
                Assert.Equal(step > 10, Shown("missionGroup"));
                Assert.Equal(step > 12, Shown("terraformButton"));
                Assert.True(Engine.Send("Tutorial", "UI_Next", null));
                Engine.Seconds(1);
            }
            Assert.True(TutorialManager.Instance.IsSequenceCompleted(1));
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.Tutorial));
            Assert.Empty(Engine.Exceptions);

            NewProcess(); // the finished tutorial is saved: a second start does not run it
            StartToPark();
            Engine.Seconds(2);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.Tutorial));
            Assert.True(Shown("missionGroup"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SkippingTheTutorialGivesItsPackAndIsSaved()
        {
            StartToPark();
            Engine.Seconds(2);
            Assert.True(Engine.Send("Tutorial", "UI_Skip", null));
            // Three seconds let the tutorial's pack open.
            Engine.Seconds(3);
            Assert.True(Shown("CardOpening(Clone)"));
            Assert.NotNull(CardInventory.Instance.GetOwnedCardById("FlatRide_MerryGoRound")); // the tutorial pack's card
            Assert.True(TutorialManager.Instance.IsSequenceCompleted(1));
            // The skip is written to Tutorial.gd at once, without leaving the park.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(DataFolder, "SaveFolder", "Tutorial.gd")));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void MissionsShowInTheHUDsBubbleProgressFromPlacingAndAreClaimedOrSkipped()
        {
            StartToParkPastTheTutorial();
            // the tutorial's pack resolved the opening mission: the bubble opens on it, its button claims its tickets
            Assert.Equal("Open 1 card pack", Engine.Find("missionNames1").GetComponent<UnityEngine.UI.Text>().text);
            int tickets = Wallet.Instance.HardCurrency;
            Assert.True(Engine.Click("missionButtons1"));
            Engine.Seconds(2);
            // The opening mission gives 2 tickets.
            Assert.Equal(tickets + 2, Wallet.Instance.HardCurrency);
            // the slot goes on with a next mission of its own (MissionTable's other rows for it)
            Assert.NotEqual("Open 1 card pack", Engine.Find("missionNames1").GetComponent<UnityEngine.UI.Text>().text);
            Assert.NotEqual(MissionState.Closed, MissionManager.Instance.GetMissionStateAtPos(1));

            BuildBesideTheEntrance("FlatRide_MerryGoRound");
            // OpenCloseBubble is sent only when the row is missing, so a bubble that is already
            // open stays open.
            if (Engine.Find("missionProgress0") == null) Engine.Send("missionGroup", "OpenCloseBubble", null);
            Engine.Frames(2);
            // One placement out of the mission's three.
            Assert.Equal("1 / 3", Engine.Find("missionProgress0").GetComponent<UnityEngine.UI.Text>().text);

            // the placing mission skipped for its tickets: its coins are given
            tickets = Wallet.Instance.HardCurrency;
            float coins = Wallet.Instance.SoftCurrency;
            Assert.True(Engine.Click("skipButtons0"));
            Engine.Frames(2);
            Assert.True(Engine.Send("GameDialogView", "AcceptDialog", null));
            Engine.Seconds(2);
            // Skipping costs 5 tickets.
            Assert.Equal(tickets - 5, Wallet.Instance.HardCurrency);
            Assert.True(Wallet.Instance.SoftCurrency > coins);
            Assert.NotEqual("Place 3 items in your park", Engine.Find("missionNames0").GetComponent<UnityEngine.UI.Text>().text);
            Assert.NotEqual(MissionState.Closed, MissionManager.Instance.GetMissionStateAtPos(0)); // its skip button is the new one's
            Assert.Empty(Engine.Exceptions);

            NewProcess(); // the finished missions were saved (Mission.gd)
            StartToPark();
            Assert.Contains("Mission_OpenPack_Any", MissionManager.Instance.FinishedMission);
            Assert.Contains("Mission_Place_Any", MissionManager.Instance.FinishedMission);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The weekly challenge's announcement shows the week's challenge; once closed, the challenge is no longer
        /// new and the announcement is not shown again, nor at the next start.</summary>
        [Fact]
        public void TheWeeklyChallengesAnnouncementShowsItAndOnceClosedIsNotShownAgain()
        {
            StartToParkPastTheTutorial();
            Assert.True(Engine.Send("MainHUDView", "UI_OpenShop", null));
            Engine.Seconds(1);
            // Only active texts are kept, so the labels of unused goal rows do not count.
            var texts = Engine.Find("WeeklyChallengeAnnouncement(Clone)/challengeWidget").GetComponentsInChildren<UnityEngine.UI.Text>().Where(t => t.gameObject.activeInHierarchy).ToList();
            Assert.Equal("Wooden week: build a wooden coaster", texts.Single(t => t.name == "title").text);
            Assert.Equal(new[] { "Coaster type", "Min. length" }, texts.Where(t => t.name.EndsWith("Label")).Select(t => t.text)); // its own goals only
            Assert.DoesNotContain(texts, t => t.text == "" || t.name == "lvlRequired"); // no empty label, no level line: it is open
            Assert.True(Engine.Send("ShopView", "CloseUi", null));
            Engine.Seconds(1);
            // Closing the announcement marks the challenge as no longer new.
            Assert.True(Engine.Click("WeeklyChallengeAnnouncement(Clone)/closeButton"));
            Engine.Seconds(2);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.AnnouncementView));

            NewProcess();
            StartToPark();
            Assert.True(Engine.Send("MainHUDView", "UI_OpenShop", null)); // which showed it at the first start
            Engine.Seconds(1);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.AnnouncementView));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void WeeklyChallengeShowsInTheMissionBubbleIsResolvedByATestedCoasterAndClaimed()
        {
            StartToParkPastTheTutorial();
            if (Engine.Find("challengeTabButton") == null) Engine.Send("missionGroup", "OpenCloseBubble", null);
            Assert.True(Engine.Send("challengeTabButton", "SelectCategoryUI", null));
            Engine.Frames(2);
            var texts = Engine.Find("MissionBubblePrefab(Clone)/tabs1/challengeWidget").GetComponentsInChildren<UnityEngine.UI.Text>().Where(t => t.gameObject.activeInHierarchy).ToList();
            Assert.Equal("Wooden week: build a wooden coaster", texts.Single(t => t.name == "title").text);
            Assert.Equal(new[] { "Coaster type", "Min. length" }, texts.Where(t => t.name.EndsWith("Label")).Select(t => t.text)); // as in the announcement
            Assert.DoesNotContain(texts, t => t.text == "" || t.name == "lvlRequired");
            // Days and hours, or hours and minutes: "3d 4h" or "5h 12m".
            Assert.Matches(@"^\d+(d \d+h|h \d+m)$", texts.Single(t => t.name == "remaining").text);
            // Now plus the delta gives the challenge's end. The extra minute carries an end just
            // short of the hour into it: 09:59:30 becomes 10:00:30.
            System.DateTime ends = TimeManager.Instance.GetDateTime().Value.Add(ChallengeManager.Instance.GetDelta().Value).AddMinutes(1);
            Assert.Equal((System.DayOfWeek.Monday, 10), (ends.DayOfWeek, ends.Hour)); // ChallengeParameters.json: startingDay 1, startingHour 10
            var shown = Engine.Find("MissionBubblePrefab(Clone)").GetComponentsInChildren<UnityEngine.UI.Text>().Where(t => t.gameObject.activeInHierarchy);
            Assert.DoesNotContain(shown, t => t.name.StartsWith("mission") || t.name.StartsWith("rewardTexts")); // no mission row beside the challenge
            Assert.True(Engine.Click("missionTabButton")); // back to the missions
            Assert.NotNull(Engine.Find("missionNames0"));
            Assert.True(Shown("MissionBubblePrefab(Clone)/tabs0"));
            Assert.False(Shown("MissionBubblePrefab(Clone)/tabs1"));

            // a wooden coaster built in the park through the coaster editor, closed and tested (as WorldParkCoasterTests)
            ParkEntity coaster = null;
            ParkEntity.CreateParkEntity(CardDatabase.BYOCoasterDatabase.First(c => c.coasterType == Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Wooden), e => coaster = e);
            // Five frames let the creation callback assign the coaster before it is used.
            Engine.Frames(5);
            ParkManager.currentPark.AddEntity(coaster);
            CoasterEditor editor = new CoasterEditor();
            Assert.True(editor.EnterCoasterBuilderMode(true, coaster, new UnityEngine.GameObject("ParkEntities"), ParkManager.currentParkManager.GetWorld()));
            UnityEngine.Vector3 start = editor.Computer.GetPoint(0).position, end = editor.Computer.GetPoint(editor.Computer.pointCount - 1).position;
            // Side is horizontal and square to the line from start to end.
            UnityEngine.Vector3 forward = (end - start).normalized, side = UnityEngine.Vector3.Cross(UnityEngine.Vector3.up, forward);
            // Out 40 ahead and 20 up, 40 sideways, back 20 behind the start on that side, then the
            // start again: the track closes into a loop.
            Assert.True(editor.AddNode(end + forward * 40f + UnityEngine.Vector3.up * 20f));
            Assert.True(editor.AddNode(end + forward * 40f + side * 40f));
            Assert.True(editor.AddNode(start - forward * 20f + side * 40f));
            Assert.True(editor.AddNode(start));
            // Testing the closed wooden coaster is what resolves the challenge.
            editor.RunTest();
            Assert.Equal(ChallengeManager.ChallengeState.Resolved, ChallengeManager.Instance.CurrentChallengeState);
            editor.ExitRunTestModeToMainHUD();
            Engine.Seconds(1);

            int tickets = Wallet.Instance.HardCurrency;
            if (Engine.Find("challengeTabButton") == null) Engine.Send("missionGroup", "OpenCloseBubble", null);
            Engine.Send("challengeTabButton", "SelectCategoryUI", null);
            Assert.True(Engine.Send("challengeWidget", "UI_ClaimRewards", null));
            Engine.Seconds(2);
            // The challenge gives 10 tickets.
            Assert.Equal(tickets + 10, Wallet.Instance.HardCurrency);
            Assert.Equal(ChallengeManager.ChallengeState.Claimed, ChallengeManager.Instance.CurrentChallengeState);
            Assert.Empty(Engine.Exceptions);

            NewProcess(); // the claimed challenge was saved (Challenge.gd)
            StartToPark();
            Assert.Contains("Challenge_Week1", ChallengeManager.Instance.FinishedChallenge);
        }

        [Fact]
        public void MissionRewardsLevelThePlayerUpThroughTheCeremonyAndLevelFiveStartsTheCoasterTutorial()
        {
            StartToParkPastTheTutorial();
            VisitTheShop();
            if (Engine.Find("missionButtons1") == null) Engine.Send("missionGroup", "OpenCloseBubble", null);
            Assert.True(Engine.Click("missionButtons1")); // the opening mission's 5 XP
            Engine.Seconds(2);
            // Marketing stays locked until level 3.
            Assert.False(Shown("marketingButton"));
            Assert.True(Engine.Click("skipButtons0")); // the placing mission's 5 XP: level 2
            Engine.Frames(2);
            Assert.True(Engine.Send("GameDialogView", "AcceptDialog", null));
            Engine.Seconds(3);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.LevelUpView));
            Assert.Equal("2", Engine.Find("LevelUpView/levelText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(Engine.Send("LevelUpView", "CloseButtonUi", null));
            Engine.Seconds(2);
            Assert.False(CelebrationManager.levelUpCeremonyOngoing);

            // XP up to level 5: a ceremony for each level, then the coaster tutorial of level 5; marketing unlocked at 3
            Account.Instance.AddXP(90); // at once, as a reward gives it
            // The 90 XP must bring one ceremony per level, 3, 4 and 5 in order, each closed before
            // the next shows.
            for (int level = 3; level <= 5; level++)
            {
                Engine.Seconds(2);
                Assert.Equal(level.ToString(), Engine.Find("LevelUpView/levelText").GetComponent<UnityEngine.UI.Text>().text);
                Assert.True(Engine.Send("LevelUpView", "CloseButtonUi", null));
            }
            Engine.Seconds(3);
            Assert.Equal(5, TutorialManager.Instance.currentTuto.sequence);
            Assert.True(Shown("marketingButton"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
