/*
 * Watches frame rate and device memory to pick a graphics quality through GraphicsSettings and
 * report it to analytics. The Instance getter creates a persistent object and runs Initialize. On
 * devices with under 1000 MB of memory, Initialize forces Low quality and locks further changes;
 * otherwise it sets Normal. Update counts frames into one-second samples and averages them every
 * 60 seconds for 5 checks; an average of 14 or less switches to Low and locks the setting. Each
 * decision is queued as an analytics event that waits until AnalyticsWrapper allows sending.
 */
using System;
using Evrivik.RCTM.Analytic;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FPSGuard : MonoBehaviour
{
    private const int MaxNumberOfIterationsOfFPSChecks = 5;                                             //Quantity of CPU Checks

    private const string FPSReason = "FPS";

    /// <summary>
    /// CurrentFPS is the frame count of the last sample window of at least one second; AverageFPS
    /// is the last 60-second average.
    /// </summary>
    public float CurrentFPS { get; private set; }
    public float AverageFPS { get; private set; }

    private float lastUpdate;
    private float lastAverageUpdate;
    private float averageFrameAccumulator;
    private float frameAccumulator;

    private List<float> frameBuffer = new List<float>();
    private bool scanAverageFPS = true;
    private int currentNumberOfChecksDone;                                                              //Total of check already done
    /// <summary>
    /// Holds detectedReason, then detectedQuality. The pending event reads this list only when it
    /// sends, so a later SetEventPayload changes what that event reports.
    /// </summary>
    private List<string> eventPayload = new List<string>(2);                                            //Like detectedReason and detectedQuality
    private bool drawDebugMenu;

    public bool ShouldAllowVideoAds = true;

    private static FPSGuard instance;

    public static FPSGuard Instance 
    {
        get
        {
            if(instance == null)
            {
                InstantiateAndCreate();
            }
            return instance;
        }
    }

    /// <summary>
    /// Restarts up to five more checks from now. It does not unlock GraphicsSettings, so after a
    /// Low lock new results only change the analytics event.
    /// </summary>
    public void ForceScanAverageFPS()
    {
        scanAverageFPS = true;
        currentNumberOfChecksDone = 0;
        frameAccumulator = 0;
        frameBuffer.Clear();
        lastAverageUpdate = Time.time;
        lastUpdate = Time.time;
    }

    public static void InstantiateAndCreate()
    {
        var frameGuardGameObject = new GameObject("FPS GUARD");
        DontDestroyOnLoad(frameGuardGameObject);
        instance = frameGuardGameObject.AddComponent<FPSGuard>();
        instance.Initialize();
    }

    public void Initialize()
    {
        lastAverageUpdate = Time.time;
        lastUpdate = Time.time;

        //Force to put a low quality device
        if(SystemInfo.systemMemorySize < 1000)
        {
            // systemMemorySize is in megabytes. scanAverageFPS stays true here, so checks still
            // run, but later ChangeQuality calls are ignored because of the lock.
            GraphicsSettings.ChangeQuality(FPSResult.Low);
            GraphicsSettings.ForceStopQualityChanges(false);

            //Registering data before sending event
            SetEventPayload("Memory", "Low");

            ShouldAllowVideoAds = false;
            return;
        }

        GraphicsSettings.ChangeQuality(FPSResult.Normal);

        SetEventPayload("No Change", "Normal");
    }

    void Update()
    {
        if (scanAverageFPS == false)
            return;

        //Track frames per second.
        frameAccumulator++;

        //Track current FPS.
        UpdateCurrentFPS();

        //Track average
        FPSResult averageResult = CheckAverageFPS();

        // Invalid (no check due yet) and Normal results do nothing; only Low acts.
        switch (averageResult)
        {
            case FPSResult.Low:
                GraphicsSettings.ChangeQuality(averageResult);
                GraphicsSettings.ForceStopQualityChanges(false);

                SetEventPayload(FPSReason, "Low");

                break;
        }
    }

    private void UpdateCurrentFPS()
    {
        //This method will keep track of fps since the last call of it.
        if (Time.time < lastUpdate + 1)
            return;

        // Divides by one as if the window were exactly a second; a longer gap between frames still
        // yields one sample.
        CurrentFPS = frameAccumulator / 1; //1 sec Update
        frameAccumulator = 0; //reseting counter

        //adding to the average buffer
        frameBuffer.Add(CurrentFPS);
        lastUpdate = Time.time;
    }

    private FPSResult CheckAverageFPS()
    {
        // The sum is divided by 60, not by the sample count. Sixty samples of 12 fps give 12 and
        // return Low; 50 samples of 15, from slow frames, give 12.5.
        if (Time.time < lastAverageUpdate + 60) //60 sec Update
        {
            return FPSResult.Invalid;
        }

        //making average
        for (var q = 0; q < frameBuffer.Count; q++)
        {
            averageFrameAccumulator += frameBuffer[q];
        }

        //averaging buffer
        AverageFPS = averageFrameAccumulator / 60;

        //reseting counter
        frameBuffer.Clear();

        averageFrameAccumulator = 0;
        lastAverageUpdate = Time.time;
        currentNumberOfChecksDone++;

        // After five checks, about five minutes, scanning stops until ForceScanAverageFPS is
        // called.
        if (currentNumberOfChecksDone >= MaxNumberOfIterationsOfFPSChecks)
        {
            scanAverageFPS = false;
        }

        return (AverageFPS <= 14) ? FPSResult.Low : FPSResult.Normal;
    }

    private void SetEventPayload(string detectedReason, string detectedQuality)
    {
        Copper.Utils.CoroutineRunner.StopCoroutine(SendAnalyticsEvent());

        eventPayload.Clear();
        eventPayload.Add(detectedReason);
        eventPayload.Add(detectedQuality);
        Copper.Utils.CoroutineRunner.RunCoroutine(SendAnalyticsEvent());
    }

    private IEnumerator SendAnalyticsEvent()
    {
        var sendTime = new WaitForSeconds(5.0f);

        // Polls every 5 seconds until analytics can send.
        while (AnalyticsWrapper.CanSendEvents == false)
        {
            yield return sendTime;
        }

        string eventID = AnalyticsConstants.VisualQualitySettingsEventName;

        Dictionary<string, object> analyticsParameters = new Dictionary<string, object>
        {
            {"detectedReason", eventPayload[0]},
            {"detectedFPS", Mathf.RoundToInt(CurrentFPS)},
            {"detectedHW", SystemInfo.deviceModel},
            {"detectedPlatform", Evrivik.RCTM.Utils.GameVersionUtils.GetPlatformTokenForAnalytics(Application.platform)},
            {"detectedOS", SystemInfo.operatingSystem},
            {"detectedQuality", eventPayload[1]},
            {"detectedPlayerLevel", Evrivik.RCTM.Player.Account.Instance.PlayerLevel},
            {"detectedParkItemCount", ParkManager.currentPark.GetTotalParkEntitiesAmount()}
        };

        AnalyticsWrapper.SendEvent(eventID, analyticsParameters);
    }

    public void ToggleDebugMenuVisibility()
    {
    }	

    /// <summary>
    /// SetQualityLevel applies that level's settings, including maximumLODLevel, so the previous
    /// LOD limit is saved and restored. This call does not check GraphicsSettings' lock or update
    /// its currentQualitySetting.
    /// </summary>
    public void ForceShadowChange(bool useShadow)
    {
        var lodLevel = QualitySettings.maximumLODLevel;

        if (useShadow)
        {
            QualitySettings.SetQualityLevel(6);
        }
        else
        {
            QualitySettings.SetQualityLevel(7);
        }

        QualitySettings.maximumLODLevel = lodLevel;
    }
}
