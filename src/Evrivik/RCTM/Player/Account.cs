/*
 * Holds the account state in a singleton created on first access, restores it from saved data in
 * LoadAccount, and writes all of it back through SaveAccount after each change made by a setter or
 * method. LoadAccount must run first, because SaveAccount closes the game while isLoaded is false.
 * AddXP turns experience into levels using the PlayerLevel tables, then sends analytics, starts
 * the shop's level pack and dispatches mission and UI events. Unlocked fences live in a list and
 * are saved as one string joined with ';'.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.UI;

namespace Evrivik.RCTM.Player
{
    /// <summary>
    /// The player's account: level and experience, reward times, the flags of the popups already asked,
    /// the last announcement seen, the unlocked fences and the leaderboard ranks.
    /// Kept in Account.gd through AccountSaveData.
    /// </summary>
    public class Account
    {
        /// <summary>
        /// Lowest level: a saved level below it is raised to it on load.
        /// </summary>
        private const int FIRST_PLAYER_LEVEL = 1;
        /// <summary>
        /// Joins the fence ids into the saved string and splits that string back into ids on load.
        /// </summary>
        private const char FENCE_ID_SEPARATOR = ';';

        #region Class variable
        private int playerLevel = FIRST_PLAYER_LEVEL;
        private int playerXP = 0;
        private DateTime? lastDailyRewardDateTime = null;
        private DateTime? lastVideoRewardDateTime = null;
        private bool dailyRewardVideoShown = false;
        private bool hasConnectedToFacebook = false;
        private bool hasConnectedToGamingNetwork = false;
        private bool hasAskedForPushNotifications = false;
        private bool hasDismissedNotifications = false;
        private bool hasRescheduledNotifPopup = false;
        private string lastAnnouncementTypeSeen = string.Empty;
        private int lastAnnouncementVersionSeen = 0;
        private List<string> unlockedFences = new List<string>();
        private int globalRank = int.MaxValue; // not ranked yet: any first rank is a move up
        /// <summary>
        /// int.MaxValue also stands for no local rank yet.
        /// </summary>
        private int localRank = int.MaxValue;

        /// <summary>
        /// Set by LoadAccount and checked by SaveAccount before anything is written.
        /// </summary>
        public bool isLoaded = false;
        #endregion

        #region Properties
        public int PlayerLevel { get { return playerLevel; } }

        /// <summary>Experience earned since the current level was reached.</summary>
        public int PlayerXP { get { return playerXP; } }

        /// <summary>
        /// Each setter saves the whole account at once, so calling one before LoadAccount closes
        /// the game.
        /// </summary>
        public DateTime? LastDailyRewardDateTime { get { return lastDailyRewardDateTime; } set { lastDailyRewardDateTime = value; SaveAccount(); } }
        public DateTime? LastVideoRewardDateTime { get { return lastVideoRewardDateTime; } set { lastVideoRewardDateTime = value; SaveAccount(); } }
        public bool DailyRewardVideoShown { get { return dailyRewardVideoShown; } set { dailyRewardVideoShown = value; SaveAccount(); } }
        public bool HasConnectedToFacebook { get { return hasConnectedToFacebook; } set { hasConnectedToFacebook = value; SaveAccount(); } }
        public bool HasConnectedToGamingNetwork { get { return hasConnectedToGamingNetwork; } set { hasConnectedToGamingNetwork = value; SaveAccount(); } }
        public bool HasAskedForPushNotifications { get { return hasAskedForPushNotifications; } set { hasAskedForPushNotifications = value; SaveAccount(); } }
        public bool HasDismissedNotifications { get { return hasDismissedNotifications; } set { hasDismissedNotifications = value; SaveAccount(); } }
        public bool HasRescheduledNotifPopup { get { return hasRescheduledNotifPopup; } set { hasRescheduledNotifPopup = value; SaveAccount(); } }

        /// <summary>The ids of the unlocked fences, as saved.</summary>
        public string UnlockedFences { get { return string.Join(FENCE_ID_SEPARATOR.ToString(), unlockedFences.ToArray()); } }

        public int GlobalRank { get { return globalRank; } }
        public int LocalRank { get { return localRank; } }
        #endregion

        #region Singleton and constructor
        static Account instance = null;

        public static Account Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Account();
                }
                return instance;
            }
        }

        Account()
        {
        }

        /// <summary>
        /// Drops the singleton; the next Instance access builds a fresh account that is not loaded.
        /// </summary>
        public void Dispose()
        {
            instance = null;
        }
        #endregion

        #region Save and load
        /// <summary>
        /// Reads Account.gd. The card inventory is loaded first: the level's tables read the cards owned.
        /// </summary>
        public void LoadAccount(CardInventory cardInventory)
        {
            if (!cardInventory.isLoaded)
            {
                cardInventory.Load();
            }

            // Set before reading, so a player with no save data keeps the defaults and can still
            // save them later.
            isLoaded = true;
            AccountSaveData data = SaveData<Account, AccountSaveData>.LoadSaveData();
            if (data != null)
            {
                // A saved level of 0 or below becomes 1.
                playerLevel = Math.Max(FIRST_PLAYER_LEVEL, data.playerLevel);
                playerXP = data.playerExperience;
                lastDailyRewardDateTime = JsonUtilityX.String2DateTime(data.lastDailyRewardDateTime);
                lastVideoRewardDateTime = JsonUtilityX.String2DateTime(data.lastVideoRewardDateTime);
                dailyRewardVideoShown = data.dailyRewardVideoShown;
                hasConnectedToFacebook = data.hasConnectedToFacebook;
                hasConnectedToGamingNetwork = data.hasConnectedToGamingNetwork;
                hasAskedForPushNotifications = data.hasAskedForPushNotifications;
                hasDismissedNotifications = data.hasDismissedNotifications;
                hasRescheduledNotifPopup = data.hasRescheduledNotifPopup;
                lastAnnouncementTypeSeen = data.lastAnnouncementTypeShown ?? string.Empty;
                lastAnnouncementVersionSeen = data.lastAnnouncementVersionShown;
                // Cleared first so a second load does not keep fences from the first; a null or
                // empty string leaves the list empty rather than holding one empty id.
                unlockedFences.Clear();
                if (!string.IsNullOrEmpty(data.allUnlockedFencesID))
                {
                    unlockedFences.AddRange(data.allUnlockedFencesID.Split(FENCE_ID_SEPARATOR));
                }
                globalRank = data.globalRank;
                localRank = data.localRank;
            }

            // What the level widgets show starts from the loaded account.
            Evrivik.RCTM.Player.PlayerLevel.lastPlayerLevel = playerLevel;
            Evrivik.RCTM.Player.PlayerLevel.lastPlayerXP = playerXP;
            // The widgets also get the experience needed for the loaded level.
            Evrivik.RCTM.Player.PlayerLevel.lastXpNeeded = Evrivik.RCTM.Player.PlayerLevel.GetXpNeeded(playerLevel);
        }

        public void SaveAccount()
        {
            // A save before LoadAccount ends the game with a localized error, and nothing is
            // written.
            if (!isLoaded)
            {
                string error = Localization.Instance.GetLocalizedString("error_save_before_load");
                ParkManager.currentParkManager.CloseGame(error, "Account:SaveAccount");
                return;
            }
            // CreateSaveDataObject builds the save data from this account, then Save writes it.
            SaveData<Account, AccountSaveData>.CreateSaveDataObject(this).Save();
        }
        #endregion

        #region Experience and level
        /// <summary>
        /// Adds experience; each time the experience needed for the level is reached, the player levels up.
        /// </summary>
        public void AddXP(int xp)
        {
            // Zero or negative experience is ignored and not saved.
            if (xp <= 0)
            {
                return;
            }

            playerXP += xp;

            int levelsGained = 0;
            int maxPlayerLevel = Evrivik.RCTM.Player.PlayerLevel.GetMaxPlayerLevel();
            // Spends the experience level by level, and leftover experience carries over. Example:
            // at level 3 with 40 XP, level 3 needing 30 and level 4 needing 50, the loop leaves
            // level 4 with 10 XP. At the maximum level the experience keeps adding up.
            while (playerLevel < maxPlayerLevel)
            {
                int xpNeeded = Evrivik.RCTM.Player.PlayerLevel.GetXpNeeded(playerLevel);
                // A needed value of 0 or below stops the loop; without this check it would level
                // up without spending any experience.
                if (xpNeeded <= 0 || playerXP < xpNeeded)
                {
                    break;
                }
                playerXP -= xpNeeded;
                playerLevel++;
                levelsGained++;
            }

            // Saved once, after all levels are applied and before the level-up events run.
            SaveAccount();

            if (levelsGained > 0)
            {
                // Runs once even when several levels are gained, and reports only the final level.
                OnLevelUp();
            }
        }

        private void OnLevelUp()
        {
            AnalyticsWrapper.SendEvent(AnalyticsConstants.PlayerLevelUpEventName, new Dictionary<string, object>
            {
                { "playerLevel", playerLevel }
            });

            // The level-up pack is offered for a while after each new level.
            Shop.Instance.StartLevelPack();

            // Missions receive a Reach goal on PlayerLevel that carries the new level.
            EventSystem.Dispatch(MissionEnum.Mission, new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.PlayerLevel, playerLevel));
            EventSystem.Dispatch(UIEvent.AddLevelEvent, playerLevel);
        }
        #endregion

        #region Announcements
        public string GetLastAnnouncementTypeSeen()
        {
            return lastAnnouncementTypeSeen;
        }

        public int GetLastAnnouncementVersionSeen()
        {
            return lastAnnouncementVersionSeen;
        }

        public void StoreLastSeenAnnouncement(Announcement announcement)
        {
            // A null announcement changes and saves nothing.
            if (announcement == null)
            {
                return;
            }
            lastAnnouncementTypeSeen = announcement.GetAnnouncementType();
            lastAnnouncementVersionSeen = announcement.GetAnnouncementVersionNumber();
            SaveAccount();
        }
        #endregion

        #region Fences
        public bool IsFenceUnlocked(string fenceId)
        {
            return unlockedFences.Contains(fenceId);
        }

        public void AddUnlockedFence(string fenceId)
        {
            // Empty and already listed ids are ignored without saving, so each id is listed once.
            if (string.IsNullOrEmpty(fenceId) || unlockedFences.Contains(fenceId))
            {
                return;
            }
            unlockedFences.Add(fenceId);
            SaveAccount();
        }
        #endregion

        #region Ranks
        public void SetNewRank(int newGlobalRank, int newLocalRank)
        {
            // Both ranks are stored as given, with no comparison to the previous values.
            globalRank = newGlobalRank;
            localRank = newLocalRank;
            SaveAccount();
        }
        #endregion
    }
}
