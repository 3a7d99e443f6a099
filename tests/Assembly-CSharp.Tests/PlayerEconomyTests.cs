using System.Linq;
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
    /// <summary>Issue 5: the player's wallet, account, cards and shop, and their saves (Wallet.gd, Account.gd, CardInventory.gd).</summary>
    public class PlayerEconomyTests : GameTest
    {
        /// <summary>What the game's start and ParkManager.LoadSystemsAndWorld do before the park: settings, save folders, the
        /// social layer, the databases, the player read from the saves, then saving allowed.</summary>
        private void StartGame()
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataFolder, "PlayFabTitleData.json"),
                "{\"androidMinVersion\": \"1.0.0\", \"iosMinVersion\": \"1.0.0\", \"VersionInfo\": {\"fileNames\": [], \"versions\": [], \"packets\": []}}");
            Settings.Instance.LoadSettings();
            GameDataManager.StartGameDataManager();
            SaveManager.StartSaveManager();
            Evrivik.RCTM.Sound.SoundManager.Instance.Initialize();
            SocialPlatformsManager.Instance.Initialize();
            Engine.Frames(30);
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
            CardInventory.Instance.Dispose();
            Wallet.Instance.Dispose();
            Account.Instance.Dispose();
            Shop.Instance.Dispose();
            CardInventory.Instance.Load();
            Wallet.Instance.Load();
            Account.Instance.LoadAccount(CardInventory.Instance);
            AchievementManager.Instance.Load();
            Shop.Instance.Initialize();
        }

        private static int CardsOwned() => CardInventory.Instance.Cards.Sum(c => c.amount);

        [Fact]
        public void WalletSpendsOnlyWhatItHoldsAndSurvivesAReload()
        {
            StartGame();
            Assert.Equal(ParkDatabase.startingSoftCurrency, Wallet.Instance.SoftCurrency);
            Assert.True(Wallet.Instance.ConsumeSoftCurrency(500));
            Assert.False(Wallet.Instance.ConsumeHardCurrency(Wallet.Instance.HardCurrency + 1));
            Wallet.Instance.AddHardCurrency(5);
            Wallet.Instance.AddHeartCurrency(2);
            float coins = Wallet.Instance.SoftCurrency;
            int tickets = Wallet.Instance.HardCurrency;

            LoadPlayer();
            Assert.Equal(coins, Wallet.Instance.SoftCurrency);
            Assert.Equal(tickets, Wallet.Instance.HardCurrency);
            Assert.Equal(2, Wallet.Instance.HeartCurrency);
        }

        [Fact]
        public void XpLevelsThePlayerUpAndTheAccountSurvivesAReload()
        {
            StartGame();
            Assert.Equal(1, Account.Instance.PlayerLevel);
            Account.Instance.AddXP(PlayerLevel.GetXpNeeded(1) + 3);
            Assert.Equal(2, Account.Instance.PlayerLevel);
            Assert.Equal(3, Account.Instance.PlayerXP);
            Account.Instance.AddUnlockedFence("Fence_Wood");

            LoadPlayer();
            Assert.Equal(2, Account.Instance.PlayerLevel);
            Assert.Equal(3, Account.Instance.PlayerXP);
            Assert.True(Account.Instance.IsFenceUnlocked("Fence_Wood"));
        }

        [Fact]
        public void AnOpenedPackFillsTheInventoryWhichSurvivesAReload()
        {
            StartGame();
            CardPack pack = new CardPack();
            pack.Generate(CardPack.GetCardPackOfPackId("Pack_Daily"));
            Assert.True(pack.GetTotalCards() > 0);
            pack.OpenPack();
            Engine.Frames(10);
            Assert.Empty(Engine.Exceptions);
            Assert.Equal(pack.GetTotalCards(), CardsOwned());

            LoadPlayer();
            Assert.Equal(pack.GetTotalCards(), CardsOwned());
        }

        [Fact]
        public void UpgradingACardSpendsCoinsAndCardsAndGivesXp()
        {
            StartGame();
            BaseCardData data = CardDatabase.AllCardDatabase.First(c => c.HasLevel());
            CardPack pack = new CardPack();
            pack.AddCard(data, data.GetAmountToMerge());
            pack.OpenPack();
            Card card = CardInventory.Instance.GetOwnedCardById(data.identificationName);
            float coins = Wallet.Instance.SoftCurrency;
            int cost = data.GetCostToMerge();
            int xp = data.GetXpGiven();

            Assert.True(card.UpgradeCard());
            Assert.Equal(2, card.Level);
            Assert.Equal(0, card.amount);
            Assert.Equal(coins - cost, Wallet.Instance.SoftCurrency);
            Assert.Equal(xp, Account.Instance.PlayerXP);
            Assert.Equal(cost, CardInventory.Instance.UpgradedCardsTotalValue);
        }

        [Fact]
        public void BuyingAPackInTheShopWithCoinsSpendsThemAndOpensThePack()
        {
            StartGame();
            Shop.Instance.OpenShopUi();
            Engine.Frames(2);
            float coins = Wallet.Instance.SoftCurrency;

            Assert.True(Engine.Click("shopButtonPrefab_Pack_Shop_Coins"));
            Engine.Frames(2);
            Assert.True(Engine.Send("ShopDialogView", "AcceptDialog", null));
            Engine.Seconds(2);

            Assert.Empty(Engine.Exceptions);
            Assert.Equal(coins - Shop.GetShopPackOfId("Pack_Shop_Coins").price, Wallet.Instance.SoftCurrency);
            Assert.Contains("Pack_Shop_Coins", Shop.Instance.PurchasedPack);
            Assert.True(CardsOwned() > 0);
        }

        [Fact]
        public void ClaimingTheDailyPackOpensItAndStartsTheWait()
        {
            StartGame();
            var now = System.DateTime.UtcNow;
            var dailyReward = new UnityEngine.GameObject("DailyReward").AddComponent<DailyReward>();

            dailyReward.GiveReward(now);
            Engine.Frames(2);

            Assert.Empty(Engine.Exceptions);
            Assert.Equal(now, Account.Instance.LastDailyRewardDateTime);
            Assert.True(CardsOwned() > 0);
        }
    }
}
