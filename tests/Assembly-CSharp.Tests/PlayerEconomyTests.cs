using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Social;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>The player's wallet, account, cards and shop, and their saves (Wallet.gd, Account.gd, CardInventory.gd).</summary>
    public class PlayerEconomyTests : GameTest
    {
        /// <summary>What the game's start and ParkManager.LoadSystemsAndWorld do before the park: settings, save folders, the
        /// social layer, the databases, the player read from the saves, then saving allowed.</summary>
        private void StartGame()
        {
            // The title data is written before the save manager and the social layer start, so it
            // is in place when they look for it. Both minimum versions are the lowest possible,
            // and the version lists are empty.
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataFolder, "PlayFabTitleData.json"),
                "{\"androidMinVersion\": \"1.0.0\", \"iosMinVersion\": \"1.0.0\", \"VersionInfo\": {\"fileNames\": [], \"versions\": [], \"packets\": []}}");
            // Settings and the save folders come up before anything reads from them.
            Settings.Instance.LoadSettings();
            GameDataManager.StartGameDataManager();
            SaveManager.StartSaveManager();
            Evrivik.RCTM.Sound.SoundManager.Instance.Initialize();
            SocialPlatformsManager.Instance.Initialize();
            // Thirty frames let the social layer's initialization run across frames before the
            // databases are read.
            Engine.Frames(30);
            // The databases are loaded before LoadPlayer, as the game loads them before the
            // player's saves.
            CardDatabase.InitializeDatabase();
            ParkDatabase.InitParkDatabase();
            CardPack.LoadCardPackDatabase();
            PlayerLevel.LoadPlayerLevelDatabase();
            PlayerLevel.LoadPlayerLevelRelatedDatabases();
            LoadPlayer();
            SaveManager.isAllowedToSave = true; // what entering the park (GameStateEvent.ParkBeingEntered) allows
        }

        /// <summary>As the game leaves the park (ParkManager.CleanAndGoToScene) and opens it again.</summary>
        private static void LoadPlayer()
        {
            // Every singleton is disposed before any is loaded, so the loads below start from the
            // saves alone and not from state left in memory. A reload therefore proves what was
            // written.
            CardInventory.Instance.Dispose();
            Wallet.Instance.Dispose();
            Account.Instance.Dispose();
            Shop.Instance.Dispose();
            CardInventory.Instance.Load();
            Wallet.Instance.Load();
            // The account is loaded with the card inventory, so the inventory must be loaded
            // first.
            Account.Instance.LoadAccount(CardInventory.Instance);
            AchievementManager.Instance.Load();
            Shop.Instance.Initialize();
        }

        /// <summary>
        /// Counts copies, not distinct cards: amounts 1 and 3 give 4, so a duplicate from a pack
        /// still raises the count.
        /// </summary>
        private static int CardsOwned() => CardInventory.Instance.Cards.Sum(c => c.amount);

        [Fact]
        public void WalletSpendsOnlyWhatItHoldsAndSurvivesAReload()
        {
            StartGame();
            // A fresh save starts with the park database's starting coins, and 500 of them must be
            // affordable.
            Assert.Equal(ParkDatabase.startingSoftCurrency, Wallet.Instance.SoftCurrency);
            Assert.True(Wallet.Instance.ConsumeSoftCurrency(500));
            // Asking for one ticket more than is held must be refused.
            Assert.False(Wallet.Instance.ConsumeHardCurrency(Wallet.Instance.HardCurrency + 1));
            Wallet.Instance.AddHardCurrency(5);
            Wallet.Instance.AddHeartCurrency(2);
            // The balances are taken after every change, so the reload must bring back exactly
            // these.
            float coins = Wallet.Instance.SoftCurrency;
            int tickets = Wallet.Instance.HardCurrency;

            LoadPlayer();
            Assert.Equal(coins, Wallet.Instance.SoftCurrency);
            Assert.Equal(tickets, Wallet.Instance.HardCurrency);
            // Two hearts added and two read back means a fresh save starts with none.
            Assert.Equal(2, Wallet.Instance.HeartCurrency);
        }

        [Fact]
        public void XpLevelsThePlayerUpAndTheAccountSurvivesAReload()
        {
            StartGame();
            Assert.Equal(1, Account.Instance.PlayerLevel);
            // One level's XP plus 3 gives exactly one level up with 3 carried over. If level 1
            // needed 20, then 23 XP leaves level 2 with 3.
            Account.Instance.AddXP(PlayerLevel.GetXpNeeded(1) + 3);
            Assert.Equal(2, Account.Instance.PlayerLevel);
            Assert.Equal(3, Account.Instance.PlayerXP);
            Account.Instance.AddUnlockedFence("Fence_Wood");

            LoadPlayer();
            Assert.Equal(2, Account.Instance.PlayerLevel);
            Assert.Equal(3, Account.Instance.PlayerXP);
            Assert.True(Account.Instance.IsFenceUnlocked("Fence_Wood"));
        }

        /// <summary>
        /// A null from Engine.Find counts as hidden, so the hidden-button checks rely on it.
        /// </summary>
        private static bool Shown(string name) => Engine.Find(name) != null;

        [Fact]
        public void TheHUDOpensTheShopOnTheCategoryAskedAndATabSwitchesIt()
        {
            StartToParkPastTheTutorial();

            Assert.True(Engine.Send("MainHUDView", "UI_OpenShopTicket", null));
            Engine.Seconds(1f);
            // The ticket message opens the shop on tickets only: neither coin nor pack buttons are
            // present.
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.ShopView));
            Assert.True(Shown("shopButtonPrefab_Tickets_Small"));
            Assert.False(Shown("shopButtonPrefab_Coins_Small"));
            Assert.False(Shown("shopButtonPrefab_Pack_Shop_Coins"));

            // The first category tab (card packs), tapped.
            Assert.True(Engine.Send("categoryButtonPrefab(Clone)", "SelectCategoryUI", null));
            Engine.Seconds(1f);
            Assert.True(Shown("shopButtonPrefab_Pack_Shop_Coins"));
            Assert.False(Shown("shopButtonPrefab_Tickets_Small"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheOfferWallButtonOfTheShopsBundlesTabShowsTapjoysOfferWall()
        {
            StartToParkPastTheTutorial();
            string shown = null;
            // The placement's name is caught through the static content-show event.
            System.Action<TapjoyUnity.TJPlacement> show = placement => shown = placement.GetName();
            TapjoyUnity.TJPlacement.OnContentShow += show;
            Assert.True(Engine.Click("shopButton"));
            Engine.Seconds(1f);
            Assert.True(Engine.Click("categoryButtonPrefab(Clone)#4")); // the fourth tab, the bundles
            Assert.True(Engine.Click("shopButtonPrefab_Offer_Wall"));
            Engine.Seconds(1f);
            // The handler is removed before asserting, so a failure cannot leave it attached for
            // later tests.
            TapjoyUnity.TJPlacement.OnContentShow -= show;
            Assert.Equal("OfferWall", shown);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>From the start, past the tutorial, at level 2: the shop opened on its card packs.</summary>
        private static void OpenTheShopAtLevelTwo()
        {
            StartToParkPastTheTutorial();
            // Exactly level 1's XP brings the player to level 2, where the promotions appear.
            Account.Instance.AddXP(PlayerLevel.GetXpNeeded(1));
            Engine.Send("MainHUDView", "UI_OpenShopCardsPack", null);
            Engine.Seconds(1f);
        }

        /// <summary>At level 2 the shop promotes the level pack and the colour pack: their banners lie under the promotions'
        /// content, and the next and previous buttons page from one to the other.</summary>
        [Fact]
        public void TheShopsPromotionsArePagedWithTheNextAndPreviousButtons()
        {
            OpenTheShopAtLevelTwo();
            Assert.True(Shown("ShopView/shopPromo/promotionContent/CardPack_Levelup"));
            Assert.True(Shown("ShopView/shopPromo/promotionContent/Pack_Colors"));
            UnityEngine.UI.Scrollbar scrollbar = Engine.Find("ShopView/shopPromo/promotionScrollRect").GetComponent<UnityEngine.UI.ScrollRect>().horizontalScrollbar;
            // The scrollbar reads 0 on the first promotion and 1 on the last, so with two
            // promotions one step spans the whole range.
            Assert.Equal(0f, scrollbar.value);

            Assert.True(Engine.Send("ShopView/shopPromo", "UI_NextPromotion", null));
            Engine.Seconds(1f);
            Assert.Equal(1f, scrollbar.value);
            // On the last promotion the next button is hidden; it comes back once the player pages
            // back.
            Assert.False(Shown("ShopView/shopPromo/nextPromotion"));
            Assert.True(Engine.Send("ShopView/shopPromo", "UI_PreviousPromotion", null));
            Engine.Seconds(1f);
            Assert.Equal(0f, scrollbar.value);
            Assert.True(Shown("ShopView/shopPromo/nextPromotion"));
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>A promotion tapped inside the shop asks to buy its pack, as the shop's own button for that pack does.</summary>
        [Fact]
        public void AShopPromotionTappedInTheShopOpensItsPacksPurchaseDialog()
        {
            OpenTheShopAtLevelTwo();
            Assert.True(Engine.Click("ShopView/shopPromo/promotionButton")); // the first banner: the colour pack
            Engine.Seconds(1f);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.ShopDialogView));
            Assert.Equal("Unlocks every color variation.", Engine.Find("ShopDialogView/Message").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PacksBoughtWithCoinsAndTicketsOpenAndTooFewCoinsAreRefused()
        {
            StartToParkPastTheTutorial();
            Engine.Send("MainHUDView", "UI_OpenShopCardsPack", null);
            Engine.Seconds(1f);
            float coins = Wallet.Instance.SoftCurrency;
            int tickets = Wallet.Instance.HardCurrency;
            int cards = CardsOwned();

            Assert.True(Engine.Click("shopButtonPrefab_Pack_Shop_Coins"));
            // Two frames let the purchase dialog open before it is accepted.
            Engine.Frames(2);
            Assert.True(Engine.Send("ShopDialogView", "AcceptDialog", null));
            SkipAndCloseTheCardOpening();
            // The coin pack costs exactly its shop price, and opening it adds cards.
            Assert.Equal(coins - Shop.GetShopPackOfId("Pack_Shop_Coins").price, Wallet.Instance.SoftCurrency);
            Assert.True(CardsOwned() > cards);
            cards = CardsOwned();

            Assert.True(Engine.Click("shopButtonPrefab_Pack_Shop_Tickets"));
            Engine.Frames(2);
            Assert.True(Engine.Send("ShopDialogView", "AcceptDialog", null));
            SkipAndCloseTheCardOpening();
            // Pack prices are floats and tickets are ints, hence the cast.
            Assert.Equal(tickets - (int)Shop.GetShopPackOfId("Pack_Shop_Tickets").price, Wallet.Instance.HardCurrency);
            Assert.True(CardsOwned() > cards);
            cards = CardsOwned();

            // 500 coins left, the pack costs 1000: the purchase is refused.
            coins = Wallet.Instance.SoftCurrency;
            Assert.True(Engine.Click("shopButtonPrefab_Pack_Shop_Coins"));
            Engine.Frames(2);
            Assert.True(Engine.Send("ShopDialogView", "AcceptDialog", null));
            // Two seconds are longer than a pack takes to open, so a wrongly granted opening would
            // be on screen.
            Engine.Seconds(2f);
            Assert.Equal(coins, Wallet.Instance.SoftCurrency);
            Assert.Equal(cards, CardsOwned());
            Assert.False(Shown("CardOpening(Clone)"));
            Assert.Empty(Engine.Exceptions);

            // After a fresh start from the saves, the refused purchase has still taken no coins
            // and given no cards.
            NewProcess();
            StartToPark();
            Assert.Equal(coins, Wallet.Instance.SoftCurrency);
            Assert.Equal(cards, CardsOwned());
        }

        [Fact]
        public void ARealMoneyPurchaseTheBillingLeavesUnpaidGrantsNothing()
        {
            StartToParkPastTheTutorial();
            Engine.Send("MainHUDView", "UI_OpenShopTicket", null);
            Engine.Seconds(1f);
            int tickets = Wallet.Instance.HardCurrency;

            Assert.True(Engine.Click("shopButtonPrefab_Tickets_Small"));
            Engine.Frames(2);
            Assert.True(Engine.Send("ShopDialogView", "AcceptDialog", null));
            // Two seconds give any completion from the billing time to arrive. None must: no
            // tickets, no pack recorded as purchased, and the purchase view gone.
            Engine.Seconds(2f);

            Assert.Equal(tickets, Wallet.Instance.HardCurrency);
            Assert.DoesNotContain("Tickets_Small", Shop.Instance.PurchasedPack);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.PurchaseView));
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.ShopView));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheHUDsDailyPackOpensWhenDueAndItsVideoBonusAfterTheAd()
        {
            StartToParkPastTheTutorial(); // the skipped tutorial's pack counts as the day's
            int cards = CardsOwned();
            // The next daily pack is due a full interval after now. With a 24-hour interval, due
            // is the same time tomorrow.
            System.DateTime due = TimeManager.Instance.GetDateTime().Value.AddHours(SimulationParameters.GetDailyRewardTimeIntervalInHours());

            TimeManager.Instance.ForceDateTime(due);
            // The forced clock is read by the HUD over the next frames, before its button can be
            // tapped.
            Engine.Seconds(2f);
            Assert.True(Engine.Click("dailyRewardButton/button"));
            SkipAndCloseTheCardOpening();
            Assert.True(CardsOwned() > cards);
            // The claim is stamped no earlier than the forced time and no later than now.
            Assert.InRange(Account.Instance.LastDailyRewardDateTime.Value, due, TimeManager.Instance.GetDateTime().Value);
            Assert.False(Engine.Click("dailyRewardButton/button")); // counting down to the video bonus: no tap
            cards = CardsOwned();

            // The video bonus is offered once its wait is over: asked, watched through the ads, then a pack.
            TimeManager.Instance.ForceDateTime(due.AddMinutes(1));
            Engine.Seconds(2f);
            Assert.True(Engine.Click("dailyRewardButton/button"));
            Engine.Frames(2);
            // Accepting the dialog plays the ad video, and the bonus pack follows it.
            Assert.True(Engine.Click("GameDialogView/AcceptButton"));
            Engine.Seconds(2f);
            SkipAndCloseTheCardOpening();
            Assert.True(CardsOwned() > cards);
            Assert.True(Account.Instance.DailyRewardVideoShown);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
