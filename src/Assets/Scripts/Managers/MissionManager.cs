/*
 * Defines the serializable mission records and the matching key used to compare mission criteria.
 * MissionTable holds the static definition of one mission. MissionItem holds one mission's
 * progress and finds its MissionTable by asset name through MissionManager, caching the result.
 * Either type can build a MissionActionGoal from the table's action and goal fields.
 * MissionActionGoal.CompareTo returns 0 when the argument satisfies the receiver's criteria. Any
 * receiver field left at None or empty acts as a wildcard.
 */
#region using
using System;
using System.Linq;
using Evrivik.RCTM;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Data;
using UnityEngine;
#endregion

#region types

/// <summary>
/// Static definition of one mission. Its string fields start as empty rather than null, so code
/// reading a freshly constructed table does not need null checks on them.
/// </summary>
[System.Serializable]
public class MissionTable {
    public string assetName;
    public MissionTypeEnum type;
    public DifficultyEnum difficulty;
    public int weight;
    public string finshedMission = string.Empty;
    public string ownCard = string.Empty;
    public string buildingPlaced = string.Empty;
    public int timer;
    public int pLevel;
    public int pLevelMax;
    public int parkValue;
    public bool beInClan;
    public MissionActionEnum missionAction;
    public MissionGoalEnum missionGoal;
    public CardTypeEnum missionGoalCardType;
    public CardRarityEnum missionGoalRarity;
    public FoodTypeEnum missionGoalFoodType;
    public UtilityTypeEnum missionGoalUtilityType;
    public CoasterTypeEnum missionGoalCoasterType;
    public string missionActionLocId = string.Empty;
    public string setSpecific = string.Empty;
    public string missionGoalFilter = string.Empty;
    public string missionGoalSeasonal = string.Empty;
    public int flatAmount;
    public int randomNotPlaced;
    public int randomPossesed;
    public float maxOwnedRation;
    public float currentRatio;
    public int currentFlat;
    public bool tickets;
    public bool coins;
    public int rewardFlatAmount;
    public int rewardPLeveScaled;
    public int rewardXp;
    public string cardPack = string.Empty;
    public bool isOneTime;
    public bool isSkipable;
    public int skipValue;
    public string nextMissionTrigger = string.Empty;

    /// <summary>
    /// Builds the matching key from the action, goal and filter fields only, always with amount 1.
    /// Counters, timers and reward fields play no part in matching.
    /// </summary>
    public MissionActionGoal GetActionGoal() {
        return new MissionActionGoal(missionAction, missionGoal, 1, setSpecific, missionGoalCardType, missionGoalFilter, missionGoalSeasonal, missionGoalRarity, missionGoalFoodType, missionGoalUtilityType, missionGoalCoasterType);
    }
}

/// <summary>
/// One mission's progress. It refers to its definition only by assetName, so the serialized item
/// stays small and the definition is found again after loading.
/// </summary>
[System.Serializable]
public class MissionItem {
    public string assetName;
    public DateTime? start;
    public int needed;
    public int counter;
    public int reward;
    public bool wasSkipped;
    public bool hasNewBadge = true;

    /// <summary>
    /// Excluded from serialization, so after deserialization it is null and the MissionTable getter
    /// fills it on first access.
    /// </summary>
    [NonSerialized]
    MissionTable missionTable;
    /// <summary>
    /// The lookup runs only while assetName is non-null and nothing is cached. A failed lookup
    /// leaves the cache null, so every later access retries it. Reading the property has a side
    /// effect. For example, if assetName is null or no table matches it, the getter sets state to
    /// Closed and returns null.
    /// </summary>
    public MissionTable MissionTable {
        get {
            if(assetName != null) {
                if(missionTable == null) {
                    missionTable = MissionManager.GetMissionByAssetName(assetName);
                }
                
                if(missionTable != null) {
                    return missionTable;
                }
            }
            
            state = MissionState.Closed;
            return null;
        }
    }
    /// <summary>
    /// Defaults to Closed. The constructor and a failed MissionTable lookup also reset it to
    /// Closed.
    /// </summary>
    public MissionState state = MissionState.Closed;
    /// <summary>
    /// Copied from the table when the item is built. From then on it is independent of it, and the
    /// item's GetActionGoal uses this copy rather than the table's value.
    /// </summary>
    public string setSpecific = string.Empty;

    /// <summary>
    /// Accepting null lets an empty item be created with no assetName. Such an item's MissionTable
    /// getter returns null and keeps it Closed.
    /// </summary>
    public MissionItem(MissionTable m = null) {
        if(m != null) {
            assetName = m.assetName;
        }

        hasNewBadge = true;

        start = null;
        needed = 0;
        counter = 0;
        state = MissionState.Closed;
        reward = 0;
        wasSkipped = false;

        if(m != null) {
            setSpecific = m.setSpecific;
        } else {
            setSpecific = string.Empty;
        }
    }

