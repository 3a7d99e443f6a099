/*
 * Holds coins as a float and tickets and hearts as ints in a singleton created on first access,
 * loads them in Load, and writes them through SaveWallet after each change. Add methods ignore
 * amounts of zero or less. Consume methods check the balance first and return whether anything was
 * spent. Coin changes also dispatch achievement goals, adding hearts dispatches a wallet event,
 * and adding tickets can start a server save. Saving before Load closes the game.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Player
{
    /// <summary>
    /// The player's money: coins (soft currency), tickets (hard currency) and hearts.
    /// Kept in Wallet.gd through WalletSaveData.
    /// </summary>
    public class Wallet
    {
        #region Class variable
        /// <summary>
        /// A float, so fractional coins are kept; the achievement events get the amount truncated
        /// to an int.
        /// </summary>
        private float softCurrency;
        private int hardCurrency;
        private int heartCurrency;

        public bool isLoaded = false;
        #endregion

        #region Properties
        public float SoftCurrency { get { return softCurrency; } }
        public int HardCurrency { get { return hardCurrency; } }
        public int HeartCurrency { get { return heartCurrency; } }
        #endregion

        #region Singleton and constructor
        static Wallet instance = null;

        public static Wallet Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Wallet();
                }
                return instance;
            }
        }

        Wallet()
        {
        }

        /// <summary>
        /// Drops the singleton; the next Instance access builds a wallet that is not loaded.
        /// </summary>
        public void Dispose()
        {
            instance = null;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Reads Wallet.gd; a player without a wallet yet starts with the game's starting resources.
        /// </summary>
        public void Load()
        {
            // Set first so that the SaveWallet call in the no-data branch passes its loaded check.
            isLoaded = true;
            WalletSaveData data = SaveData<Wallet, WalletSaveData>.LoadSaveData();
            if (data == null)
            {
                // On a first run the starting amounts from ParkDatabase are written at once.
                softCurrency = ParkDatabase.startingSoftCurrency;
                hardCurrency = ParkDatabase.startingHardCurrency;
                heartCurrency = 0;
                SaveWallet();
                return;
            }

            softCurrency = data.softCurrency;
            hardCurrency = data.hardCurrency;
            heartCurrency = data.heartCurrency;
        }

        public void SaveWallet()
        {
            // A save before Load ends the game with a localized error, and nothing is written.
            if (!isLoaded)
            {
                string error = Localization.Instance.GetLocalizedString("error_save_before_load");
                ParkManager.currentParkManager.CloseGame(error, "Wallet:SaveWallet");
                return;
            }
            SaveData<Wallet, WalletSaveData>.CreateSaveDataObject(this).Save();
        }

        public void AddSoftCurrency(float amount)
        {
            if (amount <= 0)
            {
                return;
            }
            softCurrency += amount;
            // The cast truncates, so adding 2.7 coins counts as 2 for the goal.
            EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.GatherCoins, (int)amount);
            SaveWallet();
        }

        /// <summary>
        /// Adds tickets; when they were bought or earned from outside the park, the server copy is saved at once.
        /// </summary>
        public void AddHardCurrency(int amount, bool shouldServerSave = false)
        {
            if (amount <= 0)
            {
                return;
            }
            hardCurrency += amount;
            SaveWallet();
            if (shouldServerSave)
            {
                // The server save runs after the local save.
                SocialPlatformsManager.Instance.DoServerSave();
            }
        }

        public void AddHeartCurrency(int amount)
        {
            if (amount <= 0)
            {
                return;
            }
            heartCurrency += amount;
            SaveWallet();
            EventSystem.Dispatch(WalletEvents.HardCurrencyChanged);
        }

        /// <summary>
        /// Has the player the coins? When not and askForMore is set, the shop opens on the coins.
        /// </summary>
        public bool HasEnoughSoftCurrency(float amount, bool askForMore = false)
        {
            // An equal balance is enough, so 100 coins pay a cost of 100.
            if (softCurrency >= amount)
            {
                return true;
            }
            if (askForMore)
            {
                OpenShopOn(ShopCategoryEnum.Coins);
            }
            return false;
        }

        /// <summary>
        /// Has the player the tickets? When not and askForMore is set, the shop opens on the tickets.
        /// </summary>
        public bool HasEnoughHardCurrency(int amount, bool askForMore = false)
        {
            if (hardCurrency >= amount)
            {
                return true;
            }
            if (askForMore)
            {
                OpenShopOn(ShopCategoryEnum.Tickets);
            }
            return false;
        }

        public bool ConsumeSoftCurrency(float amount)
        {
            // A negative amount is refused. The check runs without askForMore, so a failed spend
            // never opens the shop. An amount of zero passes.
            if (amount < 0 || !HasEnoughSoftCurrency(amount))
            {
                return false;
            }
            softCurrency -= amount;
            // The goal is dispatched before the save.
            EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.SpendCoins, (int)amount);
            SaveWallet();
            return true;
        }

        public bool ConsumeHardCurrency(int amount)
        {
            if (amount < 0 || !HasEnoughHardCurrency(amount))
            {
                return false;
            }
            hardCurrency -= amount;
            SaveWallet();
            return true;
        }
        #endregion

        #region Private methods
        private void OpenShopOn(ShopCategoryEnum category)
        {
            // The shop is not opened again while its view is already active.
            if (!ViewManager.Instance.IsActiveView((int)ViewID.ShopView))
            {
                Shop.Instance.OpenShopUi(category);
            }
        }
        #endregion
    }
}
