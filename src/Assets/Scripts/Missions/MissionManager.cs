/*
 * Keeps three mission slots filled from a database of mission rows, tracks the player's progress
 * on them, and hands out rewards. Load reads the database, restores saved slots and generates new
 * ones when none were saved. GenerateMissionInner picks a weighted candidate for one slot and
 * computes its target. Progress reaches the manager as MissionEnum events, which HandleEvent
 * defers to a coroutine that updates counters and resolves missions. Update runs every five
 * seconds to replace closed, empty or expired missions and to re-dispatch the current values of
 * Reach goals. GiveReward pays out, records the mission as finished and regenerates its slot; any
 * save before LoadMission closes the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

using Evrivik.RCTM;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Events;

using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.SaveManager;
using UnityEngine.UI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.UI;


/// <summary>
/// Lazily created singleton that observes MissionEnum events. Outside callers must drive it: Load
/// once, then Update regularly, since nothing here schedules Update itself.
/// </summary>
public class MissionManager : IEventObserver 
{

    const Double NEXT_SKIP_IN_HOURS = 24d;

    /// <summary>
    /// Asset name whose reward makes GiveReward start the push-notification popup.
    /// </summary>
    const string NOTIFICATION_MISSION_NAME = "Mission_Tuto_11";

    // The tabs of the missions' bubble.
    public enum MissionPrefab
    {
        MISSION,
        CHALLENGE
    }

    // The popups the bubble opens: the three mission slots, then the challenge.
    public enum MissionPopup
    {
        MISSION_0,
        MISSION_1,
        MISSION_2,
        CHALLENGE
    }

    /// <summary>
    /// Three slots, indexed by slot position. The array stays null until LoadMission finds saved
    /// missions or GenerateMissions creates it. A slot can hold a placeholder item with a null
    /// MissionTable; GetMissionAtPos reports that slot as empty, so Update keeps trying to refill
    /// it.
    /// </summary>
    MissionItem[] missions;
    public MissionItem[] Missions
    {
        get
        {
            return missions;
        }
    }

    /// <summary>
    /// Asset names of rewarded missions. Generation checks this list for prerequisite missions and
    /// to skip one-time missions. Add does not check for duplicates, so the same name can appear
    /// more than once.
    /// </summary>
    List<string> finishedMission;
    public List<string> FinishedMission
    {
        get
        {
            return finishedMission;
        }
    }
    /// <summary>
    /// Saves right away, so it must not be called before LoadMission has set isLoaded, or
    /// SaveMission closes the game.
    /// </summary>
    public void AddFinishedMission(string m)
    {
        finishedMission.Add(m);
        SaveMission();
    }


    /// <summary>
    /// Creating the instance runs the constructor, which registers with EventSystem. The first read
    /// of Instance is therefore also what subscribes the manager to mission events.
    /// </summary>
    static MissionManager instance;
    public static MissionManager Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new MissionManager();
            }

            return instance;
        }
    }

    /// <summary>
    /// Private so that only Instance creates the manager. The finished list starts empty so that
    /// generation can query it before any save is loaded.
    /// </summary>
    private MissionManager()
    {
        finishedMission = new List<string>();
        EventSystem.Register(this, typeof(MissionEnum));
    }

    /// <summary>
    /// Set at the start of LoadMission, even when no save file exists. After that, SaveMission
    /// writes instead of closing the game.
    /// </summary>
    private bool isLoaded = false;

    /// <summary>
    /// Unregisters from events and drops the singleton. The next Instance read builds a fresh,
    /// unloaded manager that needs Load again.
    /// </summary>
    public void Dispose()
    {
        EventSystem.Unregister(this, typeof(MissionEnum));
        instance = null;
    }

    /// <summary>
    /// The order matters. LoadMission must run before anything saves, because it sets isLoaded, and
    /// GenerateMissions saves at its end. The database must also be loaded before generation,
    /// because GenerateMissionInner and GetMissionByAssetName iterate it.
    /// </summary>
    public void Load()
    {
        LoadMissionDatabase ();
        LoadMission ();

        // missions stays null only when the save had no mission array, or it was empty, or no save
        // exists. In those cases all three slots are generated from scratch.
        if(missions == null)
        {
            GenerateMissions ();
        }
    }

    /// <summary>
    /// Builds a save object from this manager through the generic SaveData helper and writes it. If
    /// called before LoadMission, it writes nothing and closes the game with a localized error
    /// instead.
    /// </summary>
    public void SaveMission()
    {
        if(isLoaded == false)
        {
            ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "MissionManager:SaveMission");
        }
        else
        {
            MissionSaveData missionData = SaveData<MissionManager, MissionSaveData>.CreateSaveDataObject(this);
            missionData.Save();
        }
    }

    /// <summary>
    /// Restores the slots, their start times and the finished list from the save. Saved entries
    /// without a MissionTable are dropped, and the rest fill the slots in order. For example, a
    /// saved [A, null, B, C, D] gives slots [A, B, C]. Fewer than three usable entries leave
    /// trailing slots null, which Update later fills.
    /// </summary>
    public void LoadMission()
    {
        isLoaded = true;

        MissionSaveData missionData = SaveData<MissionManager, MissionSaveData>.LoadSaveData();

        // With no save, missions and finishedMission keep their current values, and Load then
        // generates fresh slots.
        if (missionData == null)
        {
            return;
        }

        //
        // Mission, their status and state
        //
        if(missionData.missions != null && missionData.missions.Length > 0)
        {
            // A fresh three-slot array is created only when the save actually contains missions.
            missions = new MissionItem[3];

            int pos = 0;
            for(int i = 0, l = missionData.missions.Length; i < l; ++i)
            {
		        MissionItem mission = missionData.missions[i];
                if(mission != null && mission.MissionTable != null)
                {
                    if(pos < 3)
                    {
                        missions[pos] = mission;
                    }
                    else
                    {
                        break;
                    }
                    pos++;
                }
            }

            // Second pass, by slot index. It fills setSpecific from the table for saves that lack
            // it, and restores each slot's start time from the parallel startDateTime array when
            // that array is long enough.
            for(int i = 0; i < 3; i++)
            {
                MissionItem mission = missions[i];
                if(mission != null)
                {
                    if(mission.setSpecific == null)
                    {
                        // backward compatibility
                        if(mission.MissionTable != null)
                        {
                            mission.setSpecific = mission.MissionTable.setSpecific;
                        }
                        else
                        {
                            // An empty string, not null, so later comparisons against string.Empty
                            // treat the mission as having no specific card.
                            mission.setSpecific = string.Empty;
                        }
                    }

                    if(missionData.startDateTime != null && i < missionData.startDateTime.Length)
                    {
                        mission.start = JsonUtilityX.String2DateTime(missionData.startDateTime[i]);
                    }
                }
            }

            // Third pass. It closes seasonal missions that don't fit the current season. A mission
            // marked "All" survives any active season, but every seasonal mission closes when no
            // season is active. Closed slots are replaced on the next Update.
            for(int i = 0; i < 3; i++)
            {
                MissionItem mission = missions[i];
                if(mission != null)
                {
                    // MissionTable is non-null here, because the first pass copied only items that
                    // have one.
                    string seasonal = mission.MissionTable.missionGoalSeasonal;
                    if(seasonal != null && seasonal != string.Empty)
                    {
                        if(SeasonalManager.Instance.Seasonal == null || 
                            SeasonalManager.Instance.Seasonal == string.Empty ||
                            (seasonal != SeasonalManager.Instance.Seasonal && seasonal != "All")
                        )
                        {
                            mission.state = MissionState.Closed;
                        }
                    }
                }
            }
        }

        //
        // Variables to check automatically the finished missions
        //

        finishedMission = new List<string>();
        // Replaces the in-memory list entirely, so names added before loading are discarded.
        if(missionData.finishedMission != null)
        {
            finishedMission.AddRange(missionData.finishedMission);
        }
    }

    //
    // Mission Database
    //

    [NonSerialized] public static List<MissionTable> missionDatabase;

    /// <summary>
    /// Static and shared by every manager instance. It must run before generation or lookups, which
    /// read the list without a null check.
    /// </summary>
    public static void LoadMissionDatabase()
    {
        missionDatabase = GameDataManager.GetListFromDatabase<MissionTable>("MissionTable");
    }

    /// <summary>
    /// Linear search that returns the first row with a matching assetName, or null when none
    /// matches. Null rows in the database are skipped.
    /// </summary>
    public static MissionTable GetMissionByAssetName(string assetName)
    {
        for(int i = 0, l = missionDatabase.Count; i < l; ++i)
        {
            MissionTable mission = missionDatabase[i];
            if(mission != null)
            {
                if(mission.assetName == assetName)
                {
                    return mission;
                }
            }
        }
        return null;
    }

    //
    // Mission Creation
    //

    public void GenerateMissions()
    {
        // Discards all current slots. Generating slot 0 then enters GenerateMission's retry loop,
        // which also fills slots 1 and 2 because they are empty. The result is saved once at the
        // end.
        missions = new MissionItem[3];
        GenerateMission(0);
        SaveMission();
    }

    /// <summary>
    /// Generates the requested slot, then repeatedly regenerates every slot that is empty or
    /// Closed. A pass that regenerates anything triggers another pass, capped at 100. The loop is
    /// needed because a new mission can come back as a placeholder, or be closed at once by
    /// CheckAlreadyCompletedMission when its target is already met.
    /// </summary>
    public void GenerateMission(int pos)
    {
        GenerateMissionInner(pos);

        bool isSame = true;
        for(int c = 0; isSame && c < 100; ++c)
        {
            isSame = false;
            for(int i = 0; i < 3; ++i)
            {
                MissionItem missionItem = GetMissionAtPos(i);
                if(missionItem == null || missionItem.state == MissionState.Closed)
                {
                    GenerateMissionInner(i);
                    isSame = true;
                }
            }
        }
    }

    /// <summary>
    /// Builds one mission for a slot in stages: gather weighted candidates, pick one and derive its
    /// target (needed) and starting counter, round the target, set the reward, and reject
    /// duplicates. When no usable mission results, the slot gets a placeholder. Up to ten random
    /// attempts are made before giving up.
    /// </summary>
    public void GenerateMissionInner(int pos)
    {
        if(missions == null)
        {
            return;
        }

        // Only slots 0 to 2 exist. Larger positions are ignored.
        if(pos >= 3)
        {
            return;
        }

        List<MissionTable> choices = new List<MissionTable>();

        // ====
        string t;
        MissionTable nextMission;

        choices = new List<MissionTable>();
        // Tutorial chaining. When the slot's current mission names a next mission that exists in
        // the database, that row becomes the only candidate, and none of the filters below apply
        // to it.
        MissionItem missionAtPos = GetMissionAtPos(pos);
        if(missionAtPos != null && missionAtPos.MissionTable != null)
        {
            // Tutorial
            t = missionAtPos.MissionTable.nextMissionTrigger;
            if(t != null && t != string.Empty)
            {
                nextMission = GetMissionByAssetName(missionAtPos.MissionTable.nextMissionTrigger);
                if(nextMission != null)
                {
                    choices.Add(nextMission);
                }
            }
        }

        // Regular pool. Each database row must pass every nested check below, in order, to be
        // added.
        if(choices.Count <= 0)
        {
            for(int i = 0, l = missionDatabase.Count; i < l; ++i)
            {
                MissionTable mission = missionDatabase[i];
                // Slot difficulty. A row qualifies only when its difficulty cast to int equals pos
                // + 1, so slot 0 takes difficulty 1, slot 1 takes 2, and slot 2 takes 3.
                if(pos + 1 == (int) mission.difficulty)
                {
                    // Skips rows whose action goal compares equal to the mission currently in this
                    // slot, so a replacement differs from what it replaces.
                    if(missionAtPos == null || mission.GetActionGoal().CompareTo(missionAtPos.GetActionGoal()) != 0)
                    {
                        if(GetPlayerLevel() >= mission.pLevel)
                        {
                            // Upper level bound. A pLevelMax of 0, or one below pLevel, means
                            // there is no upper limit.
                            if(GetPlayerLevel() <= mission.pLevelMax || mission.pLevelMax == 0 || mission.pLevelMax < mission.pLevel)
                            {
                                // Expansion missions are offered only while some park expansion in
                                // the scene is still locked.
                                if(mission.missionAction == MissionActionEnum.Expand && !CanBuyParkExpansion())
                                {
                                }
                                else
                                {
                                    if(GetParkValue() >= mission.parkValue)
                                    {
                                        t = mission.missionGoalSeasonal;
                                        if(t == null || t == string.Empty || 
                                            t == SeasonalManager.Instance.Seasonal || t == "All"
                                        )
                                        {
                                            // backward compatibility
                                            if(mission.finshedMission == string.Empty || FinishedMission.Contains(mission.finshedMission))
                                            {
                                                // One-time missions already in the finished list are
                                                // not offered again. The prerequisite check above
                                                // lets a row pass when it names no prerequisite or
                                                // the named one is finished.
                                                if(mission.isOneTime && FinishedMission.Contains(mission.assetName))
                                                {
                                                }
                                                else
                                                {
                                                    // When ownCard is set, that card must be owned. When
                                                    // buildingPlaced is set, that card must be owned and
                                                    // placed; otherwise the row is skipped through
                                                    // continue.
                                                    if(mission.ownCard == string.Empty || CardInventory.Instance.GetOwnedCardById(mission.ownCard) != null)
                                                    {
                                                        if(mission.buildingPlaced != string.Empty)
                                                        {
                                                            Card card = CardInventory.Instance.GetOwnedCardById(mission.buildingPlaced);
                                                            if(card == null || card.IsCardPlaced() == false)
                                                            {
                                                                continue;
                                                            }
                                                        }

                                                        // Weighting by repetition. A weight of 3 adds the
                                                        // row three times, making it three times as likely
                                                        // as a weight-1 row. Weights of 0 or below still add
                                                        // it once.
                                                        int min = Math.Max(1, mission.weight);
                                                        for(int j = 0; j < min; ++j)
                                                        {
                                                            choices.Add(mission);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // ====
        if(choices.Count <= 0)
        {
            // With no candidates the slot is left untouched and no Refresh happens. If the slot
            // was empty or closed, GenerateMission's loop will retry it.
            return;
        }

        // Up to ten attempts to build an acceptable item. If all ten fail, ret stays null and the
        // slot gets a placeholder below.
        MissionItem ret = null;
        for(int i = 0 ; i < 10; i++)
        {
            MissionTable mission = choices[ UnityEngine.Random.Range(0, choices.Count) ];

            // Re-rolls up to ten times while any slot, including this one, already holds a mission
            // with an equal action goal. After ten re-rolls the last pick is used even if it still
            // matches.
            for(int j = 0 ; j < 10; j++)
            {
                int[] poss = GetPosfromMissionActionGoal(mission.GetActionGoal());
                if(poss.Length > 0)
                {
                    mission = choices[ UnityEngine.Random.Range(0, choices.Count) ];
                }
                else
                {
                    break;
                }
            }

            // The target is taken from the first branch that applies, in this order: per-entity
            // Reach goals use currentFlat, a preset specific card needs 1, then flatAmount,
            // randomNotPlaced, randomPossesed, storage ratio, current-value ratio, and finally
            // currentFlat. When no branch applies, needed keeps the value set by the MissionItem
            // constructor.
            ret = new MissionItem(mission);

            // Give Radom a Set By Generation Type
            if(ret.MissionTable.missionGoal == MissionGoalEnum.Decoration)
            {
                ret.needed = ret.MissionTable.currentFlat;
            }
            else if(ret.MissionTable.missionGoal == MissionGoalEnum.Revenue)
            {
                ret.needed = ret.MissionTable.currentFlat;
            }
            else if(ret.MissionTable.missionGoal == MissionGoalEnum.PeepLoad)
            {
                ret.needed = ret.MissionTable.currentFlat;
            }
            else if(ret.MissionTable.missionGoal == MissionGoalEnum.Satisfaction)
            {
                ret.needed = ret.MissionTable.currentFlat;
            }
            else if(ret.MissionTable.missionGoal == MissionGoalEnum.Influence)
            {
                ret.needed = ret.MissionTable.currentFlat;
            }
            else if(ret.setSpecific != string.Empty)
            {
                ret.needed = 1;
            }
            else if(ret.MissionTable.flatAmount > 0)
            {
                ret.needed = ret.MissionTable.flatAmount;
            }
            else if(ret.MissionTable.randomNotPlaced > 0)
            {
                ret.needed = ret.MissionTable.randomNotPlaced;
            }
            else if(ret.MissionTable.randomPossesed > 0)
            {
                ret.needed = ret.MissionTable.randomPossesed;
            }
            else if(ret.MissionTable.maxOwnedRation > 0)
            {
                int totalStorage = GetTotalstorage();
                if(totalStorage > 0)
                {
                    // Scales total storage and truncates. For example, a ratio of 0.25 with 40
                    // storage gives 10. With no storage the target is 0, and the mission is
                    // rejected below.
                    ret.needed = (int) (ret.MissionTable.maxOwnedRation * totalStorage);
                }
                else
                {
                    ret.needed = 0;
                }
            }
            else if(ret.MissionTable.currentRatio > 0)
            {
                if(ret.MissionTable.missionGoal == MissionGoalEnum.ParkValue)
                {
                    // Relative to the current park value. For example, a ratio of 1.5 with a park
                    // value of 12,000 gives 18,000. The value is cast to int, which truncates.
                    ret.needed = (int) (ret.MissionTable.currentRatio * GetParkValue());
                }
                else if(ret.MissionTable.missionGoal == MissionGoalEnum.PeepCount)
                {
                    ret.needed = (int) (ret.MissionTable.currentRatio * GetAmountOfPeeps());
                }
                else
                {
                    // A ratio on any other goal yields 0, which rejects the attempt below.
                    ret.needed = 0;
                }
            }
            else if(ret.MissionTable.currentFlat > 0)
            {
                ret.needed = ret.MissionTable.currentFlat;
            }

            // Give Extra Amount
            if(ret.MissionTable.missionAction == MissionActionEnum.Reach)
            {
                if(ret.MissionTable.flatAmount > 0 || ret.MissionTable.currentFlat > 0)
                {
                    switch(ret.MissionTable.missionGoal)
                    {
                        case MissionGoalEnum.ParkValue:
                        {
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += (int) GetParkValue();
                            }
                            // Mission is already half completed at start
                            ret.counter += (int) GetParkValue();
                            break;
                        }
                        case MissionGoalEnum.PeepCount:
                        {
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += GetAmountOfPeeps();
                            }
                            // Mission is already half completed at start
                            ret.counter += GetAmountOfPeeps();
                            // Peep targets and counters are capped at 2000. Level and satisfaction
                            // below are capped at 100, so a cap at or below the current value
                            // makes counter reach needed, and the attempt is rejected.
                            ret.needed = Mathf.Min(2000, ret.needed);
                            ret.counter = Mathf.Min(2000, ret.counter);
                            break;
                        }
                        case MissionGoalEnum.PlayerLevel:
                        {
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += GetPlayerLevel();
                            }
                            // Mission is already half completed at start
                            ret.counter += GetPlayerLevel();
                            ret.needed = Mathf.Min(100, ret.needed);
                            ret.counter = Mathf.Min(100, ret.counter);
                            break;
                        }
                        case MissionGoalEnum.RideCount:
                        {
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += GetTotalParkEntitiesAmount();
                            }
                            // Mission is already half completed at start
                            ret.counter += GetTotalParkEntitiesAmount();
                            break;
                        }
                        case MissionGoalEnum.PeepSatisfaction:
                        {
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += GetPeepSatisfaction();
                            }
                            // Mission is already half completed at start
                            ret.counter += GetPeepSatisfaction();
                            ret.needed = Mathf.Min(100, ret.needed);
                            ret.counter = Mathf.Min(100, ret.counter);
                            break;
                        }
                        case MissionGoalEnum.Decoration:
                        {
                            // The per-entity goals count park entities that pass this mission's
                            // filters and threshold. That count serves as both the starting
                            // counter and the relative offset.
                            int count = GetDecoration(ret);
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += count;
                            }
                            // Mission is already half completed at start
                            ret.counter += count;
                            break;
                        }
                        case MissionGoalEnum.Revenue:
                        {
                            int count = GetRevenue(ret);
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += count;
                            }
                            // Mission is already half completed at start
                            ret.counter += count;
                            break;
                        }
                        case MissionGoalEnum.PeepLoad:
                        {
                            int count = GetPeepLoad(ret);
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += count;
                            }
                            // Mission is already half completed at start
                            ret.counter += count;
                            break;
                        }
                        case MissionGoalEnum.Satisfaction:
                        {
                            int count = GetSatisfaction(ret);
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += count;
                            }
                            // Mission is already half completed at start
                            ret.counter += count;
                            break;
                        }
                        case MissionGoalEnum.Influence:
                        {
                            int count = GetInfluence(ret);
                            if(ret.MissionTable.currentFlat > 0)
                            {
                                ret.needed += count;
                            }
                            // Mission is already half completed at start
                            ret.counter += count;
                            break;
                        }
                    }
                }
            }

            // Specific Setup
            if(ret.MissionTable.missionGoal == MissionGoalEnum.Specific)
            {
                // Specific-goal missions without a preset card pick one here. After the target
                // branch above ran with an empty setSpecific, the target is not forced to 1.
                if(ret.setSpecific == null || ret.setSpecific == string.Empty)
                {
                    if(ret.MissionTable.missionAction == MissionActionEnum.Place || 
                        ret.MissionTable.missionAction == MissionActionEnum.ConnectPath ||
                        ret.MissionTable.missionAction == MissionActionEnum.CollectBuilding ||
                        ret.MissionTable.missionAction == MissionActionEnum.Upgrade ||
                        ret.MissionTable.missionAction == MissionActionEnum.AcquireCard ||
                        ret.MissionTable.missionAction == MissionActionEnum.FixRide
                    )
                    {
                        List<Card> allCards = CardInventory.Instance.Cards;
                        // randomNotPlaced picks the first owned card flagged as new. If there is
                        // no such card, or no cards at all, this attempt is discarded and the next
                        // of the ten begins.
                        if(ret.MissionTable.randomNotPlaced > 0)
                        {
                            if(allCards != null && allCards.Count > 0)
                            {
                                Card found = null;
                                for(int j = 0, l = allCards.Count; j < l; ++j)
                                {
                                    if(allCards[j].IsNewCard() == true)
                                    {
                                        found = allCards[j];
                                        break;
                                    }
                                }
                                if(found != null)
                                {
                                    ret.setSpecific = found.entityData.identificationName;
                                }
                                else
                                {
                                    ret = null;
                                    continue;
                                }
                            }
                            else
                            {
                                ret = null;
                                continue;
                            }
                        }
                        else if(ret.MissionTable.randomPossesed > 0)
                        {
                            if(allCards != null && allCards.Count > 0)
                            {
                                // randomPossesed picks any owned card uniformly. With no cards
                                // owned, the attempt is discarded.
                                ret.setSpecific = allCards[ UnityEngine.Random.Range(0, allCards.Count) ].entityData.identificationName;
                            }
                            else
                            {
                                ret = null;
                                continue;
                            }
                        }
                        else
                        {
                            // Otherwise the card is drawn from the whole card database by weight,
                            // whether or not the player owns it.
                            ret.setSpecific = CardDatabase.GetWeightedRandomCard().identificationName;
                        }
                    }
                }
            }

            // No Need For This Mission
            if(ret.needed <= 0)
            {
                ret = null;
            }
            else if(ret.counter >= ret.needed)
            {
                ret = null;
            }
            else
            {
                break;
            }
        }

        // Rework for Park Value
        if(ret != null)
        {
            // Coin targets are rounded up. Below 10,000 they go to the next hundred, for example
            // 1,234 to 1,300. Below a million they go to the next thousand, for example 45,100 to
            // 46,000. Anything larger goes to the next million.
            if(ret.MissionTable.missionGoal == MissionGoalEnum.Coins)
            {
                if(ret.needed < 10000)
                {
                    ret.needed = (int) (Mathf.Ceil(ret.needed / 100f) * 100f);
                }
                else if(ret.needed < 1000000)
                {
                    ret.needed = (int) (Mathf.Ceil(ret.needed / 1000f) * 1000f);
                }
                else
                {
                    ret.needed = (int) (Mathf.Ceil(ret.needed / 1000000f) * 1000000f);
                }
            }
            else if(ret.MissionTable.missionGoal == MissionGoalEnum.ParkValue)
            {
                // Park-value targets below 1000 stay as they are. Larger ones are rounded up to
                // three significant digits.
                if(ret.needed < 1000)
                {
                    ret.needed = Mathf.RoundToInt(ret.needed);
                }
                else
                {
                    float amount = ret.needed;
                    int index = 0;
                    // Each division by 1000 adds 3 to the exponent. The mantissa then decides how
                    // many digits to keep. For example, 12,345 gives a mantissa of 12.345 and an
                    // index of 3, reduced to 2 because the mantissa is below 100, so the target
                    // becomes ceil(123.45) × 100 = 12,400. Likewise 1,234 becomes 1,240, and
                    // 234,567 becomes 235,000.
                    while(amount >= 1000)
                    {
                        amount /= 1000;
                        index += 3;
                    }

                    if(amount < 10)
                    {
                        index -= 2;
                    }
                    else if(amount < 100)
                    {
                        index -= 1;
                    }

                    if(index > 0)
                    {
                        ret.needed = (int) (Mathf.Ceil(ret.needed / Mathf.Pow(10, index)) * Mathf.Pow(10, index));
                    }
                }
            }
        }

        // Rework for Reward
        if(ret != null)
        {
            // A card pack reward counts as a single item. Ticket or coin rewards scale with level:
            // flat 50 plus 5 per level at level 8 gives 90. Missions with neither keep the
            // constructor's reward.
            if(ret.MissionTable.cardPack != string.Empty)
            {
                ret.reward = 1;
            }
            else if(ret.MissionTable.tickets || ret.MissionTable.coins)
            {
                ret.reward = ret.MissionTable.rewardFlatAmount + GetPlayerLevel() * ret.MissionTable.rewardPLeveScaled;
            }
        }

        //
        // Missions: We need ton limit some missions
        //
        if(ret != null && ret.MissionTable != null && ret.MissionTable.isSkipable)
        {
            // Skippable missions must not share an action, and for Reach also a goal, with any
            // slot that holds an open mission. That includes the slot being replaced if its old
            // mission is not closed. A clash rejects the mission outright, with no re-roll, and
            // leaves a placeholder.
            for(int i = 0; i < 3; i++)
            {
                MissionItem missionTo = missions[i];
                if(missionTo != null && missionTo.MissionTable != null && missionTo.state != MissionState.Closed)
                {
                    if(ret.MissionTable.missionAction == MissionActionEnum.Reach)
                    {
                        if(ret.MissionTable.missionAction == missionTo.MissionTable.missionAction && ret.MissionTable.missionGoal == missionTo.MissionTable.missionGoal)
                        {
                            ret = null;
                            break;
                        }
                    }
                    else
                    {
                        if(ret.MissionTable.missionAction == missionTo.MissionTable.missionAction)
                        {
                            ret = null;
                            break;
                        }
                    }
                }
            }
        }

        if(ret != null)
        {
            ret.state = MissionState.Created;
        }

        if(ret != null)
        {
            // Hooks this tutorial mission into the tutorial view, but only once tutorial sequence
            // 1 is completed.
            if(ret.MissionTable.assetName == "Mission_Tuto_03")
            {
                if(TutorialManager.Instance.IsSequenceCompleted(1))
                {
                    TutorialView.FillMerryGoRoundNow();
                }
            }
            missions[pos] = ret;

            // Runs after storing so that it can inspect the new slot. It may close the mission
            // immediately, for example when a Reach target is already met, and GenerateMission's
            // loop then replaces it.
            CheckAlreadyCompletedMission(pos);
        }
        else
        {
            // The placeholder has a null MissionTable, so GetMissionAtPos treats the slot as empty
            // and Update regenerates it on its next tick.
            missions[pos] = new MissionItem(null);
        }
        Refresh();
    }

    /// <summary>
    /// Scans the scene for ParkExpansion objects on every call. It runs once per Expand candidate
    /// during generation.
    /// </summary>
    bool CanBuyParkExpansion()
    {
        ParkExpansion[] parkExpansions = UnityEngine.Object.FindObjectsOfType<ParkExpansion>();
        for(int i = 0, l = parkExpansions.Length; i < l; ++i)
        {
            if(parkExpansions[i].IsLocked() == true)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Called from Update every five seconds. It pushes the current values of open Reach missions
    /// through the event system, so their counters follow the park even when nothing else
    /// dispatches. Resolved missions also dispatch, but CheckMissionEvent ignores them.
    /// </summary>
    public void CheckCompletedReachMission()
    {
        for(int i = 0; i < 3; ++i)
        {
            MissionItem mission = GetMissionAtPos(i);
            if(mission != null && mission.state != MissionState.Closed && 
                mission.MissionTable.missionAction == MissionActionEnum.Reach)
            {
                CheckCompletedReachMissionInner(i);
            }
        }
    }

    /// <summary>
    /// Dispatches a Reach event carrying the live value for this slot's goal. The per-entity goals
    /// also carry the mission's filters so the event can compare equal to the slot's action goal.
    /// Goals not listed here, such as Coins, dispatch nothing.
    /// </summary>
    public void CheckCompletedReachMissionInner(int pos)
    {
        MissionItem m = GetMissionAtPos(pos);
        if (m != null)
        {
            MissionTable mission = m.MissionTable;
            switch (mission.missionGoal)
            {
                case MissionGoalEnum.ParkValue:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, 
					    new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.ParkValue, (int) GetParkValue())
				    );
                    break;
                case MissionGoalEnum.PeepCount:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, 
					    new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.PeepCount, GetAmountOfPeeps())
				    );
                    break;
                case MissionGoalEnum.PeepSatisfaction:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, 
					    new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.PeepSatisfaction, GetPeepSatisfaction())
				    );
                    break;
                case MissionGoalEnum.PlayerLevel:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, 
					    new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.PlayerLevel, GetPlayerLevel())
				    );
                    break;
                case MissionGoalEnum.RideCount:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, 
					    new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.RideCount, GetTotalParkEntitiesAmount())
				    );
                    break;
                case MissionGoalEnum.Decoration:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission,
                        new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.Decoration, GetDecoration(m),
                            mission.setSpecific, mission.missionGoalCardType, mission.missionGoalFilter, mission.missionGoalSeasonal,
                            mission.missionGoalRarity, mission.missionGoalFoodType, mission.missionGoalUtilityType,
                            mission.missionGoalCoasterType)
                    );
                    break;
                case MissionGoalEnum.Revenue:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission,
                        new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.Revenue, GetRevenue(m),
                            mission.setSpecific, mission.missionGoalCardType, mission.missionGoalFilter, mission.missionGoalSeasonal,
                            mission.missionGoalRarity, mission.missionGoalFoodType, mission.missionGoalUtilityType,
                            mission.missionGoalCoasterType)
                    );
                    break;
                case MissionGoalEnum.PeepLoad:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission,
                        new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.PeepLoad, GetPeepLoad(m),
                            mission.setSpecific, mission.missionGoalCardType, mission.missionGoalFilter, mission.missionGoalSeasonal,
                            mission.missionGoalRarity, mission.missionGoalFoodType, mission.missionGoalUtilityType,
                            mission.missionGoalCoasterType)
                    );
                    break;
                case MissionGoalEnum.Satisfaction:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission,
                        new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.Satisfaction, GetSatisfaction(m),
                            mission.setSpecific, mission.missionGoalCardType, mission.missionGoalFilter, mission.missionGoalSeasonal,
                            mission.missionGoalRarity, mission.missionGoalFoodType, mission.missionGoalUtilityType,
                            mission.missionGoalCoasterType)
                    );
                    break;
                case MissionGoalEnum.Influence:
                    EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission,
                        new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.Influence, GetInfluence(m),
                            mission.setSpecific, mission.missionGoalCardType, mission.missionGoalFilter, mission.missionGoalSeasonal,
                            mission.missionGoalRarity, mission.missionGoalFoodType, mission.missionGoalUtilityType,
                            mission.missionGoalCoasterType)
                    );
                    break;
            }
        }
    }

    /// <summary>
    /// Called right after a mission is stored. It closes missions that are already satisfied, which
    /// means no reward and no finished-list entry. For ConnectPath and tutorial Place missions it
    /// re-dispatches events for state that already exists, and progress for those arrives one frame
    /// later through CheckMissionEvent.
    /// </summary>
    public void CheckAlreadyCompletedMission(int pos)
    {
        MissionItem m = GetMissionAtPos(pos);
        if (m != null)
        {
            if (m.needed <= 0)
            {
                m.state = MissionState.Closed;
            }
            else
            {
                if (m.MissionTable.missionAction == MissionActionEnum.Reach)
                {
                    switch (m.MissionTable.missionGoal)
                    {
                        case MissionGoalEnum.ParkValue:
                            if (GetParkValue() >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                        case MissionGoalEnum.PeepCount:
                            if (GetAmountOfPeeps() >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                        case MissionGoalEnum.PeepSatisfaction:
                            if (GetPeepSatisfaction() >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                        case MissionGoalEnum.PlayerLevel:
                            if (GetPlayerLevel() >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                        case MissionGoalEnum.RideCount:
                            if (GetTotalParkEntitiesAmount() >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                        case MissionGoalEnum.Decoration:
                            if (GetDecoration(m) >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                        case MissionGoalEnum.Revenue:
                            if (GetRevenue(m) >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                        case MissionGoalEnum.PeepLoad:
                            if (GetPeepLoad(m) >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                        case MissionGoalEnum.Satisfaction:
                            if (GetSatisfaction(m) >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                        case MissionGoalEnum.Influence:
                            if (GetInfluence(m) >= m.needed)
                            {
                                m.state = MissionState.Closed;
                            }
                            break;
                    }
                }
                else if (m.counter >= m.needed)
                {
                    m.state = MissionState.Closed;
                }
                else
                {
                    if(m.MissionTable.missionAction == MissionActionEnum.ConnectPath)
                    {
                        if(ParkManager.currentPark != null)
                        {
                            // Dispatches only for the first entity that is connected to the
                            // entrance and matches setSpecific, or any entity when none is set. A
                            // single event advances the counter by 1.
                            List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
                            for(int i = 0, l = entities.Count; i < l; ++i)
                            {
                                ParkEntity parkEntity = entities[i];
                                if(m.setSpecific == string.Empty || parkEntity.parkEntityData.identificationName == m.setSpecific)
                                {
                                    if(parkEntity.ConnectedToEntrance == true)
                                    {
                                        EventSystem.Dispatch<MissionEnum>(
                                                    MissionEnum.Mission,
                                                    new MissionActionGoal(MissionActionEnum.ConnectPath, MissionGoalEnum.Specific, 1, 
                                                        parkEntity.parkEntityData.identificationName,
                                                        parkEntity.parkEntityData.cardType, parkEntity.parkEntityData.filter,
                                                        parkEntity.parkEntityData.seasonal, parkEntity.parkEntityData.cardRarity,
                                                        parkEntity.parkEntityData.GetFoodType(), parkEntity.parkEntityData.GetUtilityType(),
                                                        parkEntity.parkEntityData.GetCoasterType()
                                                    )
                                                );
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if(m.MissionTable.missionAction == MissionActionEnum.Place && m.MissionTable.type == MissionTypeEnum.Tutorial && ParkManager.currentPark != null && m.setSpecific != string.Empty)                    {
                        // Tutorial
                        BaseCardData cardData = CardDatabase.GetCardByIdentificationName(m.setSpecific);
                        // For a tutorial Place mission, a card that is already placed counts as
                        // one placement, so the step doesn't wait for a new placement event.
                        if(cardData != null)
                        {
                            Card card = cardData.GetCard();
                            if(card != null && card.IsCardPlaced() == true)
                            {
                                EventSystem.Dispatch<MissionEnum>(
                                    MissionEnum.Mission,
                                    new MissionActionGoal(MissionActionEnum.Place, MissionGoalEnum.Specific, 1, 
                                        cardData.identificationName, cardData.cardType, cardData.filter, cardData.seasonal, cardData.cardRarity, 
                                        cardData.GetFoodType(), cardData.GetUtilityType(), cardData.GetCoasterType()
                                    )
                                );
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The data for mission events is cast to MissionActionGoal, so dispatchers must send that
    /// type. The check is deferred to a coroutine rather than run inside Dispatch.
    /// </summary>
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if(gameEvent is MissionEnum)
        {
            CoroutineRunner.RunCoroutine(CheckMissionEvent((MissionActionGoal)data));
        }
    }

    /// <summary>
    /// Runs one frame after the event. It updates every slot whose action goal compares equal to
    /// the event's goal, skipping closed and resolved ones.
    /// </summary>
    IEnumerator CheckMissionEvent(MissionActionGoal goal)
    {
        yield return null;

	    int[] poss = GetPosfromMissionActionGoal(goal);
	    for (int i = 0, l = poss.Length; i < l; ++i)
	    {
		    MissionItem m = GetMissionAtPos(poss[i]);
            if (m != null && m.state != MissionState.Closed && m.state != MissionState.Resolved)
            {
                // Reach events carry an absolute value. When the value equals the counter nothing
                // changed, so the slot and the save are left alone. Other actions always count.
                if (m.MissionTable.missionAction != MissionActionEnum.Reach || goal.amount != m.counter)
                {
                    ProgressMissionStateAtPos(poss[i]);

                    if (m.MissionTable.missionAction == MissionActionEnum.Reach)
                    {
                        // A Reach counter follows the live value and can go down. For example, 20
                        // peeps dropping to 18 sets the counter to 18. Other actions add the
                        // amount, so a Place mission at 2 of 3 reaches 3 and resolves.
                        SetMissionCounterAtPos(poss[i], goal.amount);
                    }
                    else
                    {
                        IncreaseMissionCounterAtPos(poss[i], goal.amount);
                    }

                    int? count = GetMissionCounterAtPos(poss[i]);
                    int? needed = GetMissionNeededAtPos(poss[i]);
                    // Reaching the target resolves the mission, which sets counter to needed,
                    // opens its popup and saves. The reward waits for GiveReward.
                    if (count != null && needed != null && count >= needed)
                    {
                        ResolveMissionStateAtPos(poss[i]);
                    }

                    SaveMission();
                }
            }

	    }

	    // UI refresh is requested only when the event matched at least one slot.
	    if (poss.Length > 0)
        {
            Refresh();
	    }
    }

    /// <summary>
    /// Pays out a resolved slot, then closes it, which records it as finished and regenerates it. A
    /// card-pack mission opens a generated pack, falling back to a random Tutorial or Reward pack
    /// when the id is unknown, and gives XP through a delayed ceremony. Other missions add tickets
    /// first, or coins only when tickets are off, then XP.
    /// </summary>
    public void GiveReward(int pos)
    {
	    MissionItem m = GetMissionAtPos(pos);
        string rewardLabel = string.Empty;
        if (m != null)
        {
		    if(m.MissionTable.cardPack != string.Empty)
		    {
			    CardPack packToRemove = CardPack.GetCardPackOfPackId(m.MissionTable.cardPack);
                if(packToRemove == null)
                {
                    if(m.MissionTable.type == MissionTypeEnum.Tutorial)
                    {
                        packToRemove = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Tutorial);
                    }
                    else
                    {
                        packToRemove = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Reward);
                    }
                }

			    if(packToRemove != null)
			    {
                    // A new pack is generated from the looked-up pack, and the new pack is what
                    // the UI opens.
                    CardPack newPack = new CardPack();
                    newPack.Generate(packToRemove);
                    rewardLabel += "Cards ";

                    if(m.MissionTable.rewardXp > 0)
                    {
                        rewardLabel += "XP ";
                        // XP is added at once by the coroutine, but its ceremony waits for the
                        // pack ceremony. The coroutine also clears ceremonyLock, which is why this
                        // branch does not clear it here.
                        CoroutineRunner.RunCoroutine(DelayedGiveXp(pos, m));

                        EventSystem.Dispatch<UIEvent>(UIEvent.OpenPackPressed, newPack, false);
                    }
                    else
                    {
                        EventSystem.Dispatch<UIEvent>(UIEvent.OpenPackPressed, newPack, false);
                        MainHUDView.ceremonyLock = false;
                    }
			    }
                else
                {
                    MainHUDView.ceremonyLock = false;
                }
		    }
		    else
		    {
			    if(m.MissionTable.tickets)
			    {
                    // The balance is read before and after the addition so that the ceremony can
                    // animate from the old value to the new one.
                    int last = Wallet.Instance.HardCurrency;
                    Wallet.Instance.AddHardCurrency(m.reward, true);
                    rewardLabel += "HardCurrency ";

                    StartTicketCeremony(pos, last, Wallet.Instance.HardCurrency);
			    }
                else if(m.MissionTable.coins)
                {
                    float last = Wallet.Instance.SoftCurrency;
                    Wallet.Instance.AddSoftCurrency(m.reward);
                    rewardLabel += "SoftCurrency ";

                    StartCoinCeremony(pos, last, Wallet.Instance.SoftCurrency);
                }

                if(m.MissionTable.rewardXp > 0)
                {
                    Account.Instance.AddXP(m.MissionTable.rewardXp);
                    rewardLabel += "XP ";

                    StartXpCeremony(pos);
                }
		    }
	    }

        // The reward label is built by appending words such as "Cards XP ", so a mission can
        // report several reward types.
        AnalyticsWrapper.SendEvent(AnalyticsConstants.MissionCompletedEventName, new Dictionary<string,object> { 
            { "missionID", m.assetName }, 
            { "rewardType", rewardLabel }, 
            { "missionSkipped", m.wasSkipped}
        });

        AnalyticsWrapper.SendTapjoyEvent("MissionCompleted", "MissionId", m.assetName, 0L);

        if ( m.assetName == NOTIFICATION_MISSION_NAME )
        {
            PlayerNotificationPopupManager.Instance.StartShowingPushNotificationsPopup();
        }

	    CloseMissionStateAtPos(pos);
        Refresh();
    }

    /// <summary>
    /// Adds XP immediately. It then waits frame by frame while the pack ceremony lock is held and
    /// no level-up ceremony is running, starts the XP ceremony, and releases both HUD locks.
    /// </summary>
    IEnumerator DelayedGiveXp(int pos, MissionItem m)
    {
        bool xpGiven = false;
        if(m.MissionTable.rewardXp > 0)
        {
            Account.Instance.AddXP(m.MissionTable.rewardXp);
            xpGiven = true;
        }

        while(MainHUDView.triggerOpenPackCeremonyLock && CelebrationManager.levelUpCeremonyOngoing == false)//desired pack reward is disaplying
        {
            yield return null;
        }

        if(xpGiven == true)
        {
            StartXpCeremony(pos);
        }

        MainHUDView.triggerOpenPackCeremonyLock = false;
        MainHUDView.ceremonyLock = false;
    }

    /// <summary>
    /// Only raises a static flag on Mission; nothing is redrawn here.
    /// </summary>
    public void Refresh()
    {
        Mission.NeedRefresh = true;
    }

    public void StartXpCeremony(int pos)
    {
        // Sets the player-level lerp flag before starting the bubble's XP animation for the slot.
        PlayerLevel.isRefreshLerp = true;
        MissionBubble.StartMissionPrefabXpCeremony(pos);
    }

    public void StartCoinCeremony(int pos, float lastSoftCurrency, float newSoftCurrency)
    {
        MissionBubble.StartMissionPrefabCoinCeremony(pos, lastSoftCurrency, newSoftCurrency);
    }

    public void StartTicketCeremony(int pos, int lastHardCurrency, int newHardCurrency)
    {
        MissionBubble.StartMissionPrefabTicketCeremony(pos, lastHardCurrency, newHardCurrency);
    }

    /// <summary>
    /// The slot whose popup was opened most recently, written by OpenPopup. It stays -1 until the
    /// first popup opens.
    /// </summary>
    public static int LastResolvedPos = -1;
    public void OpenPopup(int pos)
    {
        LastResolvedPos = pos;
        MissionBubble.OpenMissionPrefabPopup(pos);
    }

    public void OpenCloseBubble()
    {
        MissionBubble.OpenCloseMissionBubble();
    }

    /// <summary>
    /// Earliest Time.time at which Update does work again. It starts at 0, so the first call runs,
    /// and each run sets it five seconds ahead.
    /// </summary>
    float nextTime = 0f;
    /// <summary>
    /// Runs its work at most once every five seconds. For each slot: an empty or closed slot is
    /// regenerated, a mission without a start time gets stamped with now, and an expired mission
    /// that is not yet resolved is regenerated unless it is a tutorial mission. Expired missions
    /// are replaced without closing, so they are not added to the finished list.
    /// </summary>
    public void Update()
    {
        float current = Time.time;
        if(current >= nextTime)
        {
            DateTime? now = TimeManager.Instance.GetDateTime();
            // Slot maintenance needs the time manager's date. Without it only the Reach check
            // below runs.
            if(now != null)
            {
                bool hasAnim = false;
                for (int i = 0; i < 3; i++)
                {
                    MissionItem m = GetMissionAtPos(i);
                    if (m != null)
                    {
                        if (m.state == MissionState.Closed)
                        {
                            GenerateMission(i);
                            hasAnim = true;
                        }
                        else
                        {
                            if (m.start == null)
                            {
                                m.start = now;
                                hasAnim = true;
                            }
                            else
                            {
                                TimeSpan? delta = GetDelta(i);
                                // A null delta also counts as expired. A mission whose timer is 0
                                // has a delta of zero right after being stamped, so it is replaced
                                // on the following tick.
                                if(delta == null || delta.Value.TotalSeconds <= 0)
                                {
                                    if(m.state != MissionState.Resolved)
                                    {
                                        if (m.MissionTable.type == MissionTypeEnum.Tutorial)
                                        {
                                            if(m.state == MissionState.Closed)
                                            {
                                                // Tutorial
                                                GenerateMission(i);
                                                hasAnim = true;
                                            }
                                        }
                                        else
                                        {
                                            // Not Tutorial
                                            GenerateMission(i);
                                            hasAnim = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        GenerateMission(i);
                        hasAnim = true;
                    }
                }

                // Saves only when a slot was generated or stamped during this tick.
                if (hasAnim == true)
                {
                    SaveMission();
                }
            }
	
	        CheckCompletedReachMission();
            nextTime = Time.time + 5;
	    }
    }

    /// <summary>
    /// Returns the time left as start + timer minutes − now. For example, a 60-minute timer started
    /// at 10:00 leaves 15 minutes at 10:45. It returns null when there are no slots, the position
    /// is out of range, the clock is unavailable, or the slot lacks a start or a table.
    /// </summary>
    public TimeSpan? GetDelta(int pos)
    {
        TimeSpan? ret = null;

        if (missions != null && pos < 3)
        {
            DateTime? current = TimeManager.Instance.GetDateTime();
            if(current != null)
            {
                if (missions[pos].start != null && missions[pos].MissionTable != null)
                {
                    DateTime start = missions[pos].start.Value;
                    DateTime end = start.AddMinutes(missions[pos].MissionTable.timer);
                    ret = end.Subtract(current.Value);
                    // A remaining time longer than the whole timer means the start lies in the
                    // future. For example, with the clock at 10:00, a start of 11:30 on a
                    // 60-minute timer would leave 90 minutes. The timer then restarts from now and
                    // returns exactly 60 minutes.
                    if(ret.Value.TotalMinutes > missions[pos].MissionTable.timer)
                    {
                        missions[pos].start = current;
                        ret = missions[pos].start.Value.AddMinutes(missions[pos].MissionTable.timer).Subtract(current.Value);
                    }
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Lists every slot whose action goal compares equal to the given goal. Equality is decided by
    /// MissionActionGoal.CompareTo, and placeholder slots never match.
    /// </summary>
    public int[] GetPosfromMissionActionGoal(MissionActionGoal goal)
    {
        List<int> poss = new List<int>();
        for (int i = 0; i < 3; i++)
        {
            MissionActionGoal currentGoal = GetMissionActionGoalAtPos(i);
            if (currentGoal != null && currentGoal.CompareTo(goal) == 0)
            {
                poss.Add(i);
            }
        }
        return poss.ToArray();
    }

    /// <summary>
    /// Returns null for a missing array, a position of 3 or more, a null slot, or a placeholder
    /// without a MissionTable. Callers rely on this to treat placeholders as empty.
    /// </summary>
    public MissionItem GetMissionAtPos(int pos)
    {
        if (missions != null && pos < 3)
	    {
		    MissionItem mission = missions [pos];
		    if(mission != null && mission.MissionTable != null)
		    {
                return mission;
		    }
	    }
	    return null;
    }

    public MissionActionGoal GetMissionActionGoalAtPos(int pos)
    {
        MissionItem m = GetMissionAtPos(pos);
        if(m != null)
        {
            return m.GetActionGoal();
        }
        return null;
    }

    public MissionState? GetMissionStateAtPos(int pos)
    {
        MissionItem m = GetMissionAtPos(pos);
        if (m != null)
        {
            return m.state;
        }
        return null;
    }

    /// <summary>
    /// The counter is clamped at zero, so a negative amount can lower it but never below zero.
    /// </summary>
    public void IncreaseMissionCounterAtPos(int pos, int amount = 1)
    {
        MissionItem m = GetMissionAtPos(pos);
        if(m != null)
        {
            m.counter = Mathf.Max(0, m.counter + amount);
        }
    }

    /// <summary>
    /// Overwrites rather than accumulates, which suits Reach goals. Negative values become zero.
    /// </summary>
    public void SetMissionCounterAtPos(int pos, int amount)
    {
        MissionItem m = GetMissionAtPos(pos);
        if(m != null)
        {
           m.counter = Mathf.Max(0, amount);
        }
    }

    public int? GetMissionCounterAtPos(int pos)
    {
        MissionItem m = GetMissionAtPos(pos);
        if (m != null)
        {
            return m.counter;
        }
        return null;
    }

    public int? GetMissionNeededAtPos(int pos)
    {
        MissionItem m = GetMissionAtPos(pos);
        if (m != null)
        {
            return m.needed;
        }
        return null;
    }

    /// <summary>
    /// Marks the mission as in progress whatever its previous state, and saves.
    /// </summary>
    public void ProgressMissionStateAtPos(int pos)
    {
        MissionItem m = GetMissionAtPos(pos);
        if(m != null)
        {
            m.state = MissionState.InProgress;
            SaveMission();
        }
    }

    /// <summary>
    /// Sets the counter to exactly the target so progress shows full even after an overshoot. It
    /// also clears the new badge, opens the slot's popup and saves.
    /// </summary>
    public void ResolveMissionStateAtPos(int pos)
    {
        MissionItem m = GetMissionAtPos(pos);
        if(m != null)
        {
            m.state = MissionState.Resolved;
            m.counter = m.needed;
            m.hasNewBadge = false;

            OpenPopup(pos);
            SaveMission();
        }
    }

    /// <summary>
    /// Closing records the mission's asset name as finished and regenerates the slot.
    /// GenerateMission runs even when the slot was already empty.
    /// </summary>
    public void CloseMissionStateAtPos(int pos)
    {
        MissionItem m = GetMissionAtPos(pos);
        if(m != null)
        {
            m.state = MissionState.Closed;
            AddFinishedMission(m.assetName);
        }
        GenerateMission(pos);
        SaveMission();
    }

    /// <summary>
    /// Builds the slot's display text. It fills the localized template with {0}, which is the
    /// target or the card name, plus the card name and threshold where the goal uses them.
    /// Per-entity thresholds are formatted as a percentage or as currency depending on the goal.
    /// Without a localization id, it falls back to the enum names, such as "Reach 500 PeepCount".
    /// </summary>
    public string GetMissionDisplayNameAtPos(int pos)
    {
        string displayName = string.Empty;
        MissionItem m = GetMissionAtPos(pos);
        if(m != null)
        {
            if(m.MissionTable.missionActionLocId != string.Empty)
            {
                string loc = Localization.Instance.GetLocalizedString(m.MissionTable.missionActionLocId);

                if(loc.Contains("{0}") == true)
                {
                    if(m.setSpecific != string.Empty)
                    {
                        // A specific card's localized name is used when the card exists in the
                        // database. Otherwise the raw identifier is inserted as is.
                        BaseCardData cardData = CardDatabase.GetCardByIdentificationName(m.setSpecific);
                        if(cardData != null)
                        {
                            if(m.MissionTable.missionGoal == MissionGoalEnum.Decoration ||
                                m.MissionTable.missionGoal == MissionGoalEnum.PeepLoad ||
                                m.MissionTable.missionGoal == MissionGoalEnum.Satisfaction
                            )
                            {
                                displayName = string.Format(loc, 
                                    Localization.Instance.StringFormatGameCurrency(m.needed),
				                    Localization.Instance.GetLocalizedString(cardData.locNameId),
                                    Localization.Instance.StringFormatIntPercentage(m.MissionTable.flatAmount)
                                );
                            }
                            else if(m.MissionTable.missionGoal == MissionGoalEnum.Revenue ||
                                m.MissionTable.missionGoal == MissionGoalEnum.Influence
                            )
                            {
                                displayName = string.Format(loc, 
                                        Localization.Instance.StringFormatGameCurrency(m.needed),
                                        Localization.Instance.GetLocalizedString(cardData.locNameId),
                                        Localization.Instance.StringFormatGameCurrency(m.MissionTable.flatAmount)
                                    );
                            }
                            else
                            {
                                displayName = string.Format(loc, 
                                    Localization.Instance.GetLocalizedString(cardData.locNameId)
                                );
                            }
                        }
                        else
                        {
                            if(m.MissionTable.missionGoal == MissionGoalEnum.Decoration ||
                                m.MissionTable.missionGoal == MissionGoalEnum.PeepLoad ||
                                m.MissionTable.missionGoal == MissionGoalEnum.Satisfaction
                            )
                            {
                                displayName = string.Format(loc, 
                                    Localization.Instance.StringFormatGameCurrency(m.needed),
				                    m.setSpecific,
                                    Localization.Instance.StringFormatIntPercentage(m.MissionTable.flatAmount)
                                );
                            }
                            else if(m.MissionTable.missionGoal == MissionGoalEnum.Revenue ||
                                m.MissionTable.missionGoal == MissionGoalEnum.Influence
                            )
                            {
                                displayName = string.Format(loc, 
                                    Localization.Instance.StringFormatGameCurrency(m.needed),
				                    m.setSpecific,
                                    Localization.Instance.StringFormatGameCurrency(m.MissionTable.flatAmount)
                                );
                            }
                            else
                            {
                                displayName = string.Format(loc, 
                                    m.setSpecific
                                );
                            }
                        }
                    }
                    else if(m.needed > 0)
                    {
                        if(m.MissionTable.missionGoal == MissionGoalEnum.Decoration ||
                            m.MissionTable.missionGoal == MissionGoalEnum.PeepLoad ||
                            m.MissionTable.missionGoal == MissionGoalEnum.Satisfaction
                        )
                        {
                            displayName = string.Format(loc,
                                Localization.Instance.StringFormatGameCurrency(m.needed),
                                Localization.Instance.StringFormatIntPercentage(m.MissionTable.flatAmount)
                            );
                        }
                        else if(m.MissionTable.missionGoal == MissionGoalEnum.Revenue ||
                            m.MissionTable.missionGoal == MissionGoalEnum.Influence
                        )
                        {
                            displayName = string.Format(loc,
                                Localization.Instance.StringFormatGameCurrency(m.needed),
                                Localization.Instance.StringFormatGameCurrency(m.MissionTable.flatAmount)
                            );
                        }
                        else if(m.MissionTable.missionGoal == MissionGoalEnum.ParkValue)
                        {
                            // Park-value targets use their own formatter. Other plain targets use
                            // the game-currency format.
                            displayName = string.Format(loc, 
				                Localization.Instance.StringFormatParkValue(m.needed)
                            );
                        }
                        else
                        {
                            displayName = string.Format(loc, 
				                Localization.Instance.StringFormatGameCurrency(m.needed)
                            );
                        }

                        // Remove Trailling Text
                        displayName = Regex.Replace(displayName, "(<[^/=>]*>)", "<$1>")
                            .Replace("<<b>>", "<b>")
                            .Replace("<<i>>", "<i>")
                        ;
                        // Plural markers. Every opening tag except <b> and <i> is wrapped as
                        // <<tag>> by the replace above. A target of 1 removes those wrapped tags,
                        // while larger targets keep their inner text. For example, "Build {0}
                        // ride<s>" becomes "Build 1 ride" for a target of 1, and "Build 3 rides"
                        // for a target of 3.
                        if(m.needed == 1)
                        {
                            displayName = Regex.Replace(displayName, "(<<[^>]*>>)", string.Empty);
                        }
                        else
                        {
                            displayName = displayName
                                .Replace("<<", string.Empty)
                                .Replace(">>", string.Empty)
                            ;
                        }
                    }
                    else
                    {
                        if(m.MissionTable.missionGoal == MissionGoalEnum.Decoration ||
                            m.MissionTable.missionGoal == MissionGoalEnum.PeepLoad ||
                            m.MissionTable.missionGoal == MissionGoalEnum.Satisfaction
                        )
                        {
                            displayName = string.Format(loc,
                                string.Empty,
                                Localization.Instance.StringFormatIntPercentage(m.MissionTable.flatAmount)
                            );
                        }
                        else if(m.MissionTable.missionGoal == MissionGoalEnum.Revenue ||
                            m.MissionTable.missionGoal == MissionGoalEnum.Influence
                        )
                        {
                            displayName = string.Format(loc,
                                string.Empty,
                                Localization.Instance.StringFormatGameCurrency(m.MissionTable.flatAmount)
                            );
                        }
                        else
                        {
                            // With no target and no per-entity goal, the placeholder is simply
                            // removed from the template.
                            displayName = loc.Replace("{0}", string.Empty);
                        }
                    }
                }
                else
                {
                    displayName = loc;
                }

                // Remove Last Text
                displayName = Regex.Replace(Regex.Replace(displayName.Replace("{0}", string.Empty).Replace("{1}", string.Empty), @"(<[^>]*>)", string.Empty), @"(<[^>]*>)", string.Empty);
            }
            else
            {
                // Fallback text built from the action name, then the card name, raw identifier or
                // target, then the goal name, separated by spaces.
                displayName = m.MissionTable.missionAction.ToString() + " ";
                if(m.setSpecific != string.Empty)
                {
                    BaseCardData cardData = CardDatabase.GetCardByIdentificationName(m.setSpecific);
                    if(cardData != null)
                    {
                        displayName += Localization.Instance.GetLocalizedString(cardData.locNameId) + " ";
                    }
                    else
                    {
                        displayName += m.setSpecific + " ";
                    }
                }
                else if(m.needed > 0)
                {
                    displayName += m.needed + " ";
                }
                displayName += m.MissionTable.missionGoal.ToString();
            }
        }

        return displayName;
    }

	/// <summary>
	/// Accept callback of the skip dialog. The data is the boxed slot index set by CompleteMission.
	/// Nothing happens unless the hard currency for skipValue can be consumed. On success, the
	/// mission resolves, opening its popup, is flagged as skipped for analytics, and the bubble's
	/// prefab press is triggered.
	/// </summary>
	public void completeMissionWithHardCurrency(object data)
	{
		if (data != null) 
		{
			int pos = (int)data;
			MissionItem m = GetMissionAtPos (pos);
			if (m != null)
			{
				if (Wallet.Instance.ConsumeHardCurrency (m.MissionTable.skipValue)) 
				{
                    ResolveMissionStateAtPos (pos);
					m.wasSkipped = true;
					MissionBubble.MissionPrefabPressed (pos);
				}
			}
		}
	}

	/// <summary>
	/// Shows a confirmation dialog whose message and cost are the mission's skip price. The slot
	/// index is passed as callback data, and the currency is spent only in the accept callback.
	/// </summary>
	public void CompleteMission(int pos)
	{
		MissionItem m = GetMissionAtPos (pos);
		if (m != null)
		{
			Localization loc = Localization.Instance;

			string message = string.Format(loc.GetLocalizedString("mission_manager__complete_mission_cost_message"), m.MissionTable.skipValue.ToString());
			GameDialog gameDialog = new GameDialog(message);
			gameDialog.title = loc.GetLocalizedString("mission_manager__complete_mission__title");
			gameDialog.acceptButtonString = loc.GetLocalizedString("mission_manager__complete_mission__button");
			gameDialog.acceptButtonCallback = completeMissionWithHardCurrency;
			gameDialog.acceptButtonCallbackData = pos;
			gameDialog.ticketIconEnabled = true;
			gameDialog.cost = m.MissionTable.skipValue.ToString();
			ViewManager.Instance.AddView(ViewID.GameDialogView, gameDialog);
		}
	}

    /// <summary>
    /// Reads the park value from the simulation.
    /// </summary>
    public float GetParkValue()
    {
        return SimulationManager.Instance.ParkValue;
    }

    /// <summary>
    /// Returns 0 when there is no current park or no peep spawner.
    /// </summary>
    public int GetAmountOfPeeps()
    {
        if (ParkManager.currentPark && ParkManager.currentPark.PeepSpawner)
        {
            return ParkManager.currentPark.PeepSpawner.GetAmountOfPeeps();
        }

        return 0;
    }

    public int GetPeepSatisfaction()
    {
        if (ParkManager.currentPark && ParkManager.currentPark.PeepSpawner)
        {
            // Satisfaction comes from the simulation and is truncated to an int. The park and
            // spawner checks only gate whether it is read.
            return (int)SimulationManager.Instance.GetPeepsSatisfaction(true);
        }

        return 0;
    }

    /// <summary>
    /// Counts park entities whose decoration value reaches the mission's flatAmount threshold and
    /// that pass the mission's filters. Entities without a DecoratedBrick are ignored. It returns 0
    /// without a mission or park.
    /// </summary>
    public int GetDecoration(MissionItem m)
    {
        if(m != null && ParkManager.currentPark)
        {
            int count = 0;
            MissionTable mission = m.MissionTable;
            List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
            for(int i = 0, l = entities.Count; i < l; ++i)
            {
                ParkEntity entity = entities[i];
                BaseCardData entityData = entity.parkEntityData;
                DecoratedBrick decoBrick = entity.construction.GetBrick<DecoratedBrick>();
                if(decoBrick != null && decoBrick.DecoValue >= mission.flatAmount)
                {
                    if(IsNeededEntity(mission, entityData) == true)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        return 0;
    }

    /// <summary>
    /// Same counting pattern, using hourly revenue from a CollectableBrick as the measure.
    /// </summary>
    public int GetRevenue(MissionItem m)
    {
        if(m != null && ParkManager.currentPark)
        {
            int count = 0;
            MissionTable mission = m.MissionTable;
            List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
            for(int i = 0, l = entities.Count; i < l; ++i)
            {
                ParkEntity entity = entities[i];
                BaseCardData entityData = entity.parkEntityData;
                CollectableBrick collectableBrick = entity.construction.GetBrick<CollectableBrick>();
                if(collectableBrick != null && collectableBrick.GetHourlyRevenue() >= mission.flatAmount)
                {
                    if(IsNeededEntity(mission, entityData) == true)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        return 0;
    }

    /// <summary>
    /// Same counting pattern, using the ride load percentage of a BasicBrick.
    /// </summary>
    public int GetPeepLoad(MissionItem m)
    {
        if(m != null && ParkManager.currentPark)
        {
            int count = 0;
            MissionTable mission = m.MissionTable;
            List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
            for(int i = 0, l = entities.Count; i < l; ++i)
            {
                ParkEntity entity = entities[i];
                BaseCardData entityData = entity.parkEntityData;
                BasicBrick basicBrick = entity.construction.GetBrick<BasicBrick>();
                if(basicBrick != null && basicBrick.GetRideLoadPercentage() >= mission.flatAmount)
                {
                    if(IsNeededEntity(mission, entityData) == true)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        return 0;
    }

    /// <summary>
    /// Same counting pattern, using a BasicBrick's average satisfaction.
    /// </summary>
    public int GetSatisfaction(MissionItem m)
    {
        if(m != null && ParkManager.currentPark)
        {
            int count = 0;
            MissionTable mission = m.MissionTable;

            List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
            for(int i = 0, l = entities.Count; i < l; ++i)
            {
                ParkEntity entity = entities[i];
                BaseCardData entityData = entity.parkEntityData;
                BasicBrick basicBrick = entity.construction.GetBrick<BasicBrick>();
                if(basicBrick != null && basicBrick.AvgSatisfaction >= mission.flatAmount)
                {
                    if(IsNeededEntity(mission, entityData) == true)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        return 0;
    }

    /// <summary>
    /// Same counting pattern, using an InfluenceBrick's influence count.
    /// </summary>
    public int GetInfluence(MissionItem m)
    {
        if(m != null && ParkManager.currentPark)
        {
            int count = 0;
            MissionTable mission = m.MissionTable;

            List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
            for(int i = 0, l = entities.Count; i < l; ++i)
            {
                ParkEntity entity = entities[i];
                BaseCardData entityData = entity.parkEntityData;
                InfluenceBrick infuBrick = entity.construction.GetBrick<InfluenceBrick>();
                if(infuBrick != null && infuBrick.InfluenceCount >= mission.flatAmount)
                {
                    if(IsNeededEntity(mission, entityData) == true)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        return 0;
    }

    /// <summary>
    /// An entity passes when it matches every filter the mission sets. Filters left unset, meaning
    /// null or empty strings or 0 enums, accept anything.
    /// </summary>
    private bool IsNeededEntity(MissionTable mission, BaseCardData entityData)
    {
        string t = mission.setSpecific;
        if(t != null && t != string.Empty && t != entityData.identificationName)
        {
            return false;
        }

        if(mission.missionGoalCardType != 0)
        {
            if(mission.missionGoalCardType != entityData.cardType)
            {
                return false;
            }
        }

        t = mission.missionGoalFilter;
        if(t != null && t != string.Empty && t != entityData.filter)
        {
            return false;
        }

        // A seasonal filter of "All" accepts any entity that has a season, but never one with no
        // season.
        t = mission.missionGoalSeasonal;
        if(t != null && t != string.Empty)
        {
            if(entityData.seasonal == null || entityData.seasonal == string.Empty || 
                (t != entityData.seasonal && t != "All"))
            {
                return false;
            }
        }

        if(mission.missionGoalRarity != 0)
        {
            if(mission.missionGoalRarity != entityData.cardRarity)
            {
                return false;
            }
        }

        if(mission.missionGoalFoodType != 0)
        {
            if(mission.missionGoalFoodType != entityData.GetFoodType())
            {
                return false;
            }
        }

        if(mission.missionGoalUtilityType != 0)
        {
            if(mission.missionGoalUtilityType != entityData.GetUtilityType())
            {
                return false;
            }
        }

        if(mission.missionGoalCoasterType != 0)
        {
            if(mission.missionGoalCoasterType != entityData.GetCoasterType())
            {
                return false;
            }
        }

        return true;
    }

    public int GetPlayerLevel()
    {
        // Reads the player's level from Account.
        return Account.Instance.PlayerLevel;
    }

    public int GetTotalParkEntitiesAmount()
    {
        if(ParkManager.currentPark)
        {
            // Returns 0 when no park is loaded.
            return ParkManager.currentPark.GetTotalParkEntitiesAmount();
        }
        return 0;
    }

    /// <summary>
    /// Sums the storage each entity reports for its current level. Entities whose Storage call
    /// returns false add nothing, and the total is 0 with no park.
    /// </summary>
    public int GetTotalstorage()
    {
        int total = 0;
        if(ParkManager.currentPark)
        {
            List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
            for(int i = 0, l = entities.Count; i < l; ++i)
            {
                ParkEntity entity = entities[i];

                int count;
                if(entity.Storage(entity.Level, out count))
                {
                    total += count;
                }
            }
        }

        return total;
    }
}