    /// <summary>
    /// Same key as MissionTable.GetActionGoal, except that setSpecific comes from the item. The
    /// getter must resolve to a table here. If it returns null, the first member access on it
    /// throws a NullReferenceException.
    /// </summary>
    public MissionActionGoal GetActionGoal() {
        return new MissionActionGoal(this.MissionTable.missionAction, this.MissionTable.missionGoal, 1, setSpecific, this.MissionTable.missionGoalCardType, this.MissionTable.missionGoalFilter, this.MissionTable.missionGoalSeasonal, this.MissionTable.missionGoalRarity, this.MissionTable.missionGoalFoodType, this.MissionTable.missionGoalUtilityType, this.MissionTable.missionGoalCoasterType);
    }
}

/// <summary>
/// Serializable holder for a single skip cost value.
/// </summary>
[System.Serializable]
public class SkippingCost {
    public int skipCost;
}

/// <summary>
/// Serializable record pairing a required friend count with three reward strings.
/// </summary>
[System.Serializable]
public class SocialMission {
    public int neededFriend;
    public string slot1Reward;
    public string slot2Reward;
    public string slot3Reward;
}

//Helper class for bookkeeping of missions
public class MissionActionGoal : IComparable {
    public MissionActionEnum missionAction;
    public MissionGoalEnum missionGoal;
    public string setSpecific;

    public CardTypeEnum missionGoalCardType;
    public string missionGoalFilter;
    public string missionGoalSeasonal;
    public CardRarityEnum missionGoalRarity;
    public FoodTypeEnum missionGoalFoodType;
    public UtilityTypeEnum missionGoalUtilityType;
    public CoasterTypeEnum missionGoalCoasterType;

    /// <summary>
    /// Carried along with the key but not read by either CompareTo overload.
    /// </summary>
    public int amount;

    /// <summary>
    /// The None and empty-string defaults are the values CompareTo treats as wildcards on the
    /// receiver.
    /// </summary>
    public MissionActionGoal(MissionActionEnum missionAction, MissionGoalEnum missionGoal, int amount = 1,
        string setSpecific = "",
        CardTypeEnum missionGoalCardType = CardTypeEnum.None,
        string missionGoalFilter = "",
        string missionGoalSeasonal = "",
        CardRarityEnum missionGoalRarity = CardRarityEnum.None,
        FoodTypeEnum missionGoalFoodType = FoodTypeEnum.None,
        UtilityTypeEnum missionGoalUtilityType = UtilityTypeEnum.None,
        CoasterTypeEnum missionGoalCoasterType = CoasterTypeEnum.None) {
        this.missionAction = missionAction;
        this.missionGoal = missionGoal;
        this.setSpecific = setSpecific;
        this.missionGoalCardType = missionGoalCardType;
        this.missionGoalFilter = missionGoalFilter;

        // Explicitly passed nulls are turned into empty strings, so these two fields are never
        // null after construction. Optional defaults only apply when an argument is omitted.
        // setSpecific gets no such treatment.
        if(this.missionGoalFilter == null) {
            this.missionGoalFilter = string.Empty;
        }

        this.missionGoalSeasonal = missionGoalSeasonal;

        if(this.missionGoalSeasonal == null) {
            this.missionGoalSeasonal = string.Empty;
        }

        this.missionGoalRarity = missionGoalRarity;
        this.missionGoalFoodType = missionGoalFoodType;
        this.missionGoalUtilityType = missionGoalUtilityType;
        this.missionGoalCoasterType = missionGoalCoasterType;

        this.amount = amount;
    }

    #region IComparable implementation

    /// <summary>
    /// A null argument gives 1. Any object that is not a MissionActionGoal gives -1. Only a
    /// MissionActionGoal reaches the typed comparison.
    /// </summary>
    public int CompareTo(object obj) {
        if(obj == null) {
            return 1;
        }

        if(obj != null && obj is MissionActionGoal) {
            return CompareTo(obj as MissionActionGoal);
        }

        return -1;
    }

