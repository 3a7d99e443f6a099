/*
 * Runs the weekly coaster challenge. A lazily created singleton loads the challenge tables and
 * parameters and restores saved progress. It then starts a coroutine that, every 60 seconds,
 * checks whether the current challenge has ended and rolls a new one chosen by week rotation and
 * player level. Testing a coaster runs every goal check against the coaster in the building view,
 * or else the first fitting park coaster, and fills public current* values and Is*Valid flags that
 * views read after the RefreshUI event. A passing test moves the state to Resolved; claiming locks
 * the HUD ceremonies, plays pack, ticket, coin and XP rewards in a coroutine, marks the challenge
 * Claimed and saves. Initialize has to run first, because SaveChallenge closes the game when
 * LoadChallenge has not run yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using Copper;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using UnityEngine;

/// <summary>
/// Holds challenge progress for the session through Instance, while the table data lives in static
/// fields that outlive Dispose.
/// </summary>
public class ChallengeManager
{
    #region Events
    
    /// <summary>
    /// Payload for OnTrigger: a command plus an optional argument array; RefreshUI sends it with
    /// null parameters.
    /// </summary>
    public class CustomEventArgs : EventArgs
    {
        public CustomEventArgs(ChallengeViewCommand command, object[] parameters)
        {
            this.command = command;
            this.parameters = parameters;
        }
        
        public ChallengeViewCommand command { get; set; }
        public object[] parameters { get; set; }
    }

    /// <summary>
    /// Backing delegate for OnTrigger; Trigger invokes it with this manager as sender, and it stays
    /// null until a handler is attached.
    /// </summary>
    private EventHandler<CustomEventArgs> onTrigger;

    /// <summary>
    /// Explicit accessors add and remove handlers on onTrigger, so the event can only be raised
    /// from inside the class through Trigger.
    /// </summary>
    public event EventHandler<CustomEventArgs> OnTrigger
    {
        add { onTrigger += value; }
        remove { onTrigger -= value; }
    }

    #endregion

    #region Enums

    /// <summary>
    /// None after Reset or before any challenge, New when GenerateChallenge picks one, InProgress
    /// after SetInProgress or after a passing challenge fails a retest, Resolved when a test meets
    /// every goal, Claimed after GiveReward.
    /// </summary>
    public enum ChallengeState
    {
        None,
        New,
        InProgress,
        Resolved,
        Claimed,
        Closed,
    }

    public enum ChallengeViewCommand
    {
        RefreshUI,
    }

    #endregion

    /// <summary>
    /// Shared table rows filled by LoadDatabase; the lookup, week scan, level scan and
    /// GetNextChallenge each check for null before reading it.
    /// </summary>
    [NonSerialized]
    static public List<ChallengeTable> challengeDatabase = null;
    /// <summary>
    /// Feature settings: isActive, the weekly startingDay and startingHour, and pushNote hours.
    /// When null, RefreshChallenge skips its inactive check, GenerateChallenge does nothing and
    /// GetNextChallengeEnding returns null.
    /// </summary>
    [NonSerialized]
    static public ChallengeParameters challengeParameters = null;

    public string CurrentChallengeId { get { return currentChallengeId; } }
    public DateTime? CurrentChallengeEnding { get { return currentChallengeEnding; } }
    public ChallengeState CurrentChallengeState { get { return currentChallengeState; } }
    /// <summary>
    /// Returns the live list rather than a copy, so callers see later claims and any change they
    /// make reaches the saved state.
    /// </summary>
    public List<string> FinishedChallenge { get { return finishedChallenge; } }

    static private ChallengeManager instance;

    /// <summary>
    /// Creates the instance on first access; after Dispose the next access builds a fresh one with
    /// empty state, which needs Initialize again.
    /// </summary>
    static public ChallengeManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ChallengeManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Handle of the running Update loop, kept so Initialize starts only one loop and Dispose can
    /// stop it.
    /// </summary>
    private IEnumerator updateCoroutine;
    /// <summary>
    /// Set by LoadChallenge; SaveChallenge checks it and closes the game instead of saving while it
    /// is still false.
    /// </summary>
    private bool isLoaded;

    private ChallengeManager()
    {
    }

    /// <summary>
    /// Clears the singleton reference and stops the refresh loop; the static tables stay loaded for
    /// the next instance.
    /// </summary>
    public void Dispose()
    {
        instance = null;
        if (updateCoroutine != null)
        {
            Copper.Utils.CoroutineRunner.StopCoroutine(updateCoroutine);
            updateCoroutine = null;
        }
    }

    /// <summary>
    /// Order matters: tables load first so the saved id can resolve through GetCurrentChallenge,
    /// then LoadChallenge sets isLoaded, which the loop needs because RefreshChallenge may save.
    /// Calling it again reloads data but never starts a second loop.
    /// </summary>
    public void Initialize()
    {
        LoadDatabase();
        LoadChallenge();
        if (updateCoroutine == null)
        {
            updateCoroutine = Update();
            CoroutineRunner.RunCoroutine(updateCoroutine);
        }
    }

    /// <summary>
    /// While saving is not allowed the loop only yields a frame and skips refreshing, because
    /// RefreshChallenge can save; otherwise it refreshes and then sleeps 60 seconds. Once the
    /// application stops playing it exits and clears the handle so Initialize could start it again.
    /// </summary>
    private IEnumerator Update()
    {
        // One WaitForSeconds is created and reused for every 60-second wait.
        WaitForSeconds waitForSecondsInstance = new WaitForSeconds(60f);
        while (Application.isPlaying)
        {
            if (SaveManager.isAllowedToSave == false)
            {
                yield return null;
                continue;
            }
            RefreshChallenge();
            yield return waitForSecondsInstance;
        }
        updateCoroutine = null;
    }

    #region Save / Load
    
    /// <summary>
    /// Serializes this manager's state through the SaveData helper. A save attempted before
    /// LoadChallenge shows the localized error and closes the game without writing anything.
    /// </summary>
    public void SaveChallenge()
    {
        if (isLoaded == false)
        {
            ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "ChallengeManager:Save");
            return;
        }
        SaveData<ChallengeManager, ChallengeSaveData>.CreateSaveDataObject(this).Save();
    }
    
    /// <summary>
    /// isLoaded is set before reading, so on a first run with no save data saving is still allowed
    /// and the defaults stand.
    /// </summary>
    public void LoadChallenge()
    {
        isLoaded = true;
        ChallengeSaveData saveData = SaveData<ChallengeManager, ChallengeSaveData>.LoadSaveData();
        if (saveData == null)
        {
            return;
        }
        currentChallengeId = saveData.currentChallengeId;
        // The stored ending string becomes a nullable DateTime, and the state is cast back from
        // its stored integer.
        currentChallengeEnding = JsonUtilityX.String2DateTime(saveData.currentChallengeEnding);
        currentChallengeState = (ChallengeManager.ChallengeState)saveData.currentChallengeState;
        // Cleared before refilling so a second load does not append duplicates; a null saved list
        // leaves it empty.
        finishedChallenge.Clear();
        if (saveData.finishedChallenge != null)
        {
            finishedChallenge.AddRange(saveData.finishedChallenge);
        }
    }
    
    #endregion
    
    #region Managing
    
    /// <summary>
    /// Id of the active challenge, matched against ChallengeTable.assetName; Reset does not clear
    /// it.
    /// </summary>
    private string currentChallengeId;
    /// <summary>
    /// Moment the current challenge ends and may be replaced; null means no running challenge, and
    /// GetDelta then returns null.
    /// </summary>
    private DateTime? currentChallengeEnding;
    private ChallengeState currentChallengeState;

    /// <summary>
    /// Localization keys of the two push notifications; their hash codes serve as notification ids,
    /// so cancelling by id removes the earlier one of the same kind.
    /// </summary>
    static private readonly string CHALLENGE_START = "pushnotes__challenge_started";
    static private readonly string CHALLENGE_ENDING = "pushnotes__challenge_ending";
    static private readonly int CHALLENGE_START_HASH = CHALLENGE_START.GetHashCode();
    static private readonly int CHALLENGE_ENDING_HASH = CHALLENGE_ENDING.GetHashCode();

    /// <summary>
    /// Reloads both static tables from game data; being static, it can run before any instance
    /// exists.
    /// </summary>
    static public void LoadDatabase()
    {
        challengeDatabase = GameDataManager.GetListFromDatabase<ChallengeTable>("ChallengeTable");
        challengeParameters = GameDataManager.GetInstanceFromDatabase<ChallengeParameters>("ChallengeParameters");
    }

    /// <summary>
    /// Linear search for the first row whose assetName matches. A null or empty name, a missing
    /// table or no match returns null, and null rows are skipped.
    /// </summary>
    static public ChallengeTable GetChallengeByAssetName(string assetName)
    {
        if (assetName == null || assetName == string.Empty || challengeDatabase == null)
        {
            return null;
        }
        for (int i = 0, iLen = challengeDatabase.Count; i < iLen; i++)
        {
            ChallengeTable data = challengeDatabase[i];
            if (data != null && data.assetName == assetName)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Highest week number in the table, never below 1, so the modulo in GetNextChallenge never
    /// divides by zero. For example, weeks 1, 2, 3 give 3, and an empty table gives 1.
    /// </summary>
    private int GetWeekMax()
    {
        int weekMax = 1;
        if (challengeDatabase != null)
        {
            for (int i = 0, iLen = challengeDatabase.Count; i < iLen; i++)
            {
                int week = challengeDatabase[i].week;
                if (week > weekMax)
                {
                    weekMax = week;
                }
            }
        }
        return weekMax;
    }

    /// <summary>
    /// Lowest pLevelMin in the table, starting from 100, so an empty or missing table gives 100. A
    /// row with pLevelMin 0 brings the result to 0.
    /// </summary>
    public int GetLevelMin()
    {
        int levelMin = 100;
        if (challengeDatabase != null)
        {
            for (int i = 0, iLen = challengeDatabase.Count; i < iLen; i++)
            {
                int pLevelMin = challengeDatabase[i].pLevelMin;
                if (pLevelMin < levelMin)
                {
                    levelMin = pLevelMin;
                }
            }
        }
        return levelMin;
    }

    /// <summary>
    /// Locked while the player's level is below the lowest entry level; with a minimum of 5, level
    /// 4 is locked and level 5 is not.
    /// </summary>
    public bool IsLocked()
    {
        return Account.Instance.PlayerLevel < GetLevelMin();
    }

    /// <summary>
    /// Cache of the last lookup, keyed by the id it was resolved for.
    /// </summary>
    private string bufferedChallengeId = null;
    private ChallengeTable bufferedChallenge = null;
    
    /// <summary>
    /// Returns the row for currentChallengeId and re-resolves it when the id has changed or the
    /// last lookup gave null, so an id with no row is searched again on every call.
    /// </summary>
    public ChallengeTable GetCurrentChallenge()
    {
        if (bufferedChallengeId == null || bufferedChallenge == null || bufferedChallengeId != currentChallengeId)
        {
            bufferedChallengeId = currentChallengeId;
            bufferedChallenge = GetChallengeByAssetName(currentChallengeId);
        }
        return bufferedChallenge;
    }

    /// <summary>
    /// Starting from the week after the current one (week 1 when there is none), this scans the
    /// weeks in rotation for the first row inside the player's level band that isn't the current
    /// challenge. If a full rotation finds nothing, the level used for filtering drops by one and
    /// the scan repeats. The method returns null once that level reaches 0, or when the table is
    /// missing or the feature is locked.
    /// </summary>
    private ChallengeTable GetNextChallenge()
    {
        if (challengeDatabase != null && IsLocked() == false)
        {
            int playerLevel = Account.Instance.PlayerLevel;
            int weekMax = GetWeekMax();
            int targetedWeek = 1;
            ChallengeTable currentChallenge = GetCurrentChallenge();
            if (currentChallenge != null)
            {
                // Wraps after the last week: with weekMax 4, week 4 gives 4 % 4 + 1 = 1, and week
                // 2 gives 3.
                targetedWeek = currentChallenge.week % weekMax + 1;
            }
            while (playerLevel > 0)
            {
                for (int i = 0; i < weekMax; i++)
                {
                    for (int j = 0, jLen = challengeDatabase.Count; j < jLen; j++)
                    {
                        ChallengeTable dataCandidate = challengeDatabase[j];
                        if (dataCandidate.week != targetedWeek)
                        {
                            continue;
                        }
                        // A zero pLevelMin or pLevelMax leaves that side of the level band open.
                        if (dataCandidate.pLevelMin != 0 && dataCandidate.pLevelMin > playerLevel)
                        {
                            continue;
                        }
                        if (dataCandidate.pLevelMax != 0 && dataCandidate.pLevelMax < playerLevel)
                        {
                            continue;
                        }
                        // Skips the row just played, so the same challenge is never picked twice
                        // in a row.
                        if (currentChallenge != null && dataCandidate.assetName == currentChallenge.assetName)
                        {
                            continue;
                        }
                        return dataCandidate;
                    }
                    // Moves to the following week with the same wrap, so weekMax passes visit each
                    // week once.
                    targetedWeek = targetedWeek % weekMax + 1;
                }
                // A lower filtering level admits rows whose pLevelMax is below the real level,
                // while rows needing a higher pLevelMin stay excluded.
                playerLevel--;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Set after a test whose coaster has a completed layout of the right type; EditCoaster and
    /// Reset clear it.
    /// </summary>
    public bool isVerified = false;

    /// <summary>
    /// Values measured on the tested coaster during ValidGoal, kept for display. A check run
    /// without a coaster writes zero or None into its value.
    /// </summary>
    public CoasterTypeEnum currentCoasterType = CoasterTypeEnum.None;
    public int currentInversionCount = 0;
    public int currentDropCount = 0;
    public float currentAirTimeCount = 0;
    public float currentMinSpeed = 0f;
    public float currentMaxSpeed = 0f;
    public float currentAverageSpeed = 0f;
    public float currentMinHeight = 0f;
    public float currentMaxHeight = 0f;
    public float currentAverageHeight = 0f;
    public float currentMinBank = 0f;
    public float currentMaxBank = 0f;
    public float currentAverageBank = 0f;
    public float currentLength = 0f;
    public float currentDuration = 0f;
    public int currentE = 0;
    public int currentI = 0;
    public int currentN = 0;
    public int currentInsertCount = 0;
    public bool currentStationModifier = false;
    public bool currentTrainModifier = false;
    /// <summary>
    /// One measured count per required special slot, matched by index to requiredSpecialAmount.
    /// </summary>
    public int[] currentRequiredSpecialAmount = new int[3];

    /// <summary>
    /// Per-goal results of the last ValidGoal. IsGoalValid is the overall result and turns false as
    /// soon as any single check fails.
    /// </summary>
    public bool IsGoalValid = false;
    public bool IsCoasterTypeValid = false;
    public bool IsMinInversionCountValid = false;
    public bool IsMaxInversionCountValid = false;
    public bool IsMinDropCountValid = false;
    public bool IsMaxDropCountValid = false;
    public bool IsMinAirTimeCountValid = false;
    public bool IsMaxAirTimeCountValid = false;
    public bool IsMinSpeedValid = false;
    public bool IsMaxSpeedValid = false;
    public bool IsMinAverageSpeedValid = false;
    public bool IsMaxAverageSpeedValid = false;
    public bool IsMinHeightValid = false;
    public bool IsMaxHeightValid = false;
    public bool IsMinAverageHeightValid = false;
    public bool IsMaxAverageHeightValid = false;
    public bool IsMinBankValid = false;
    public bool IsMaxBankValid = false;
    public bool IsMinAverageBankValid = false;
    public bool IsMaxAverageBankValid = false;
    public bool IsMinLengthValid = false;
    public bool IsMaxLengthValid = false;
    public bool IsMinDurationValid = false;
    public bool IsMaxDurationValid = false;
    public bool IsMinEValid = false;
    public bool IsMaxEValid = false;
    public bool IsMinIValid = false;
    public bool IsMaxIValid = false;
    public bool IsMinNValid = false;
    public bool IsMaxNValid = false;
    public bool IsMinInsertCountValid = false;
    public bool IsMaxInsertCountValid = false;
    public bool IsStationModifierValid = false;
    public bool IsTrainModifierValid = false;
    /// <summary>
    /// Three slots each, matching the three requiredSpecialId and requiredSpecialAmount entries of
    /// a challenge row.
    /// </summary>
    public bool[] IsRequiredSpecialIdValid = new bool[3];
    public bool[] IsRequiredSpecialAmountValid = new bool[3];

    /// <summary>
    /// Asset names of claimed challenges in claim order; GiveReward adds names without checking for
    /// duplicates.
    /// </summary>
    private List<string> finishedChallenge = new List<string>();

    /// <summary>
    /// An edit invalidates the last test, so isVerified is cleared and views refresh. The tutorial
    /// trigger fires only in the building view, and only for a coaster whose type fits the
    /// challenge (any type when the challenge type is None).
    /// </summary>
    public void EditCoaster()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            isVerified = false;
            RefreshUI();

            if (ViewManager.Instance.IsActiveView(ViewID.CoasterBuildingView))
            {
                CoasterBuildingView cbv = UnityEngine.Object.FindObjectOfType<CoasterBuildingView>();
                if (cbv != null)
                {
                    CoasterBrick coasterBrick = cbv.entity.construction.GetBrick<CoasterBrick>();
                    if (coasterBrick != null)
                    {
                        if (currentChallenge.coasterType == CoasterTypeEnum.None || coasterBrick.baseCoasterData.GetCoasterType() == currentChallenge.coasterType)
                        {
                            EventSystem.Dispatch(TutorialEvent.Tutorial, TutorialConstants.TRIGGER_EDIT_COASTER_CHALLENGE);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Retests the coaster only for a challenge that is New, InProgress or Resolved; None and
    /// Claimed are ignored, so a claimed challenge cannot be resolved again.
    /// </summary>
    public void TestCoaster()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            if (currentChallengeState == ChallengeState.New || currentChallengeState == ChallengeState.InProgress || currentChallengeState == ChallengeState.Resolved)
            {
                ValidGoal();
                // A pass moves the state to Resolved and opens the challenge popup. A failure
                // after an earlier pass drops back to InProgress, so an edit can undo a resolution
                // before it is claimed, while a failing New challenge stays New.
                if (IsGoalValid)
                {
                    currentChallengeState = ChallengeState.Resolved;
                    OpenPopup();
                }
                else if (currentChallengeState == ChallengeState.Resolved)
                {
                    currentChallengeState = ChallengeState.InProgress;
                }

                // isVerified follows only the type and completeness check, so a coaster can be
                // verified while other goals still fail.
                if (IsCoasterTypeValid)
                {
                    isVerified = true;
                }
                else
                {
                    isVerified = false;
                }

                // Every test is saved, passing or not, and views then refresh from the updated
                // fields.
                SaveChallenge();
                RefreshUI();

                if (ViewManager.Instance.IsActiveView(ViewID.CoasterBuildingView))
                {
                    CoasterBuildingView cbv = UnityEngine.Object.FindObjectOfType<CoasterBuildingView>();
                    if (cbv != null)
                    {
                        CoasterBrick coasterBrick = cbv.entity.construction.GetBrick<CoasterBrick>();
                        if (coasterBrick != null)
                        {
                            if (currentChallenge.coasterType == CoasterTypeEnum.None || coasterBrick.baseCoasterData.GetCoasterType() == currentChallenge.coasterType)
                            {
                                EventSystem.Dispatch(TutorialEvent.Tutorial, TutorialConstants.TRIGGER_TEST_COASTER_CHALLENGE);
                            }
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Pays out only for a Resolved challenge whose last ValidGoal passed. It does nothing while a
    /// pack or reward ceremony holds its lock, which also blocks a second claim until
    /// DelayedRewards releases the locks.
    /// </summary>
    public void ClaimRewards()
    {
        if (MainHUDView.triggerOpenPackCeremonyLock || MainHUDView.ceremonyLock)
        {
            return;
        }

        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            if (IsGoalValid && currentChallengeState == ChallengeState.Resolved)
            {
                GiveReward();
            }
        }
    }

    /// <summary>
    /// Scans park entities in GetParkEntitiesAsList order and returns the first coaster brick that
    /// has data and fits the challenge type; None accepts any coaster. Returns null when there is
    /// no challenge, park or match.
    /// </summary>
    public CoasterBrick GetCoaster()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null && ParkManager.currentPark)
        {
            List<ParkEntity> allParkEntity = ParkManager.currentPark.GetParkEntitiesAsList();
            for (int i = 0, iLen = allParkEntity.Count; i < iLen; i++)
            {
                ParkEntity parkEntity = allParkEntity[i];
                CoasterBrick coasterBrick = parkEntity.construction.GetBrick<CoasterBrick>();
                if (coasterBrick != null && coasterBrick.baseCoasterData != null)
                {
                    if (currentChallenge.coasterType == CoasterTypeEnum.None || coasterBrick.baseCoasterData.GetCoasterType() == currentChallenge.coasterType)
                    {
                        return coasterBrick;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first coaster card data whose type equals the challenge's coasterType; for a
    /// challenge typed None it looks for data typed None.
    /// </summary>
    public BaseCoasterData GetCoasterData()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            for (int i = 0, iLen = CardDatabase.CoasterDatabase.Count; i < iLen; i++)
            {
                BaseCoasterData coasterData = CardDatabase.CoasterDatabase[i];
                if (coasterData.coasterType == currentChallenge.coasterType)
                {
                    return coasterData;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Sets every goal flag, including all six slot entries, to one value; ValidGoal passes false
    /// so no earlier pass survives a skipped or failed check.
    /// </summary>
    private void SetAllGoalValid(bool value)
    {
        IsGoalValid = value;
        IsCoasterTypeValid = value;
        IsMinInversionCountValid = value;
        IsMaxInversionCountValid = value;
        IsMinDropCountValid = value;
        IsMaxDropCountValid = value;
        IsMinAirTimeCountValid = value;
        IsMaxAirTimeCountValid = value;
        IsMinSpeedValid = value;
        IsMaxSpeedValid = value;
        IsMinAverageSpeedValid = value;
        IsMaxAverageSpeedValid = value;
        IsMinHeightValid = value;
        IsMaxHeightValid = value;
        IsMinAverageHeightValid = value;
        IsMaxAverageHeightValid = value;
        IsMinBankValid = value;
        IsMaxBankValid = value;
        IsMinAverageBankValid = value;
        IsMaxAverageBankValid = value;
        IsMinLengthValid = value;
        IsMaxLengthValid = value;
        IsMinDurationValid = value;
        IsMaxDurationValid = value;
        IsMinEValid = value;
        IsMaxEValid = value;
        IsMinIValid = value;
        IsMaxIValid = value;
        IsMinNValid = value;
        IsMaxNValid = value;
        IsMinInsertCountValid = value;
        IsMaxInsertCountValid = value;
        IsStationModifierValid = value;
        IsTrainModifierValid = value;
        IsRequiredSpecialIdValid[0] = value;
        IsRequiredSpecialIdValid[1] = value;
        IsRequiredSpecialIdValid[2] = value;
        IsRequiredSpecialAmountValid[0] = value;
        IsRequiredSpecialAmountValid[1] = value;
        IsRequiredSpecialAmountValid[2] = value;
    }

    /// <summary>
    /// Gate check for ValidGoal: passes only when the layout is complete and the type matches, with
    /// None accepting any type.
    /// </summary>
    private void ValidCoasterType(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentCoasterType = coasterBrick.baseCoasterData.GetCoasterType();
            IsCoasterTypeValid = (coasterBrick != null && coasterBrick.TrackLayoutParameters.completed
                && (currentChallenge.coasterType == CoasterTypeEnum.None || currentCoasterType == currentChallenge.coasterType));
        }
        else
        {
            currentCoasterType = CoasterTypeEnum.None;
            IsCoasterTypeValid = false;
        }

        if (IsCoasterTypeValid == false)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Each bound check reads one measurement and passes when the bound is 0 (no limit) or the
    /// value respects it inclusively. A failure clears IsGoalValid, but a pass never sets it, and a
    /// null coaster always fails. For example, minInversionCount 3 accepts 3 inversions and rejects
    /// 2.
    /// </summary>
    private void ValidMinInversionCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentInversionCount = coasterBrick.GetNumberOfInversions();
            IsMinInversionCountValid = (currentChallenge.minInversionCount == 0 || !(currentInversionCount < currentChallenge.minInversionCount));
        }
        else
        {
            currentInversionCount = 0;
            IsMinInversionCountValid = false;
        }
        if (IsMinInversionCountValid == false)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Inclusive upper bound: maxInversionCount 5 accepts 5 inversions and rejects 6, and 0
    /// disables the check.
    /// </summary>
    private void ValidMaxInversionCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentInversionCount = coasterBrick.GetNumberOfInversions();
            IsMaxInversionCountValid = (currentChallenge.maxInversionCount == 0 || !(currentInversionCount > currentChallenge.maxInversionCount));
        }
        else
        {
            currentInversionCount = 0;
            IsMaxInversionCountValid = false;
        }
        if (IsMaxInversionCountValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinDropCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            // Drops come from the track layout parameters rather than from the brick itself.
            currentDropCount = coasterBrick.TrackLayoutParameters.drops;
            IsMinDropCountValid = (currentChallenge.minDropCount == 0 || !(currentDropCount < currentChallenge.minDropCount));
        }
        else
        {
            currentDropCount = 0;
            IsMinDropCountValid = false;
        }
        if (IsMinDropCountValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxDropCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentDropCount = coasterBrick.TrackLayoutParameters.drops;
            IsMaxDropCountValid = (currentChallenge.maxDropCount == 0 || !(currentDropCount > currentChallenge.maxDropCount));
        }
        else
        {
            currentDropCount = 0;
            IsMaxDropCountValid = false;
        }
        if (IsMaxDropCountValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinAirTimeCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAirTimeCount = coasterBrick.TrackLayoutParameters.airTime;
            // Float measurements are rounded to the nearest integer before comparing. With
            // minAirTimeCount 4, an airTime of 3.6 rounds to 4 and passes, while 3.4 rounds to 3
            // and fails.
            IsMinAirTimeCountValid = (currentChallenge.minAirTimeCount == 0.0f || Mathf.RoundToInt(currentAirTimeCount) >= currentChallenge.minAirTimeCount);
        }
        else
        {
            currentAirTimeCount = 0.0f;
            IsMinAirTimeCountValid = false;
        }
        if (IsMinAirTimeCountValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxAirTimeCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAirTimeCount = coasterBrick.TrackLayoutParameters.airTime;
            // Same rounding on the upper side: maxAirTimeCount 4 accepts 4.4, which rounds to 4,
            // but rejects 4.6, which rounds to 5.
            IsMaxAirTimeCountValid = (currentChallenge.maxAirTimeCount == 0.0f || Mathf.RoundToInt(currentAirTimeCount) <= currentChallenge.maxAirTimeCount);
        }
        else
        {
            currentAirTimeCount = 0.0f;
            IsMaxAirTimeCountValid = false;
        }
        if (IsMaxAirTimeCountValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinSpeed(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMinSpeed = coasterBrick.TrackLayoutParameters.minSpeed;
            // Uses the slowest point of the ride; minSpeed 50 accepts a measured 49.6 because it
            // rounds to 50.
            IsMinSpeedValid = (currentChallenge.minSpeed == 0.0f || Mathf.RoundToInt(currentMinSpeed) >= currentChallenge.minSpeed);
        }
        else
        {
            currentMinSpeed = 0.0f;
            IsMinSpeedValid = false;
        }
        if (IsMinSpeedValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxSpeed(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMaxSpeed = coasterBrick.TrackLayoutParameters.maxSpeed;
            // Uses the fastest point; maxSpeed 80 rejects a measured 80.7, which rounds to 81.
            IsMaxSpeedValid = (currentChallenge.maxSpeed == 0.0f || Mathf.RoundToInt(currentMaxSpeed) <= currentChallenge.maxSpeed);
        }
        else
        {
            currentMaxSpeed = 0.0f;
            IsMaxSpeedValid = false;
        }
        if (IsMaxSpeedValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinAverageSpeed(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageSpeed = coasterBrick.TrackLayoutParameters.averageSpeed;
            // The average speed is bounded separately from the extreme speeds, so a challenge can
            // limit both.
            IsMinAverageSpeedValid = (currentChallenge.minAverageSpeed == 0.0f || Mathf.RoundToInt(currentAverageSpeed) >= currentChallenge.minAverageSpeed);
        }
        else
        {
            currentAverageSpeed = 0.0f;
            IsMinAverageSpeedValid = false;
        }
        if (IsMinAverageSpeedValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxAverageSpeed(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageSpeed = coasterBrick.TrackLayoutParameters.averageSpeed;
            IsMaxAverageSpeedValid = (currentChallenge.maxAverageSpeed == 0.0f || Mathf.RoundToInt(currentAverageSpeed) <= currentChallenge.maxAverageSpeed);
        }
        else
        {
            currentAverageSpeed = 0.0f;
            IsMaxAverageSpeedValid = false;
        }
        if (IsMaxAverageSpeedValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinHeight(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMinHeight = coasterBrick.TrackLayoutParameters.minHeight;
            // Lowest point of the track, compared after rounding like the other float measures.
            IsMinHeightValid = (currentChallenge.minHeight == 0.0f || Mathf.RoundToInt(currentMinHeight) >= currentChallenge.minHeight);
        }
        else
        {
            currentMinHeight = 0.0f;
            IsMinHeightValid = false;
        }
        if (IsMinHeightValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxHeight(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMaxHeight = coasterBrick.TrackLayoutParameters.maxHeight;
            // Highest point of the track; averages are checked by the next two methods.
            IsMaxHeightValid = (currentChallenge.maxHeight == 0.0f || Mathf.RoundToInt(currentMaxHeight) <= currentChallenge.maxHeight);
        }
        else
        {
            currentMaxHeight = 0.0f;
            IsMaxHeightValid = false;
        }
        if (IsMaxHeightValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinAverageHeight(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageHeight = coasterBrick.TrackLayoutParameters.averageHeight;
            IsMinAverageHeightValid = (currentChallenge.minAverageHeight == 0.0f || Mathf.RoundToInt(currentAverageHeight) >= currentChallenge.minAverageHeight);
        }
        else
        {
            currentAverageHeight = 0.0f;
            IsMinAverageHeightValid = false;
        }
        if (IsMinAverageHeightValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxAverageHeight(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageHeight = coasterBrick.TrackLayoutParameters.averageHeight;
            IsMaxAverageHeightValid = (currentChallenge.maxAverageHeight == 0.0f || Mathf.RoundToInt(currentAverageHeight) <= currentChallenge.maxAverageHeight);
        }
        else
        {
            currentAverageHeight = 0.0f;
            IsMaxAverageHeightValid = false;
        }
        if (IsMaxAverageHeightValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinBank(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMinBank = coasterBrick.TrackLayoutParameters.minBanking;
            // Minimum banking from the layout, rounded before comparing with minBank.
            IsMinBankValid = (currentChallenge.minBank == 0.0f || Mathf.RoundToInt(currentMinBank) >= currentChallenge.minBank);
        }
        else
        {
            currentMinBank = 0.0f;
            IsMinBankValid = false;
        }
        if (IsMinBankValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxBank(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMaxBank = coasterBrick.TrackLayoutParameters.maxBanking;
            // Maximum banking from the layout, rounded before comparing with maxBank.
            IsMaxBankValid = (currentChallenge.maxBank == 0.0f || Mathf.RoundToInt(currentMaxBank) <= currentChallenge.maxBank);
        }
        else
        {
            currentMaxBank = 0.0f;
            IsMaxBankValid = false;
        }
        if (IsMaxBankValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinAverageBank(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageBank = coasterBrick.TrackLayoutParameters.averageBanking;
            // Average banking, bounded from below by minAverageBank.
            IsMinAverageBankValid = (currentChallenge.minAverageBank == 0.0f || Mathf.RoundToInt(currentAverageBank) >= currentChallenge.minAverageBank);
        }
        else
        {
            currentAverageBank = 0.0f;
            IsMinAverageBankValid = false;
        }
        if (IsMinAverageBankValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxAverageBank(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageBank = coasterBrick.TrackLayoutParameters.averageBanking;
            IsMaxAverageBankValid = (currentChallenge.maxAverageBank == 0.0f || Mathf.RoundToInt(currentAverageBank) <= currentChallenge.maxAverageBank);
        }
        else
        {
            currentAverageBank = 0.0f;
            IsMaxAverageBankValid = false;
        }
        if (IsMaxAverageBankValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinLength(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            // Length comes from the first SplineComputer among the entity's children and is
            // rounded up first, so 120.2 counts as 121; the later RoundToInt leaves that integer
            // unchanged.
            int lengthFull = Mathf.CeilToInt(
                (float)coasterBrick.entity.gameObject.GetComponentInChildren<Dreamteck.Splines.SplineComputer>().CalculateLength());
            currentLength = lengthFull;
            IsMinLengthValid = (currentChallenge.minLength == 0.0f || Mathf.RoundToInt(currentLength) >= currentChallenge.minLength);
        }
        else
        {
            currentLength = 0.0f;
            IsMinLengthValid = false;
        }
        if (IsMinLengthValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxLength(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            // Measured the same way for the upper bound, so a spline of 150.1 becomes 151 and
            // fails a maxLength of 150.
            int lengthFull = Mathf.CeilToInt(
                (float)coasterBrick.entity.gameObject.GetComponentInChildren<Dreamteck.Splines.SplineComputer>().CalculateLength());
            currentLength = lengthFull;
            IsMaxLengthValid = (currentChallenge.maxLength == 0.0f || Mathf.RoundToInt(currentLength) <= currentChallenge.maxLength);
        }
        else
        {
            currentLength = 0.0f;
            IsMaxLengthValid = false;
        }
        if (IsMaxLengthValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinDuration(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentDuration = coasterBrick.TrackLayoutParameters.duration;
            // Ride duration from the layout, rounded before comparing with minDuration.
            IsMinDurationValid = (currentChallenge.minDuration == 0.0f || Mathf.RoundToInt(currentDuration) >= currentChallenge.minDuration);
        }
        else
        {
            currentDuration = 0.0f;
            IsMinDurationValid = false;
        }
        if (IsMinDurationValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxDuration(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentDuration = coasterBrick.TrackLayoutParameters.duration;
            // Duration upper bound; maxDuration 60 accepts 60.4 and rejects 60.6.
            IsMaxDurationValid = (currentChallenge.maxDuration == 0.0f || Mathf.RoundToInt(currentDuration) <= currentChallenge.maxDuration);
        }
        else
        {
            currentDuration = 0.0f;
            IsMaxDurationValid = false;
        }
        if (IsMaxDurationValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinE(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            // Excitement, Intensity and Nausea are integers and are compared without rounding.
            currentE = coasterBrick.Excitement;
            IsMinEValid = (currentChallenge.minE == 0 || !(currentE < currentChallenge.minE));
        }
        else
        {
            currentE = 0;
            IsMinEValid = false;
        }
        if (IsMinEValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxE(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentE = coasterBrick.Excitement;
            IsMaxEValid = (currentChallenge.maxE == 0 || !(currentE > currentChallenge.maxE));
        }
        else
        {
            currentE = 0;
            IsMaxEValid = false;
        }
        if (IsMaxEValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinI(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentI = coasterBrick.Intensity;
            IsMinIValid = (currentChallenge.minI == 0 || !(currentI < currentChallenge.minI));
        }
        else
        {
            currentI = 0;
            IsMinIValid = false;
        }
        if (IsMinIValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxI(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentI = coasterBrick.Intensity;
            // Inclusive upper bound on intensity: maxI 7 accepts 7 and rejects 8.
            IsMaxIValid = (currentChallenge.maxI == 0 || !(currentI > currentChallenge.maxI));
        }
        else
        {
            currentI = 0;
            IsMaxIValid = false;
        }
        if (IsMaxIValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinN(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentN = coasterBrick.Nausea;
            IsMinNValid = (currentChallenge.minN == 0 || !(currentN < currentChallenge.minN));
        }
        else
        {
            currentN = 0;
            IsMinNValid = false;
        }
        if (IsMinNValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxN(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentN = coasterBrick.Nausea;
            // Inclusive upper bound on nausea, disabled when maxN is 0.
            IsMaxNValid = (currentChallenge.maxN == 0 || !(currentN > currentChallenge.maxN));
        }
        else
        {
            currentN = 0;
            IsMaxNValid = false;
        }
        if (IsMaxNValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinInsertCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            // Counts every special insert placed on the track, of any kind.
            currentInsertCount = coasterBrick.GetNumberOfSpecialInserts();
            IsMinInsertCountValid = (currentChallenge.minInsertCount == 0 || !(currentInsertCount < currentChallenge.minInsertCount));
        }
        else
        {
            currentInsertCount = 0;
            IsMinInsertCountValid = false;
        }
        if (IsMinInsertCountValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxInsertCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentInsertCount = coasterBrick.GetNumberOfSpecialInserts();
            IsMaxInsertCountValid = (currentChallenge.maxInsertCount == 0 || !(currentInsertCount > currentChallenge.maxInsertCount));
        }
        else
        {
            currentInsertCount = 0;
            IsMaxInsertCountValid = false;
        }
        if (IsMaxInsertCountValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidStationModifier(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            // A station modifier counts as present when the brick returns any station modifier
            // data; a row flag of false means none is required.
            currentStationModifier = (coasterBrick.GetCoasterStationModifierData() != null);
            IsStationModifierValid = (currentChallenge.stationModifier == false || currentStationModifier == true);
        }
        else
        {
            currentStationModifier = false;
            IsStationModifierValid = false;
        }
        if (IsStationModifierValid == false)
        {
            IsGoalValid = false;
        }
    }

    private void ValidTrainModifier(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            // Same presence rule for the train modifier.
            currentTrainModifier = (coasterBrick.GetCoasterTrainModifierData() != null);
            IsTrainModifierValid = (currentChallenge.trainModifier == false || currentTrainModifier == true);
        }
        else
        {
            currentTrainModifier = false;
            IsTrainModifierValid = false;
        }
        if (IsTrainModifierValid == false)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// For each of the three slots, a null or empty id passes at once. Otherwise the card must
    /// exist and be on the coaster: at least one placed insert of that card, or that exact station
    /// or train modifier equipped. Unknown ids and other card kinds fail, and without a coaster a
    /// slot with an id stays failed.
    /// </summary>
    private void ValidRequiredSpecialId(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        for (int i = 0; i < 3; i++)
        {
            IsRequiredSpecialIdValid[i] = (currentChallenge.requiredSpecialId[i] == null || currentChallenge.requiredSpecialId[i] == string.Empty);
            if (coasterBrick != null)
            {
                if (IsRequiredSpecialIdValid[i] == false)
                {
                    if (CardDatabase.AllCardDictionary.ContainsKey(currentChallenge.requiredSpecialId[i]) == true)
                    {
                        BaseCardData cardData = CardDatabase.AllCardDictionary[currentChallenge.requiredSpecialId[i]];
                        if (cardData is CoasterSpecialInsertData)
                        {
                            IsRequiredSpecialIdValid[i] = (coasterBrick.GetSpecialInsertPlacingNumber((CoasterSpecialInsertData)cardData) >= 1);
                        }
                        else if (cardData is CoasterStationModifierData)
                        {
                            IsRequiredSpecialIdValid[i] = (coasterBrick.GetCoasterStationModifierData() == (CoasterStationModifierData)cardData);
                        }
                        else if (cardData is CoasterTrainModifierData)
                        {
                            IsRequiredSpecialIdValid[i] = (coasterBrick.GetCoasterTrainModifierData() == (CoasterTrainModifierData)cardData);
                        }
                        else
                        {
                            IsRequiredSpecialIdValid[i] = false;
                        }
                    }
                    else
                    {
                        IsRequiredSpecialIdValid[i] = false;
                    }
                }
            }
            if (IsRequiredSpecialIdValid[i] == false)
            {
                IsGoalValid = false;
            }
        }
    }

    /// <summary>
    /// A slot passes when its amount is 0 or its id is empty. Otherwise inserts must be placed at
    /// least amount times, while an equipped modifier counts as 1 and passes whatever the amount.
    /// For example, amount 2 with one insert placed measures 1 and fails.
    /// </summary>
    private void ValidRequiredSpecialAmount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        for (int i = 0; i < 3; i++)
        {
            IsRequiredSpecialAmountValid[i] = (currentChallenge.requiredSpecialAmount[i] == 0);
            if (IsRequiredSpecialAmountValid[i] == false)
            {
                IsRequiredSpecialAmountValid[i] = (currentChallenge.requiredSpecialId[i] == null || currentChallenge.requiredSpecialId[i] == string.Empty);
            }
            // When the slot passes early or there is no coaster, currentRequiredSpecialAmount
            // keeps the value from the previous test.
            if (coasterBrick != null)
            {
                if (IsRequiredSpecialAmountValid[i] == false)
                {
                    if (CardDatabase.AllCardDictionary.ContainsKey(currentChallenge.requiredSpecialId[i]) == true)
                    {
                        BaseCardData cardData = CardDatabase.AllCardDictionary[currentChallenge.requiredSpecialId[i]];
                        if (cardData is CoasterSpecialInsertData)
                        {
                            currentRequiredSpecialAmount[i] = coasterBrick.GetSpecialInsertPlacingNumber((CoasterSpecialInsertData)cardData);
                            IsRequiredSpecialAmountValid[i] = (currentRequiredSpecialAmount[i] >= currentChallenge.requiredSpecialAmount[i]);
                        }
                        else if (cardData is CoasterStationModifierData)
                        {
                            if (coasterBrick.GetCoasterStationModifierData() == (CoasterStationModifierData)cardData)
                            {
                                currentRequiredSpecialAmount[i] = 1;
                                IsRequiredSpecialAmountValid[i] = true;
                            }
                            else
                            {
                                currentRequiredSpecialAmount[i] = 0;
                                IsRequiredSpecialAmountValid[i] = false;
                            }
                        }
                        else if (cardData is CoasterTrainModifierData)
                        {
                            if (coasterBrick.GetCoasterTrainModifierData() == (CoasterTrainModifierData)cardData)
                            {
                                currentRequiredSpecialAmount[i] = 1;
                                IsRequiredSpecialAmountValid[i] = true;
                            }
                            else
                            {
                                currentRequiredSpecialAmount[i] = 0;
                                IsRequiredSpecialAmountValid[i] = false;
                            }
                        }
                        else
                        {
                            currentRequiredSpecialAmount[i] = 0;
                            IsRequiredSpecialAmountValid[i] = false;
                        }
                    }
                    else
                    {
                        currentRequiredSpecialAmount[i] = 0;
                        IsRequiredSpecialAmountValid[i] = false;
                    }
                }
            }
            if (IsRequiredSpecialAmountValid[i] == false)
            {
                IsGoalValid = false;
            }
        }
    }

    /// <summary>
    /// Recomputes every goal for the current challenge. All flags start false and stay false when
    /// there is no challenge, when GetDelta is null, or once the ending has passed and delta is
    /// negative. The coaster open in the building view is preferred, and GetCoaster supplies one
    /// otherwise.
    /// </summary>
    public void ValidGoal()
    {
        SetAllGoalValid(false);
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null && GetDelta() is TimeSpan delta && delta.TotalSeconds >= 0)
        {
            CoasterBrick coasterBrick = null;
            CoasterBuildingView cbv = UnityEngine.Object.FindObjectOfType<CoasterBuildingView>();
            if (cbv != null)
            {
                coasterBrick = cbv.entity.construction.GetBrick<CoasterBrick>();
            }
            if (coasterBrick == null)
            {
                coasterBrick = GetCoaster();
            }

            ValidCoasterType(currentChallenge, coasterBrick);
            // A wrong type or an incomplete layout stops here and leaves every other flag false.
            if (IsCoasterTypeValid == false)
            {
                return;
            }

            // Starts as a pass that the checks below can only clear; all of them run, so every
            // flag is filled for display.
            IsGoalValid = true;
            ValidMinInversionCount(currentChallenge, coasterBrick);
            ValidMaxInversionCount(currentChallenge, coasterBrick);
            ValidMinDropCount(currentChallenge, coasterBrick);
            ValidMaxDropCount(currentChallenge, coasterBrick);
            ValidMinAirTimeCount(currentChallenge, coasterBrick);
            ValidMaxAirTimeCount(currentChallenge, coasterBrick);
            ValidMinSpeed(currentChallenge, coasterBrick);
            ValidMaxSpeed(currentChallenge, coasterBrick);
            ValidMinAverageSpeed(currentChallenge, coasterBrick);
            ValidMaxAverageSpeed(currentChallenge, coasterBrick);
            ValidMinHeight(currentChallenge, coasterBrick);
            ValidMaxHeight(currentChallenge, coasterBrick);
            ValidMinAverageHeight(currentChallenge, coasterBrick);
            ValidMaxAverageHeight(currentChallenge, coasterBrick);
            ValidMinBank(currentChallenge, coasterBrick);
            ValidMaxBank(currentChallenge, coasterBrick);
            ValidMinAverageBank(currentChallenge, coasterBrick);
            ValidMaxAverageBank(currentChallenge, coasterBrick);
            ValidMinLength(currentChallenge, coasterBrick);
            ValidMaxLength(currentChallenge, coasterBrick);
            ValidMinDuration(currentChallenge, coasterBrick);
            ValidMaxDuration(currentChallenge, coasterBrick);
            ValidMinE(currentChallenge, coasterBrick);
            ValidMaxE(currentChallenge, coasterBrick);
            ValidMinI(currentChallenge, coasterBrick);
            ValidMaxI(currentChallenge, coasterBrick);
            ValidMinN(currentChallenge, coasterBrick);
            ValidMaxN(currentChallenge, coasterBrick);
            ValidMinInsertCount(currentChallenge, coasterBrick);
            ValidMaxInsertCount(currentChallenge, coasterBrick);
            ValidStationModifier(currentChallenge, coasterBrick);
            ValidTrainModifier(currentChallenge, coasterBrick);
            ValidRequiredSpecialId(currentChallenge, coasterBrick);
            ValidRequiredSpecialAmount(currentChallenge, coasterBrick);
        }
    }

    /// <summary>
    /// Both HUD ceremony locks are set before the reward coroutine starts. The claim is recorded,
    /// set to Claimed and saved right away, so the state is stored while rewards are still playing.
    /// It then refreshes the mission badge and sends analytics with the asset name and player
    /// level.
    /// </summary>
    private void GiveReward()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            MainHUDView.triggerOpenPackCeremonyLock = true;
            MainHUDView.ceremonyLock = true;
            CoroutineRunner.RunCoroutine(DelayedRewards(currentChallenge));
            finishedChallenge.Add(currentChallenge.assetName);
            currentChallengeState = ChallengeState.Claimed;
            SaveChallenge();
            RefreshUI();
            Mission mission = Mission.Instance;
            if (mission)
            {
                mission.RefreshRedBadge();
            }
			
            AnalyticsWrapper.SendEvent(
                AnalyticsConstants.CoasterChallengeEventName,
                new Dictionary<string, object>
                {
                    {"coasterChallengeID", currentChallenge.assetName},
                    {"coasterChallengePlayerLevel", Account.Instance.PlayerLevel},
                });
            AnalyticsWrapper.SendTapjoyEvent("ChallengeCompleted", "ChallengeId", currentChallenge.assetName);
        }
    }

    /// <summary>
    /// When the building view is open, it first confirms the build and opens the mission bubble on
    /// the challenge tab, waiting a frame after each step. Rewards then play in order (pack,
    /// tickets, coins, XP), and both ceremony locks are released at the end.
    /// </summary>
    private IEnumerator DelayedRewards(ChallengeTable currentChallenge)
    {
        CoasterBuildingView coasterBuildingView = UnityEngine.Object.FindObjectOfType<CoasterBuildingView>();
        if (coasterBuildingView != null)
        {
            coasterBuildingView.ValidateButtonPressed(true);
            yield return null;
            MissionManager.Instance.OpenCloseBubble();
            MissionBubble.SelectMissionPrefabTab((int)MissionManager.MissionPrefab.CHALLENGE);
            yield return null;
        }

        #region Pack
        string cardPackId = currentChallenge.cardPack;
        // A null or empty pack id, or an id with no pack data, skips the pack and goes straight to
        // currencies.
        if (cardPackId != null && cardPackId != string.Empty)
        {
            CardPack packData = CardPack.GetCardPackOfPackId(cardPackId);
            if (packData != null)
            {
                CardPack pack = new CardPack();
                pack.Generate(packData);
                EventSystem.Dispatch(UIEvent.OpenPackPressed, new object[] { pack, false });
                // Yields each frame until triggerOpenPackCeremonyLock reads false; GiveReward set
                // it true before this coroutine began, so the later rewards wait for the pack.
                while (MainHUDView.triggerOpenPackCeremonyLock)
                {
                    yield return null;
                }
            }
        }
        #endregion

        #region Tickets
        if (currentChallenge != null && currentChallenge.tickets > 0)
        {
            // The balances before and after the credit go to the ceremony; 10 tickets added to 25
            // pass 25 and 35.
            int lastHardCurrency = Wallet.Instance.HardCurrency;
            Wallet.Instance.AddHardCurrency(currentChallenge.tickets, true);
            StartTicketCeremony(lastHardCurrency, Wallet.Instance.HardCurrency);
        }
        #endregion

        #region Coins
        if (currentChallenge != null && currentChallenge.coins > 0)
        {
            // Coins follow the same before-and-after pattern with float balances.
            float lastSoftCurrency = Wallet.Instance.SoftCurrency;
            Wallet.Instance.AddSoftCurrency(currentChallenge.coins);
            StartCoinCeremony(lastSoftCurrency, Wallet.Instance.SoftCurrency);
        }
        #endregion

        #region Xp
        if (currentChallenge != null && currentChallenge.rewardXp > 0)
        {
            Account.Instance.AddXP(currentChallenge.rewardXp);
            StartXpCeremony();
        }
        #endregion

        MainHUDView.triggerOpenPackCeremonyLock = false;
        MainHUDView.ceremonyLock = false;
    }

    /// <summary>
    /// Raises OnTrigger with this manager as sender and does nothing without subscribers.
    /// </summary>
    private void Trigger(CustomEventArgs e)
    {
        if (onTrigger != null)
        {
            onTrigger(this, e);
        }
    }

    private void StartXpCeremony()
    {
        MissionManager.Instance.StartXpCeremony(0);
    }

    private void StartCoinCeremony(float lastSoftCurrency, float newSoftCurrency)
    {
        MissionManager.Instance.StartCoinCeremony(0, lastSoftCurrency, newSoftCurrency);
    }

    private void StartTicketCeremony(int lastHardCurrency, int newHardCurrency)
    {
        MissionManager.Instance.StartTicketCeremony(0, lastHardCurrency, newHardCurrency);
    }

    /// <summary>
    /// Asks subscribed views to redraw from the public fields; the parameters are null.
    /// </summary>
    private void RefreshUI()
    {
        Trigger(new CustomEventArgs(ChallengeViewCommand.RefreshUI, null));
    }

    /// <summary>
    /// Clears the ending, state, goal flags and isVerified, but keeps currentChallengeId, the
    /// claimed list and the measured values.
    /// </summary>
    public void Reset()
    {
        currentChallengeEnding = null;
        currentChallengeState = ChallengeState.None;
        SetAllGoalValid(false);
        isVerified = false;
    }

    /// <summary>
    /// Called each minute by Update. An inactive feature resets a running challenge and returns
    /// without saving. Otherwise a missing challenge, or one with no ending or a passed ending, is
    /// replaced, and only then are the state saved and the UI refreshed.
    /// </summary>
    public void RefreshChallenge()
    {
        bool hasToRefreshUI = false;
        if (challengeParameters != null && challengeParameters.isActive == false)
        {
            if (currentChallengeState != ChallengeState.None)
            {
                Reset();
                hasToRefreshUI = true;
            }
            return;
        }

        ChallengeTable currentChallenge = GetCurrentChallenge();
        // A null delta, from a missing ending or time, counts as ended just like zero or negative
        // time left.
        if (currentChallenge != null && (!(GetDelta() is TimeSpan delta) || delta.TotalSeconds <= 0))
        {
            GenerateChallenge();
            hasToRefreshUI = true;
        }
        else if (currentChallenge == null)
        {
            GenerateChallenge();
            hasToRefreshUI = true;
        }
        if (hasToRefreshUI)
        {
            SaveChallenge();
            RefreshUI();
        }
    }

    /// <summary>
    /// After Reset, it needs active parameters, a candidate and a computable ending. If any of them
    /// is missing the state stays None with the old id and no ending, so the next refresh tries
    /// again.
    /// </summary>
    private void GenerateChallenge()
    {
        Reset();
        if (challengeParameters != null && challengeParameters.isActive)
        {
            ChallengeTable nextChallenge = GetNextChallenge();
            if (nextChallenge != null && GetNextChallengeEnding() is DateTime nextEnd)
            {
                currentChallengeEnding = nextEnd;
                currentChallengeId = nextChallenge.assetName;
                currentChallengeState = ChallengeState.New;
				
                // Each notification is cancelled by its id before rescheduling, so only one of
                // each kind is pending. The ending reminder fires pushNote hours before the end;
                // pushNote 24 fires it a day early.
                NotificationsManager.Instance.CancelNotification(CHALLENGE_ENDING_HASH);
                NotificationsManager.Instance.ScheduleNotification(currentChallengeEnding.Value.AddHours(-challengeParameters.pushNote), Localization.Instance.GetLocalizedString(CHALLENGE_ENDING), CHALLENGE_ENDING_HASH);
                
                NotificationsManager.Instance.CancelNotification(CHALLENGE_START_HASH);
                // The start notice is scheduled at the ending itself, the moment RefreshChallenge
                // will next generate a challenge.
                NotificationsManager.Instance.ScheduleNotification(currentChallengeEnding.Value, Localization.Instance.GetLocalizedString(CHALLENGE_START), CHALLENGE_START_HASH);
                // Broadcast with no payload to listeners of new challenges.
                EventSystem.Dispatch(UIEvent.StartNewChallenge, null);
            }
        }
    }
    /// <summary>
    /// Next startingDay at startingHour after the current hour. With startingDay 1 (Monday) and
    /// startingHour 10, Wednesday 14:35 becomes 14:00, then 15:00, then +19 h to Thursday 10:00,
    /// then +4 days to Monday 10:00. Returns null without parameters or a time.
    /// </summary>
    private static DateTime? GetNextChallengeEnding()
    {
        if (challengeParameters != null && TimeManager.Instance.GetDateTime() is DateTime dateTime)
        {
            DayOfWeek day = (DayOfWeek)challengeParameters.startingDay;
            int hour = challengeParameters.startingHour;
            DateTime nextDay = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
            // The extra hour moves the result past the current hour: Monday 10:20 yields the
            // following Monday, while Monday 9:59 yields 10:00 that same day.
            nextDay = nextDay.AddHours(1);
            // Adding 24 before the modulo keeps the hour shift between 0 and 23.
            nextDay = nextDay.AddHours((hour - nextDay.Hour + 24) % 24);
            // Adding 7 before the modulo keeps the day shift between 0 and 6.
            nextDay = nextDay.AddDays(((int)day - (int)nextDay.DayOfWeek + 7) % 7);
            return nextDay;
        }
        return null;
    }

    /// <summary>
    /// Time left until the ending, negative once it has passed, and null without an ending or
    /// without a time from TimeManager.
    /// </summary>
    public TimeSpan? GetDelta()
    {
        TimeSpan? delta = null;
        if (currentChallengeEnding != null && TimeManager.Instance.GetDateTime() is DateTime now)
        {
            delta = currentChallengeEnding.Value.Subtract(now);
        }
        return delta;
    }

    /// <summary>
    /// Moves a New challenge to InProgress and saves, but leaves it New while the challenge
    /// notification popup is still pending.
    /// </summary>
    public void SetInProgress()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null && CurrentChallengeState == ChallengeState.New && PlayerNotificationPopupManager.needShowChallengePopup == false)
        {
            currentChallengeState = ChallengeState.InProgress;
            SaveChallenge();
        }
    }

    /// <summary>
    /// Opens the challenge tab of the mission popup; TestCoaster calls it when the goals pass.
    /// </summary>
    public void OpenPopup()
    {
        MissionManager.Instance.OpenPopup((int)MissionManager.MissionPopup.CHALLENGE);
    }

    #endregion
}
