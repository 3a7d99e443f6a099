/*
 * Loads achievement rows from the game database and indexes them by asset name and by goal. The
 * tier helpers find sibling tiers by swapping the last character of an asset name for 1, 2 or 3.
 * They map those tiers to their unlock cards and work out which tier the player owns highest.
 * InitializeAchievementDatabase must run first, because the static collections stay null until
 * then.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Social;
using Copper.Utils;

namespace Evrivik.RCTM.Achievements
{
    [System.Serializable]
    public class AchievementData
    {
        public string assetName;
        public string filter;

        public string titleLoc;

        public bool isTier;
        public int tierNumber;
        public string objectiveLoc;
        public int amount;
        public int value;

        public GeneratedEnums.AchievementGoalEnum achievementGoal;

        public int ticketReward;
        public int googlePlayReward;
        public int gameCenterReward;

        public bool visible;
        public bool repeatable;
    }

    public class AchievementDatabase
    {
        public static Dictionary<GeneratedEnums.AchievementGoalEnum, List<AchievementData>> AchievementsDataByGoal;
        public static Dictionary<string, AchievementData> Achievements;
        public static List<AchievementData> AchievementsDatabase;

        public static void InitializeAchievementDatabase()
        {
            AchievementsDatabase = GameDataManager.GetListFromDatabase<AchievementData>("Achievement");

            Achievements = new Dictionary<string, AchievementData>();
            AchievementsDataByGoal = new Dictionary<GeneratedEnums.AchievementGoalEnum, List<AchievementData>>();

            for (int i = 0, count = AchievementsDatabase.Count; i < count; ++i)
            {
                var achievement = AchievementsDatabase[i];
                // If two rows share an asset name, the later one replaces the earlier in this
                // dictionary, while the per-goal list keeps both.
                Achievements[achievement.assetName] = achievement;
                // Each goal's list keeps rows in database order.
                if (!AchievementsDataByGoal.ContainsKey(achievement.achievementGoal))
                    AchievementsDataByGoal.Add(achievement.achievementGoal,
                        new List<AchievementData> {achievement});
                else AchievementsDataByGoal[achievement.achievementGoal].Add(achievement);
            }
        }

        /// <summary>
        /// Returns null for an unknown name. Before initialization, Achievements is null and the
        /// lookup throws.
        /// </summary>
        public static AchievementData GetAchievementData(string assetName)
        {
            AchievementData output;
            if (Achievements.TryGetValue(assetName, out output))
                return output;
            return null;
        }

        public static List<AchievementData> GetAchievementTierData(string assetName)
        {
            var output = new List<AchievementData>();
            if (assetName != null && assetName != "")
            {
                var initial = GetAchievementData(assetName);
                // The length check leaves at least one character of prefix once the tier digit is
                // removed.
                if (initial != null && initial.isTier && assetName.Length > 1)
                {
                    // For example, "ride2" gives "ride", and then "ride1", "ride2" and "ride3" are
                    // looked up. Missing tiers are skipped, and only a single trailing digit is
                    // replaced.
                    var shared = assetName.Substring(0, assetName.Length - 1);

                    for (var i = 0; i < 3; ++i)
                    {
                        var tierNb = i + 1;

                        var current = GetAchievementData(shared + tierNb);
                        if (current != null) output.Add(current);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Keeps tier order and skips any tier that has no unlock card.
        /// </summary>
        public static List<BaseCardData> GetAchievementTierCard(string assetName)
        {
            var output = new List<BaseCardData>();

            var tierAchievements = GetAchievementTierData(assetName);
            for (var i = 0; i < tierAchievements.Count; ++i)
            {
                var tierAchievement = tierAchievements[i];

                var cardData = CardInventory.Instance.GetCardOfAchievementUnlock(tierAchievement.assetName);
                if (cardData != null) output.Add(cardData);
            }

            return output;
        }

        /// <summary>
        /// Because the cards come in tier order, the last owned one is the highest tier owned.
        /// Returns null when none are owned.
        /// </summary>
        public static BaseCardData GetLastOwnTier(string assetName)
        {
            BaseCardData lastTier = null;
            var cardTiers = GetAchievementTierCard(assetName);
            for (var i = 0; i < cardTiers.Count; ++i)
            {
                var cardTier = cardTiers[i];
                if (CardInventory.Instance.GetOwnedCardById(cardTier.identificationName) != null)
                    lastTier = cardTier;
            }

            return lastTier;
        }

        /// <summary>
        /// True when this name is the achievement of the highest owned tier card. When nothing is
        /// owned, it is true for unknown or non-tiered achievements and for tier 1.
        /// </summary>
        public static bool IsLastTier(string assetName)
        {
            var lastTier = GetLastOwnTier(assetName);
            if (lastTier != null) return (lastTier.achievementUnlock == assetName);
            
            var achievementData = GetAchievementData(assetName);
            return (achievementData == null || !achievementData.isTier || achievementData.tierNumber == 1);
        }
    }
}