    /// <summary>
    /// Starts from -1, meaning no match. The comparison first checks the action, then the goal
    /// rules for that action, then each optional filter in turn. Every later step runs only while
    /// the result is still 0, so filters can only narrow a match.
    /// </summary>
    public int CompareTo(MissionActionGoal other) {
        int ret = -1;

        // Reach matches only when the other key is also Reach. Otherwise ret stays -1. Other
        // actions need equal enum values.
        if(missionAction == MissionActionEnum.Reach) {
            if(other.missionAction == MissionActionEnum.Reach) {
                ret = 0;
            }
        } else {
            ret = missionAction.CompareTo(other.missionAction);
        }

        if(ret == 0) {
            switch(missionAction) {
                case MissionActionEnum.Place:
                case MissionActionEnum.Upgrade:
                case MissionActionEnum.AcquireCard:
                case MissionActionEnum.CollectBuilding:
                case MissionActionEnum.FixRide:
                case MissionActionEnum.ConnectPath:
                    // A goal of Any accepts whatever goal the other key has.
                    if(missionGoal == MissionGoalEnum.Any) {
                        ret = 0;
                    } else if(missionGoal == MissionGoalEnum.Specific) {
                        ret = missionGoal.CompareTo(other.missionGoal);
                    } else {
                        // Category goals check the card named by other.setSpecific. If the card is
                        // not found, or the goal is not listed below, the result stays -1. For
                        // example, a receiver with goal Rare gives 0 when the other key names a
                        // Rare card, and -1 when it names an Epic card.
                        ret = -1;

                        BaseCardData cd = CardDatabase.GetCardByIdentificationName(other.setSpecific);

                        if(cd != null) {
                            switch(missionGoal) {
                                case MissionGoalEnum.Common:
                                    if(cd.cardRarity == CardRarityEnum.Common) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.Rare:
                                    if(cd.cardRarity == CardRarityEnum.Rare) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.Epic:
                                    if(cd.cardRarity == CardRarityEnum.Epic) {
                                        ret = 0;
                                    }

                                    break;
                                
                                case MissionGoalEnum.Legendary:
                                    if(cd.cardRarity == CardRarityEnum.Legendary) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.Blueprint:
                                    if(cd is BlueprintCoasterData) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.BYO:
                                    if(cd is BYOCoasterData) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.FlatRide:
                                    if(cd is RideData) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.Prop:
                                    if(cd is PropData) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.Resto:
                                    if(cd is RestoData) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.Shop:
                                    if(cd is ShopData) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.SpecialInsert:
                                    if(cd is CoasterSpecialInsertData) {
                                        ret = 0;
                                    }
                                    
                                    break;

                                case MissionGoalEnum.Station:
                                    // The station category also accepts station modifier cards.
                                    // Train accepts train modifiers the same way.
                                    if(cd is CoasterStationData || cd is CoasterStationModifierData) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.Train:
                                    if(cd is CoasterTrainData || cd is CoasterTrainModifierData) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.Utilities:
                                    // Four card data types all count as Utilities.
                                    if(cd is BathroomData || cd is InfoBoothData || cd is MaintenanceData || cd is JanitorBoothData ) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.BaseSet:
                                    if(cd is CoasterBaseSetData) {
                                        ret = 0;
                                    }

                                    break;

                                case MissionGoalEnum.Color:
                                    if(cd is ColorData) {
                                        ret = 0;
                                    }

                                    break; 
                            }
                        }
                    }

                    break;

                // For OpenPack no card is looked up. Any and Specific behave as above, and every
                // other goal fails with -1.
                case MissionActionEnum.OpenPack:
                    if(missionGoal == MissionGoalEnum.Any) {
                        ret = 0;
                    } else if(missionGoal == MissionGoalEnum.Specific) {
                        ret = missionGoal.CompareTo(other.missionGoal);
                    } else {
                        ret = -1;
                    }

                    break;

                // Every action not listed above needs exactly equal goals.
                default:
                    ret = missionGoal.CompareTo(other.missionGoal);

                    break;
            }
        }

        // Applied only when the receiver sets a value. The string CompareTo is used, and a
        // non-empty string compared with a null other.setSpecific gives 1, not 0.
        if(ret == 0 && setSpecific != null && setSpecific != string.Empty) {
            ret = setSpecific.CompareTo(other.setSpecific);
        }

        if(ret == 0 && missionGoalCardType != CardTypeEnum.None) {
            ret = missionGoalCardType.CompareTo(other.missionGoalCardType);
        }

        if(ret == 0 && missionGoalFilter != null && missionGoalFilter != string.Empty) {
            ret = missionGoalFilter.CompareTo(other.missionGoalFilter);
        }

        // The seasonal filter is skipped when either side is "All". For example, a receiver with
        // "Summer" and another key with "All" still match.
        if(ret == 0 && missionGoalSeasonal != null && missionGoalSeasonal != string.Empty && missionGoalSeasonal != "All" && other.missionGoalSeasonal != "All") {
            ret = missionGoalSeasonal.CompareTo(other.missionGoalSeasonal);
        }

        // The enum filters below follow the same pattern. A None on the receiver skips the check,
        // and any other value must equal the other key's value.
        if(ret == 0 && missionGoalRarity != CardRarityEnum.None) {
            ret = missionGoalRarity.CompareTo(other.missionGoalRarity);
        }

        if(ret == 0 && missionGoalFoodType != FoodTypeEnum.None) {
            ret = missionGoalFoodType.CompareTo(other.missionGoalFoodType);
        }

        if(ret == 0 && missionGoalUtilityType != UtilityTypeEnum.None) {
            ret = missionGoalUtilityType.CompareTo(other.missionGoalUtilityType);
        }

        if(ret == 0 && missionGoalCoasterType != CoasterTypeEnum.None) {
            ret = missionGoalCoasterType.CompareTo(other.missionGoalCoasterType);
        }

        // Only whether the result is 0 carries meaning. Many paths return a fixed -1 whatever the
        // argument order, so the sign does not define a consistent ordering.
        return ret;
    }

    #endregion
}

#endregion
