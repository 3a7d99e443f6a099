using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GeneratedEnums;

[System.Serializable]
public class WeightBoost
{
    static readonly string LEVEL_CARD_PACK = "Pack_Shop_Levelup";

    public int levelDifference;
    public float weightBonus;

    /// <summary>
    /// Static caches are shared by all cards and recomputed only when the player level changes.
    /// </summary>
    [System.NonSerialized]
    public static int precomputedMaxLevelUnlock = 1;

    [System.NonSerialized]
    public static Dictionary<int, WeightBoost> weightBoost;

    [System.NonSerialized]
    public static int precomputedLevel;

    [System.NonSerialized]
    public static float precomputedFactor;

    /// <summary>
    /// Returns 0 unless the pack has recentUnlockBoost. A null list from the database leaves the
    /// table unbuilt, so loading is retried on the next call.
    /// </summary>
    public static int GetWeightBoost(BaseCardData card, CardPack pack = null)
    {
        if (pack != null && pack.recentUnlockBoost)
        {
            if (weightBoost == null)
            {
                List<WeightBoost> weightBoostList = GameDataManager.GetListFromDatabase<WeightBoost>("WeightBoost");
                if (weightBoostList != null)
                {
                    weightBoost = new Dictionary<int, WeightBoost>();
                    for (int i = 0, len = weightBoostList.Count; i < len; i++)
                    {
                        WeightBoost boost = weightBoostList[i];
                        // Dictionary.Add throws on duplicate levelDifference rows.
                        weightBoost.Add(boost.levelDifference, boost);
                    }
                }
            }
            if (weightBoost != null)
            {
                int playerLevel = Account.Instance.PlayerLevel;
                // precomputedLevel starts at 0, so any nonzero player level triggers the first
                // computation.
                if (playerLevel != precomputedLevel)
                {
                    precomputedLevel = playerLevel;
                    precomputedMaxLevelUnlock = 1;
                    // Scans in database order. The first card whose unlock level exceeds the
                    // current maximum and is not below the player level caps the result at
                    // playerLevel and ends the scan.
                    for (int i = 0, len = Evrivik.RCTM.Database.CardDatabase.AllCardDatabase.Count; i < len; i++)
                    {
                        int levelUnlock = Evrivik.RCTM.Database.CardDatabase.AllCardDatabase[i].levelUnlock;
                        if (levelUnlock > precomputedMaxLevelUnlock)
                        {
                            if (levelUnlock < playerLevel)
                            {
                                precomputedMaxLevelUnlock = levelUnlock;
                            }
                            else
                            {
                                precomputedMaxLevelUnlock = playerLevel; break;
                            }
                        }
                    }
                    int weightSum = 0;
                    // Starting at 1 keeps the divisor above zero. It counts the cards unlocked
                    // within 3 levels of the newest unlock, plus one.
                    int cardAmount = 1;
                    for (int i = 0, len = Evrivik.RCTM.Database.CardDatabase.AllCardDatabase.Count; i < len; i++)
                    {
                        BaseCardData databaseCard = Evrivik.RCTM.Database.CardDatabase.AllCardDatabase[i];
                        if (databaseCard.levelUnlock <= playerLevel)
                        {
                            weightSum += databaseCard.weight;
                            if (databaseCard.levelUnlock >= (precomputedMaxLevelUnlock - 3))
                            {
                                cardAmount++;
                            }
                        }
                    }
                    // Integer division happens before the float is stored: a sum of 1000 over 3
                    // gives 333, not 333.33.
                    precomputedFactor = weightSum / cardAmount;
                }
                // Number of levels the card lags behind the newest unlock, floored at 0. Example:
                // newest unlock 10 and card unlock 7 give 3. Only differences listed in the table
                // earn a boost.
                int diff = Mathf.Max(0, precomputedMaxLevelUnlock - card.levelUnlock);
                if (weightBoost.ContainsKey(diff))
                {
                    float packModifier = 1.0f;
                    if (pack.identificationName == LEVEL_CARD_PACK)
                    {
                        packModifier = LevelUpPack.GetMultiplierBonus();
                    }
                    // The cast truncates: a bonus of 0.5 times a factor of 333 gives 166.
                    return (int)(weightBoost[diff].weightBonus * packModifier * precomputedFactor);
                }
            }
        }
        return 0;
    }
}

[System.Serializable]
public class LevelUpPack
{
    public float multiplierBonus;

    [System.NonSerialized]
    public static LevelUpPack levelUpPack;

    public static LevelUpPack GetLevelUpPack()
    {
        if (levelUpPack == null)
        {
            levelUpPack = GameDataManager.GetInstanceFromDatabase<LevelUpPack>("LevelUpPack");
        }
        return levelUpPack;
    }

    /// <summary>
    /// Falls back to 1 when no data exists or the multiplier is not positive, so this value can
    /// never zero out or flip the boost.
    /// </summary>
    public static float GetMultiplierBonus()
    {
        LevelUpPack pack = GetLevelUpPack();
        if (pack != null && pack.multiplierBonus > 0)
        {
            return pack.multiplierBonus;
        }
        return 1;
    }
}
