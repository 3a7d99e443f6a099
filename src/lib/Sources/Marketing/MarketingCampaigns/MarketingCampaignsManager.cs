/*
 * Runs two timed boosts for the park, a marketing campaign (Free from a reward video, or Paid) and
 * a peep train, and turns them into peep and coin bonuses. The lazily created singleton needs Load
 * first: Load reads the tuning data, subscribes to completed marketing videos, restores saved
 * state and unlocks saving, and any save before then closes the game. Starting or stopping a boost
 * goes through property setters, which stamp the start time, archive the window that just ended
 * and persist. A coroutine then eases the displayed peep bonus toward the new total. Polling the
 * remaining-time methods ends expired boosts. GetBoostedCashFlow uses the live and last-ended
 * windows to split elapsed time into regular and boosted earnings.
 */
using Copper.Utils;
using System;
using System.Collections;
using Evrivik.RCTM.Analytic;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Achievements;

public class MarketingCampaignsManager
{
    public static readonly string MarketingPeepsBonusToken = "view__marketing_hud__peeps_bonus";
    public static readonly string MarketingTimerToken = "view__main_hud__free_pack__counter_message";
    /// <summary>
    /// Seconds of summed frame time between peep-count achievement and mission checks while the
    /// peep bonus rises; it is compared against sums of Time.deltaTime in the lerp coroutine.
    /// </summary>
    private const float TIME_TO_CHECK_MISSION_ACHIEVEMENT_COMPLETION = 5;

    #region LERPED BONUS VALUES
    /// <summary>
    /// Length in seconds of one peep-bonus ease, taken from the HUDLerping timeToLerp value in
    /// InitializePeepBonusValues. If it is zero or less, the lerp loop never runs and only the
    /// finish event fires.
    /// </summary>
    private float LERPING_BONUS_PEEP_AMOUNT;
    #endregion

    /// <summary>
    /// Dispose clears this field, so the next Instance access builds a fresh, unloaded manager that
    /// needs Load again.
    /// </summary>
    private static MarketingCampaignsManager instance = null;

    private MarketingBonusData marketingData;

    #region MARKETING CAMPAIGN
    /// <summary>
    /// None means no campaign runs. While the state is Free or Paid, marketingCampaignStartDateTime
    /// and currentCampaignTotalTime hold that campaign's window.
    /// </summary>
    private MarketingCampaignState currentMarketingState;
    private DateTime? marketingCampaignStartDateTime;
    private TimeSpan? currentCampaignTotalTime;

    /// <summary>
    /// Snapshot of the most recently ended campaign. The CurrentMarketingState setter fills it on
    /// the switch to None, and GetBoostedCashFlow reads it to credit boost earned before the end.
    /// LoadMarketingCampaign does not restore it.
    /// </summary>
    private MarketingCampaignState lastMarketingState;
    private DateTime? lastMarketingCampaignStartDateTime;
    private DateTime? lastMarketingCampaignEndDateTime;
    #endregion

    #region TRAIN STATION
    private PeepTrainBoostData peepTrainBoostData;
    /// <summary>
    /// True while the peep train boost is active; trainStationStartDateTime and
    /// currentTrainStationTotalTime are set only while it is true.
    /// </summary>
    private bool isTrainStationSent = false;
    private DateTime? trainStationStartDateTime;
    private TimeSpan? currentTrainStationTotalTime;

    /// <summary>
    /// Window of the last finished train boost, kept the same way as the campaign snapshot for
    /// GetBoostedCashFlow.
    /// </summary>
    private DateTime? lastTrainStationStartDateTime;
    private DateTime? lastTrainStationEndDateTime;
    #endregion

    #region PEEP BONUS LERPING
    /// <summary>
    /// Lerp state. targetOverallPeepBonus is the summed boost being eased toward, currentPeepBonus
    /// the value shown now, and peepBonusBeforeLerp the start value. currentTimeIntoLerp counts
    /// elapsed seconds, and the coroutine field is non-null only while an ease runs.
    /// </summary>
    private float targetOverallPeepBonus;
    private float currentPeepBonus;
    private float peepBonusBeforeLerp;
    private IEnumerator peepBonusLerpingCoroutine = null;
    private float currentTimeIntoLerp = 0;
    #endregion
    
    /// <summary>
    /// Seconds since the last mission and achievement check; it is reset whenever a new ease
    /// starts.
    /// </summary>
    private float currentTimeToCheckAchievementAndMissions;

    /// <summary>
    /// Set by LoadMarketingCampaign. While it is false, SaveAccount closes the game instead of
    /// writing, so any state change before Load ends the session.
    /// </summary>
    private bool isSaveLoaded = false;
    private bool hasReceivedFirstHeart = false;

    private MarketingCampaignsManager()
    {

    }

    public static MarketingCampaignsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MarketingCampaignsManager();
            }
            return instance;
        }
    }

    private static readonly string PushNoteMarketing = "pushnotes__marketing";
    private static readonly string PushNotePeepTrain = "pushnotes__peep_train";
    /// <summary>
    /// Hash IDs for the two notification kinds. The matching ID is cancelled before each schedule,
    /// so a new notification replaces the earlier one of that kind.
    /// </summary>
    private static readonly int PushNoteMarketingHash = PushNoteMarketing.GetHashCode();
    private static readonly int PushNotePeepTrainHash = PushNotePeepTrain.GetHashCode();

    #region Peep bonus

    private void InitializePeepBonusValues()
    {
        LERPING_BONUS_PEEP_AMOUNT = Evrivik.RCTM.Social.GameDataManager.GetInstanceFromDatabase<HUDLerpingData>("HUDLerping").timeToLerp;
        targetOverallPeepBonus = GetOverallTargetPeepsBoost();
        // Starting the displayed bonus at the target shows a restored boost at full value after
        // load, with no ease.
        currentPeepBonus = targetOverallPeepBonus;
        peepBonusBeforeLerp = 0;
        currentTimeIntoLerp = 0;
        peepBonusLerpingCoroutine = null;
    }

    #endregion

    #region Properties

    public MarketingCampaignState CurrentMarketingState
    {
        get { return currentMarketingState; }
        // Each change persists at once through SaveAccount. Switching to None moves the running
        // campaign into the last-campaign snapshot with end = start + total minutes, so a start
        // time and duration must exist; for example, a start at 14:00 with a 90-minute campaign
        // stores 15:30. Any other value restarts the window at the current time with the length
        // from GetCampaignTime.
        private set
        {
            MarketingCampaignState previousMarketingState = currentMarketingState;
            currentMarketingState = value;

            if (currentMarketingState == MarketingCampaignState.None)
            {
                lastMarketingState = previousMarketingState;
                lastMarketingCampaignStartDateTime = marketingCampaignStartDateTime;
                lastMarketingCampaignEndDateTime = lastMarketingCampaignStartDateTime.Value.AddMinutes(currentCampaignTotalTime.Value.TotalMinutes);

                marketingCampaignStartDateTime = null;
                currentCampaignTotalTime = null;
            }
            else
            {
                marketingCampaignStartDateTime = TimeManager.Instance.GetDateTime();
                currentCampaignTotalTime = ConvertMinutesToTimeSpan(GetCampaignTime(currentMarketingState));
            }

            SaveAccount();
        }
    }

    public DateTime? MarketingCampaignStartDateTime
    {
        get { return marketingCampaignStartDateTime; }
    }

    public int GetLevelToUnlockMarketing
    {
        get
        {
            // Returns 0 until Load has fetched the marketing data; the two train unlock getters
            // below behave the same with the train data.
            return marketingData == null ? 0 : marketingData.levelUnlock;
        }
    }

    public PeepTrainBoostData PeepTrainBoostData
    {
        get{ return peepTrainBoostData;}
    }

    public bool IsTrainStationSent
    {
        get { return isTrainStationSent; }
        // Works like the campaign setter. False archives the running boost into the last-train
        // fields, and true stamps the start now. boostDuration is multiplied by 60 before the
        // minutes conversion, so a boostDuration of 2 gives a 120-minute window. Every assignment
        // saves.
        private set
        {
            isTrainStationSent = value;

            if (!isTrainStationSent)
            {
                lastTrainStationStartDateTime = trainStationStartDateTime;
                lastTrainStationEndDateTime = lastTrainStationStartDateTime.Value.AddMinutes(currentTrainStationTotalTime.Value.TotalMinutes);

                trainStationStartDateTime = null;
                currentTrainStationTotalTime = null;
            }
            else
            {
                trainStationStartDateTime = TimeManager.Instance.GetDateTime();
                currentTrainStationTotalTime = ConvertMinutesToTimeSpan(peepTrainBoostData.boostDuration * 60);
            }

            SaveAccount();
        }
    }

    public DateTime? TrainStationStartDateTime
    {
        get { return trainStationStartDateTime; }
    }

    public int GetLevelToUnlockHeartCurrency
    {
        get
        {
            return peepTrainBoostData == null ? 0 : peepTrainBoostData.heartUnlock;
        }
    }

    public int GetLevelToUnlockTrainStation
    {
        get
        {
            return peepTrainBoostData == null ? 0 : peepTrainBoostData.levelUnlock;
        }
    }

    public bool HasReceivedFirstHeart
    {
        get { return hasReceivedFirstHeart; }
        // Each assignment persists at once, so it also needs Load to have run.
        set { hasReceivedFirstHeart = value; SaveAccount(); }
    }

    #endregion

    #region Loading / Saving
    
    /// <summary>
    /// Order matters here. The tuning data must be present before LoadMarketingCampaign, which
    /// rebuilds restored durations from it, and before InitializePeepBonusValues sums the boosts.
    /// Data is fetched only when absent, so a repeated Load keeps what it already has.
    /// </summary>
    public void Load()
    {
        if (marketingData == null)
        {
            marketingData = SimulationParameters.GetMarketingBonusValue();
        }

        if (peepTrainBoostData == null)
        {
            peepTrainBoostData = SimulationParameters.GetPeepTrainBoostValue();
        }

        RewardVideosBehaviour.Instance.OnMarketingVideoCompleted += OnMarketingVideoCompleted;

        LoadMarketingCampaign();

        InitializePeepBonusValues();
    }

    /// <summary>
    /// Writes this manager through SaveData as MarketingCampaignSaveData. Before
    /// LoadMarketingCampaign sets isSaveLoaded, it shows the localized error and closes the game
    /// instead.
    /// </summary>
    public void SaveAccount()
    {
        if (!isSaveLoaded)
        {
            ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "MarketingCampaignsManager:SaveAccount");
            return;
        }

        SaveData<MarketingCampaignsManager, MarketingCampaignSaveData>.CreateSaveDataObject(this).Save();
    }

    /// <summary>
    /// Unsubscribes from reward videos and drops the singleton reference, so Instance creates a new
    /// manager afterwards.
    /// </summary>
    public void Dispose()
    {
        RewardVideosBehaviour.Instance.OnMarketingVideoCompleted -= OnMarketingVideoCompleted;
        marketingData = null;

        instance = null;
    }

    #endregion

    #region Manage State

    /// <summary>
    /// Returns false and changes nothing when a campaign is already active. Otherwise the setter
    /// stamps and saves the window, and analytics records the kind (any type other than Free is
    /// reported as TicketCampaign). The peep target is then updated, listeners are told, and a
    /// notification is scheduled for the campaign's end.
    /// </summary>
    public bool StartMarketingCampaign(MarketingCampaignState type)
    {
        if (currentMarketingState != MarketingCampaignState.None)
        {
            return false;
        }

        CurrentMarketingState = type;

        var eventName = AnalyticsConstants.MarketingCampaignEventName;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("marketingType", type == MarketingCampaignState.Free ? "VideoAdCampaign" : "TicketCampaign");
        parameters.Add("marketingPlayerLevel", Account.Instance.PlayerLevel);
        AnalyticsWrapper.SendEvent(eventName, parameters);

        UpdateTargetOverallPeepsBoost();

        EventSystem.Dispatch(CampaignBoostEvents.OnMarketingCampaignStateChanged, type);

        if (currentCampaignTotalTime != null)
        {
            // The wait time is the full campaign length because the campaign has just started.
            NotificationsManager.Instance.CancelNotification(PushNoteMarketingHash);

            DateTime? scheduledCampaignNotificationDateTime = TimeManager.Instance
                .GetDateTimeForWaitTime((float)currentCampaignTotalTime.Value.TotalMinutes);

            NotificationsManager.Instance.ScheduleNotification
                (
                scheduledCampaignNotificationDateTime.Value,
                Localization.Instance.GetLocalizedString(PushNoteMarketing),
                PushNoteMarketingHash
                );
        }
        return true;
    }

    /// <summary>
    /// The setter archives the window into the last-campaign fields before the peep target eases
    /// back down, so GetBoostedCashFlow can still credit the ended campaign.
    /// </summary>
    public void StopCurrentMarketingCampaign()
    {
        CurrentMarketingState = MarketingCampaignState.None;

        UpdateTargetOverallPeepsBoost();

        EventSystem.Dispatch(CampaignBoostEvents.OnMarketingCampaignStateChanged, MarketingCampaignState.None);
    }

    /// <summary>
    /// Same flow as StartMarketingCampaign for the peep train: returns false if the train already
    /// runs, otherwise starts it, updates the target, notifies listeners, logs level and remaining
    /// heart currency, and schedules the end notification.
    /// </summary>
    public bool StartTrainStationCampaign()
    {
        if (isTrainStationSent)
        {
            return false;
        }

        IsTrainStationSent = true;

        UpdateTargetOverallPeepsBoost();

        EventSystem.Dispatch(CampaignBoostEvents.OnTrainStationCampaignStarted);

        var eventName = AnalyticsConstants.PeepTrainEventName;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("trainPlayerLevel", Account.Instance.PlayerLevel);
        parameters.Add("trainRemainingHearts", Wallet.Instance.HeartCurrency);
        AnalyticsWrapper.SendEvent(eventName, parameters);

        if (currentTrainStationTotalTime != null)
        {
            NotificationsManager.Instance.CancelNotification(PushNotePeepTrainHash);

            DateTime? scheduledCampaignNotificationDateTime = TimeManager.Instance
                .GetDateTimeForWaitTime((float)currentTrainStationTotalTime.Value.TotalMinutes);

            NotificationsManager.Instance.ScheduleNotification
                (
                scheduledCampaignNotificationDateTime.Value,
                Localization.Instance.GetLocalizedString(PushNotePeepTrain),
                PushNotePeepTrainHash
                );
        }

        return true;
    }

    public void StopCurrentTrainStationCampaign()
    {
        IsTrainStationSent = false;

        UpdateTargetOverallPeepsBoost();
        EventSystem.Dispatch(CampaignBoostEvents.OnTrainStationCampaignStopped);
    }

    #endregion

    #region Load Campaign

    /// <summary>
    /// Fields are assigned directly rather than through the setters, so loading neither saves nor
    /// touches the last-boost snapshots. The saved start time is kept, so time spent away counts
    /// against the boost.
    /// </summary>
    private void LoadMarketingCampaign()
    {
        // Set first, so that the ForceSave path and every later save are allowed.
        isSaveLoaded = true;

        MarketingCampaignSaveData saveData = SaveData<MarketingCampaignsManager, MarketingCampaignSaveData>.LoadSaveData();

        // With no saved data, a fresh save object is written and all fields keep their defaults,
        // so no boost is active.
        if (saveData == null)
        {            
            saveData = new MarketingCampaignSaveData();
            saveData.ForceSave();
            return;
        }

        currentMarketingState = saveData.currentMarketingCampaign;

        if (currentMarketingState != MarketingCampaignState.None)
        {
            marketingCampaignStartDateTime = JsonUtilityX.String2DateTime(saveData.marketingCampaignStartDateTime);
            // The duration is recomputed from the current tuning data rather than read from the
            // save.
            currentCampaignTotalTime = ConvertMinutesToTimeSpan(GetCampaignTime(currentMarketingState));
        }

        isTrainStationSent = saveData.isTrainStationCampaignOn;

        if (isTrainStationSent)
        {
            trainStationStartDateTime = JsonUtilityX.String2DateTime(saveData.trainStationStartDateTime);
            currentTrainStationTotalTime = ConvertMinutesToTimeSpan(peepTrainBoostData.boostDuration * 60);
        }

        hasReceivedFirstHeart = saveData.hasReceivedFirstHeart;
    }

    /// <summary>
    /// Returns null when TimeManager has no current time, a zero span when no campaign runs, and
    /// otherwise end minus now. The call also ends an expired campaign, so polling it is what stops
    /// campaigns.
    /// </summary>
    public TimeSpan? GetNextMarketingCampaignTime()
    {
        TimeSpan? timeLeft = null;

        DateTime? currentDateTime = TimeManager.Instance.GetDateTime();

        if (currentDateTime != null)
        {
            if (marketingCampaignStartDateTime != null)
            {
                DateTime campaignEndDate = marketingCampaignStartDateTime.Value.AddHours(currentCampaignTotalTime.Value.TotalHours);

                timeLeft = campaignEndDate.Subtract(currentDateTime.Value);

                // A remaining time longer than the whole duration means now is before the stored
                // start, so the start moves to now. Example: a 60-minute campaign started at 10:00
                // and read at 9:30 shows 90 minutes left, so it restarts and shows 60. This new
                // start is not saved here.
                if (timeLeft.Value.TotalMinutes > currentCampaignTotalTime.Value.TotalMinutes)
                {
                    marketingCampaignStartDateTime = TimeManager.Instance.GetDateTime();
                    timeLeft = marketingCampaignStartDateTime.Value.AddHours(currentCampaignTotalTime.Value.TotalHours).Subtract(currentDateTime.Value);
                }

                // The campaign is stopped, but the non-positive span is still returned to the
                // caller.
                if (timeLeft.Value.TotalMinutes <= 0)
                {
                    StopCurrentMarketingCampaign();
                }
            }
            else
            {
                timeLeft = new TimeSpan();
            }
        }

        return timeLeft;
    }

    /// <summary>
    /// Same logic as GetNextMarketingCampaignTime, applied to the train boost window.
    /// </summary>
    public TimeSpan? GetNextTrainStationCampaignTime()
    {
        TimeSpan? timeLeft = null;

        DateTime? currentDateTime = TimeManager.Instance.GetDateTime();

        if (currentDateTime != null)
        {
            if (trainStationStartDateTime != null)
            {
                DateTime campaignEndDate = trainStationStartDateTime.Value.AddHours(currentTrainStationTotalTime.Value.TotalHours);

                timeLeft = campaignEndDate.Subtract(currentDateTime.Value);

                if (timeLeft.Value.TotalMinutes > currentTrainStationTotalTime.Value.TotalMinutes)
                {
                    trainStationStartDateTime = TimeManager.Instance.GetDateTime();
                    timeLeft = trainStationStartDateTime.Value.AddHours(currentTrainStationTotalTime.Value.TotalHours).Subtract(currentDateTime.Value);
                }

                if (timeLeft.Value.TotalMinutes <= 0)
                {
                    StopCurrentTrainStationCampaign();
                }
            }
            else
            {
                timeLeft = new TimeSpan();
            }
        }

        return timeLeft;
    }

    public TimeSpan ConvertMinutesToTimeSpan(double minutes)
    {
        return TimeSpan.FromMinutes(minutes);
    }

    /// <summary>
    /// Campaign-only bonus from the tuning data. It reads marketingData without a null check, so
    /// Load must have run for Free or Paid states.
    /// </summary>
    public float GetCurrentMarketingCampaignPeepBonus()
    {
        switch (currentMarketingState)
        {
            case MarketingCampaignState.Free:
                return marketingData.freePeepBoost;

            case MarketingCampaignState.Paid:
                return marketingData.paidPeepBoost;

            case MarketingCampaignState.None:
            default:
                return 0;
        }
    }

    /// <summary>
    /// Returns the eased value, which trails the target while a lerp runs.
    /// </summary>
    public float GetCurrentPeepsBoost()
    {
        return currentPeepBonus;
    }

    /// <summary>
    /// Adds the active campaign's peep boost to the train's, when the train runs and is included.
    /// Example: a free boost of 0.2 plus a train boost of 0.1 gives 0.3. Missing tuning data counts
    /// as zero.
    /// </summary>
    public float GetOverallTargetPeepsBoost(bool includeTrainStation = true)
    {
        float result = 0;
        if (marketingData != null)
        {
            switch (currentMarketingState)
            {
                case MarketingCampaignState.Free:
                    result += marketingData.freePeepBoost;
                    break;

                case MarketingCampaignState.Paid:
                    result += marketingData.paidPeepBoost;
                    break;
            }
        }

        if (includeTrainStation && peepTrainBoostData != null && isTrainStationSent == true)
        {
            result += peepTrainBoostData.peepBoost;
        }

        return result;
    }

    /// <summary>
    /// True only while an ease is in progress and heading upward.
    /// </summary>
    public bool PeepBonusIsGoingUp()
    {
        if((object)peepBonusLerpingCoroutine == null)
            return false;

        return targetOverallPeepBonus > currentPeepBonus;
    }

    /// <summary>
    /// Does nothing when the new total equals the current target. A fresh ease starts from the old
    /// target at time zero. A running ease restarts from the value shown now with its elapsed time
    /// halved: 0.6 s into a 1 s ease resumes at 0.3 s, leaving 0.7 s to the new target.
    /// </summary>
    private void UpdateTargetOverallPeepsBoost()
    {
        float newOverallPeepBonus = GetOverallTargetPeepsBoost();

        if (targetOverallPeepBonus != newOverallPeepBonus)
        {
            if ((object)peepBonusLerpingCoroutine == null)
            {
                currentTimeIntoLerp = 0;
                peepBonusBeforeLerp = targetOverallPeepBonus;
            }
            else
            {
                CoroutineRunner.StopCoroutine(LerpCurrentPeepBonusToTarget());
                peepBonusLerpingCoroutine = null;
                currentTimeIntoLerp *= 0.5f;
                peepBonusBeforeLerp = currentPeepBonus;
            }

            targetOverallPeepBonus = newOverallPeepBonus;

            // The field is set before RunCoroutine so that PeepBonusIsGoingUp, called when the
            // coroutine starts, sees an ease in progress and compares against the new target.
            peepBonusLerpingCoroutine = LerpCurrentPeepBonusToTarget();
            currentTimeToCheckAchievementAndMissions = 0;
            CoroutineRunner.RunCoroutine(peepBonusLerpingCoroutine);
        }
    }

    /// <summary>
    /// Each frame sets the shown bonus from the lerp fraction, then advances time by
    /// Time.deltaTime. Example: easing 0 to 0.3 over 2 s shows 0.15 after 1 s. The direction is
    /// fixed when the ease starts, and only upward eases run the periodic and final peep-count
    /// checks.
    /// </summary>
    private IEnumerator LerpCurrentPeepBonusToTarget()
    {
        bool isGoingUp = PeepBonusIsGoingUp();
        while (currentTimeIntoLerp < LERPING_BONUS_PEEP_AMOUNT)
        {
            currentPeepBonus = Mathf.Lerp(peepBonusBeforeLerp, targetOverallPeepBonus, currentTimeIntoLerp / LERPING_BONUS_PEEP_AMOUNT);
            currentTimeIntoLerp += Time.deltaTime;
            currentTimeToCheckAchievementAndMissions += Time.deltaTime;

            if (isGoingUp)
            {
                if (currentTimeToCheckAchievementAndMissions > TIME_TO_CHECK_MISSION_ACHIEVEMENT_COMPLETION)
                {
                    CheckMissionAndAchievementCompletion();
                    currentTimeToCheckAchievementAndMissions = 0;
                }
            }

            yield return null;
        }

        // Cleared before the finish event, so listeners see no ease running.
        peepBonusLerpingCoroutine = null;
        EventSystem.Dispatch(CampaignBoostEvents.OnBonusLerpingFinished);

        if (isGoingUp)
        {
            CheckMissionAndAchievementCompletion();
        }

        yield return null;
    }

    /// <summary>
    /// Coin bonus of the live campaign plus, by default, the train's.
    /// </summary>
    public float GetCurrentCoinsBoost(bool includeTrainStation = true)
    {
        return GetCoinsBoost(currentMarketingState, includeTrainStation);
    }

    private float GetCoinsBoost(MarketingCampaignState type, bool includeTrainStation = true)
    {
        float result = 0;
        if (marketingData != null)
        {
            switch (type)
            {
                case MarketingCampaignState.Free:
                    result += marketingData.freeCoinBoost;
                    break;

                case MarketingCampaignState.Paid:
                    result += marketingData.paidCoinBoost;
                    break;
            }
        }

        if (includeTrainStation && peepTrainBoostData != null && isTrainStationSent == true)
        {
            result += peepTrainBoostData.coinBoost;
        }
        return result;
    }

    /// <summary>
    /// Returns the campaign length that callers treat as minutes. None, any other state and missing
    /// data give 0.
    /// </summary>
    private int GetCampaignTime(MarketingCampaignState type)
    {
        if (marketingData != null)
        {
            switch (type)
            {
                case MarketingCampaignState.Free:
                    return marketingData.freeTimer;

                case MarketingCampaignState.Paid:
                    return marketingData.paidTimer;
            }
        }
        else
        {
            return 0;
        }

        return 0;
    }

    /// <summary>
    /// Splits the time since lastCheckedTime into regular and boosted shares that add up to 1.
    /// boostedCashFlow is the average rate over the boosted share, built from 1 plus whichever coin
    /// boosts applied. Each boost window comes from the live boost or, if that boost has ended,
    /// from its last snapshot. Without both times, everything is regular and timePassed is zero.
    /// </summary>
    public void GetBoostedCashFlow(DateTime? lastCheckedTime, float actualCashFlow, out float regularTimePercentage, out float boostedCashFlow, out float boostedTimePercentage, out TimeSpan? timePassed)
    {
        TimeManager tm = TimeManager.Instance;
        DateTime? currentDateTime = tm.GetDateTime();

        if (lastCheckedTime == null || currentDateTime == null)
        {
            regularTimePercentage = 1;
            boostedCashFlow = 0;
            boostedTimePercentage = 0;
            timePassed = ConvertMinutesToTimeSpan(0);
            return;
        }

        // The elapsed amount is turned into a TimeSpan as minutes.
        double totalTimePassed = 0;
        DateTime? checkedTime = lastCheckedTime;
        totalTimePassed = tm.GetDeltaTime(ref checkedTime);
        timePassed = ConvertMinutesToTimeSpan(totalTimePassed);

        MarketingCampaignState campaignType;
        DateTime? campaignStartTime;
        DateTime? campaignEndTime;
        DateTime? trainStartTime;
        DateTime? trainEndTime;

        bool isLastCampaignCancelled = false;
        bool isLastStationBoostCancelled = false;

        // LET'S SET UP TIME RELATED STUFF
        if (currentMarketingState == MarketingCampaignState.None)
        {
            // With no live campaign, the last one is used. It is flagged as not contributing when
            // there is no last campaign (as after a load), or when IsDateTimeInTheFuture holds for
            // lastCheckedTime against its end.
            if (lastMarketingState == MarketingCampaignState.None || 
                tm.IsDateTimeInTheFuture(lastCheckedTime, lastMarketingCampaignEndDateTime))
            {
                isLastCampaignCancelled = true;
            }

            campaignType = lastMarketingState;
            campaignStartTime = this.lastMarketingCampaignStartDateTime;
            campaignEndTime = this.lastMarketingCampaignEndDateTime;
        }
        else
        {
            campaignType = currentMarketingState;
            campaignStartTime = this.marketingCampaignStartDateTime;
            campaignEndTime = campaignStartTime.Value.AddMinutes(this.currentCampaignTotalTime.Value.TotalMinutes);
        }

        // Same choice for the train: it is flagged when no last end exists, or by the same time
        // test.
        if (!IsTrainStationSent)
        {
            if (lastTrainStationEndDateTime == null ||
                tm.IsDateTimeInTheFuture(lastCheckedTime, lastTrainStationEndDateTime))
            {
                isLastStationBoostCancelled = true;
            }

            trainStartTime = this.lastTrainStationStartDateTime;
            trainEndTime = this.lastTrainStationEndDateTime;
        }
        else
        {
            trainStartTime = this.trainStationStartDateTime;
            trainEndTime = trainStartTime.Value.AddMinutes(this.currentTrainStationTotalTime.Value.TotalMinutes);
        }

        // Neither boost touched the interval, so all time is regular; timePassed was already set
        // above.
        if (isLastCampaignCancelled && isLastStationBoostCancelled)
        {
            regularTimePercentage = 1;
            boostedCashFlow = 0;
            boostedTimePercentage = 0;
            return;
        }

        // The train is left out here because its coin boost is added separately as stationBoost.
        float marketingBoost = GetCoinsBoost(campaignType, false);
        float stationBoost = peepTrainBoostData.coinBoost;

        bool campaignIsStillGoing = tm.IsDateTimeInTheFuture(campaignEndTime);
        bool stationBoostIsStillGoing = tm.IsDateTimeInTheFuture(trainEndTime);

        // Interval length, used as the denominator of every share below. GetDeltaTime(end,
        // lastCheckedTime) over it serves as the share of the interval before that end.
        double deltaTime = tm.GetDeltaTime(currentDateTime, lastCheckedTime);

        // Both boosts still run, so the whole interval is paid at 1 + marketing + station.
        if (campaignIsStillGoing && stationBoostIsStillGoing)
        {
            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = ((1 + marketingBoost + stationBoost) * actualCashFlow);
        }
        else if (campaignIsStillGoing && isLastStationBoostCancelled)
        {
            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = ((1 + marketingBoost) * actualCashFlow);
        }
        else if (stationBoostIsStillGoing && isLastCampaignCancelled)
        {
            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = ((1 + stationBoost) * actualCashFlow);
        }
        else if (campaignIsStillGoing && 
                 !isLastStationBoostCancelled)
        {
            // The campaign covers the whole interval but the train ended inside it, so the station
            // bonus is weighted by its share r and the rate works out to 1 + m + s*r. Example: m
            // 0.2, s 0.1, r 0.5 gives 1.25 times actualCashFlow.
            float ratioOfLastStationTime = (float)(tm.GetDeltaTime(trainEndTime, lastCheckedTime) / deltaTime);

            float stationPlusMarketing = marketingBoost + stationBoost;

            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = ((marketingBoost * (1 - ratioOfLastStationTime) + stationPlusMarketing * ratioOfLastStationTime + 1) * actualCashFlow);
        }
        else if (stationBoostIsStillGoing && 
                 !isLastCampaignCancelled)
        {
            // Mirror case: the train covers the interval, and the campaign's share weights the
            // marketing bonus.
            float ratioOfLastCampaignTime = (float)(tm.GetDeltaTime(campaignEndTime, lastCheckedTime) / deltaTime);

            float stationPlusMarketing = marketingBoost + stationBoost;

            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = ((stationBoost * (1 - ratioOfLastCampaignTime) + stationPlusMarketing * ratioOfLastCampaignTime + 1) * actualCashFlow);
        }
        else if (!campaignIsStillGoing && isLastStationBoostCancelled)
        {
            // Only the campaign applied, and it ended inside the interval. The boosted share is
            // the time before its end, paid at 1 + marketing.
            boostedTimePercentage = (float)(tm.GetDeltaTime(campaignEndTime, lastCheckedTime)/ deltaTime);
            regularTimePercentage = 1 - boostedTimePercentage;
            boostedCashFlow = ((1 + marketingBoost) * actualCashFlow);
        }
        else if (!stationBoostIsStillGoing && isLastCampaignCancelled)
        {
            // Only the train applied, and it ended inside the interval; its share before the end
            // is paid at 1 + station.
            boostedTimePercentage = (float)(tm.GetDeltaTime(trainEndTime, lastCheckedTime)/ deltaTime);
            regularTimePercentage = 1 - boostedTimePercentage;
            boostedCashFlow = ((1 + stationBoost) * actualCashFlow);
        }
        else
        {
            // Both boosts ended inside the interval. With equal ends, both bonuses share one
            // boosted span.
            int comparedTimes = DateTime.Compare(campaignEndTime.Value, trainEndTime.Value);

            if (comparedTimes == 0)
            {
                boostedTimePercentage = (float)(tm.GetDeltaTime(campaignEndTime, lastCheckedTime) / deltaTime);
                regularTimePercentage = 1 - boostedTimePercentage;
                boostedCashFlow = ((1 + stationBoost + marketingBoost) * actualCashFlow);
                return;
            }

            // campaignPercentage and beforePercentage are the shares before the campaign end and
            // the train end respectively.
            float campaignPercentage = (float)(tm.GetDeltaTime(campaignEndTime, lastCheckedTime) / deltaTime);
            float beforePercentage = (float)(tm.GetDeltaTime(trainEndTime, lastCheckedTime) / deltaTime);

            if (comparedTimes < 0)
            {
                // CAMPAIGN ENDS BEFORE TRAIN END
                float ratioMarketingStation = campaignPercentage / beforePercentage;

                // The boosted span runs to the later train end, and the marketing bonus is scaled
                // by the part of that span it covered. Example: in a 10 h interval, a campaign
                // ending after 2 h and a train after 4 h give shares 0.2 and 0.4, so 40% is
                // boosted at 1 + s + 0.5 m.
                boostedTimePercentage = beforePercentage;
                regularTimePercentage = 1 - boostedTimePercentage;

                boostedCashFlow = (((ratioMarketingStation * marketingBoost) + stationBoost + (1))* actualCashFlow);
            }
            else
            {
                // TRAIN END BEFORE CAMPAIGN END
                float ratioStationMarketing = beforePercentage / campaignPercentage;

                // The train ended first: the boosted span runs to the campaign end, and the
                // station bonus is scaled by its part of that span.
                boostedTimePercentage = campaignPercentage;
                regularTimePercentage = 1 - boostedTimePercentage;

                boostedCashFlow = (((ratioStationMarketing * stationBoost) + marketingBoost + (1)) * actualCashFlow);
            }
        }
    }

    #endregion

    #region Achievement / Mission
    /// <summary>
    /// Sends the current peep count to both the achievement and mission events, so peep-count goals
    /// are re-evaluated as the bonus rises.
    /// </summary>
    private void CheckMissionAndAchievementCompletion()
    {
        int peepsCount = ParkManager.currentPark.PeepSpawner.GetAmountOfPeeps();
        EventSystem.Dispatch(AchievementEvents.AchievementGoal, new object[] { AchievementGoalEnum.PeepCount, peepsCount });
        EventSystem.Dispatch(MissionEnum.Mission,
            new MissionActionGoal(MissionActionEnum.Reach, MissionGoalEnum.PeepCount, peepsCount));
    }
    #endregion

    #region REWARD VIDEOS EVENT

    /// <summary>
    /// Each completed marketing video requests a free campaign; while any campaign runs, the
    /// request is refused and nothing changes.
    /// </summary>
    private void OnMarketingVideoCompleted()
    {
        StartMarketingCampaign(MarketingCampaignState.Free);
    }

    #endregion
}
