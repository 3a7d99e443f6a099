/*
 * Accumulates the park entrance's ticket income over time and lets the player collect it into the
 * wallet. Income per hour is peep generation times the ticket price, mixed with a marketing boost
 * by MarketingCampaignsManager over the time since the last addition, and capped at the
 * simulation's storage amount. Update adds cash every few seconds. Loading from save data restores
 * the timestamps and starts a coroutine that credits the offline period once storage is known.
 * Collecting moves the floored amount to the wallet, resets cash and both timestamps, saves the
 * park and hides the marker. The class also plays tagged child effects and tints the building.
 */
using System;
using System.Collections;
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;

public class ParkEntrance : MonoBehaviour
{
    /// <summary>
    /// Seconds the level-up effect runs before it is stopped or disabled.
    /// </summary>
    private const float VFX_UPGRADE_LENGHT_IN_SECONDS = 20f;

    private const string TAG_COLLECT_VFX = "SoftCollectVFX";
    private const string TAG_UPGRADE_VFX = "CardUpgradeVFX";

    private const string PARK_ENTRANCE_NAME = "Park Entrance";

    private const int PARK_ENTRANCE_LEVEL = 1;

    /// <summary>
    /// Seconds between the AddCash calls made from Update.
    /// </summary>
    private const float CashUpdateFrequency = 3f;

    /// <summary>
    /// Ticket price per peep; multiplied by PeepGeneration to get the hourly cash flow.
    /// </summary>
    public int CurrentPrice { get; set; }

    [SerializeField]
    private GameObject parkEntranceBuildingForTinting;

    public float Cash
    {
        get
        {
            return cash;
        }
    }

    /// <summary>
    /// Start of the offline period credited on load; reset by each collection.
    /// </summary>
    public DateTime? LastCashCollectDateTime { get; private set; }

    /// <summary>
    /// Kept as a float so fractions of a coin build up between ticks; it is floored only when
    /// collected.
    /// </summary>
    private float cash;
    /// <summary>
    /// Start of the interval the next AddCash pays for. It moves forward only when a positive
    /// amount is actually added.
    /// </summary>
    private DateTime? lastCashAddDateTime;
    private float updateCountdown;

    public void InitializeParkEntrance()
    {
        // New-park path. This sets the collect time but leaves lastCashAddDateTime unset until
        // InitializeParkEntranceForNewPark copies it.
        CurrentPrice = SimulationParameters.GetDefaultStartingPriceValue();
        ParkEntitiesIconMarkerManager.Instance.AddParkEntranceIconMarker();
        LastCashCollectDateTime = TimeManager.Instance.GetDateTime();
    }

    public void InitializeParkEntrance(ParkEntranceSaveData parkEntranceSaveData)
    {
        // A null save leaves price and timestamps at their defaults and skips offline income.
        if(parkEntranceSaveData == null)
        {
            return;
        }

        CurrentPrice = parkEntranceSaveData.currentPrice;

        // A null or empty string leaves any earlier value in place.
        if(parkEntranceSaveData.lastCashCollectDateTimeString != null && parkEntranceSaveData.lastCashCollectDateTimeString.Length > 0)
        {
            LastCashCollectDateTime = JsonUtilityX.String2DateTime(parkEntranceSaveData.lastCashCollectDateTimeString);
        }

        // A missing or future collect time falls back to now, so the credited period is never
        // negative.
        if (LastCashCollectDateTime == null || TimeManager.Instance.IsDateTimeInTheFuture(LastCashCollectDateTime))
        {
            LastCashCollectDateTime = TimeManager.Instance.GetDateTime();
        }

        // On a fresh component this field is still null, so offline income is counted from the
        // last collection.
        if (lastCashAddDateTime == null || TimeManager.Instance.IsDateTimeInTheFuture(lastCashAddDateTime))
        {
            lastCashAddDateTime = LastCashCollectDateTime;
        }

        CoroutineRunner.RunCoroutine(AddCashOnLoad());
    }

    public void InitializeParkEntranceForNewPark()
    {
        // Depends on the collect time set by InitializeParkEntrance() having run first.
        lastCashAddDateTime = LastCashCollectDateTime;
    }

    private void Update()
    {
        updateCountdown += Time.deltaTime;
        // Overshoot past three seconds is dropped when the countdown resets to zero.
        if(updateCountdown > CashUpdateFrequency)
        {
            AddCash();
            updateCountdown = 0;
        }
    }

    public int GetStorageAmount()
    {
        return SimulationManager.Instance.ParkEntranceStorage;
    }

    public float GetStorageAmountToCollect()
    {
        return SimulationManager.Instance.ParkEntranceStorageToCollect;
    }

    private IEnumerator AddCashOnLoad()
    {
        float actualCashFlow = SimulationManager.Instance.PeepGeneration * CurrentPrice;

        float regularTimePercentage;
        float boostedCashFlow;
        float boostedTimePercentage;
        TimeSpan? timePassed;
        MarketingCampaignsManager.Instance.GetBoostedCashFlow(LastCashCollectDateTime, actualCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timePassed);
        float cashFlow = regularTimePercentage * actualCashFlow + boostedTimePercentage * boostedCashFlow;
        // With no flow there is nothing to credit, and the marker is not refreshed on this path.
        if (cashFlow == 0)
        {
            yield break;
        }

        WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1.0f);
        // Polls once a second until the storage cap is positive, because the cap bounds the
        // credited amount and may not be ready right after loading.
        while(GetStorageAmount() <= 0)
        {
            yield return waitForSecondsInstance;
        }

        AddCashWithCalculatedParameters(GetStorageAmount(), actualCashFlow, regularTimePercentage, boostedCashFlow, boostedTimePercentage, timePassed);
    }

    private void AddCash()
    {
        // Nothing is added while storage is zero or already full. lastCashAddDateTime is not
        // advanced then, so the paused interval stays open until a collection resets it.
        if (GetStorageAmount() <= 0 || GetMarkerToShow() == ParkEntityIconMarker.Marker.CollectFull)
        {
            return;
        }

        float actualCashFlow = SimulationManager.Instance.PeepGeneration * CurrentPrice;

        float regularTimePercentage;
        float boostedCashFlow;
        float boostedTimePercentage;
        TimeSpan? timePassed;
        MarketingCampaignsManager.Instance.GetBoostedCashFlow(lastCashAddDateTime, actualCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timePassed);

        AddCashWithCalculatedParameters(GetStorageAmount(), actualCashFlow, regularTimePercentage, boostedCashFlow, boostedTimePercentage, timePassed);
    }

    public bool IsFilledToCollect()
    {
        return !(GetMarkerToShow() == ParkEntityIconMarker.Marker.None);
    }

    public ParkEntityIconMarker.Marker GetMarkerToShow()
    {
        // The full check runs first because a full store also meets the collect threshold. With
        // zero storage and zero cash this still reports CollectFull.
        if(Cash >= GetStorageAmount())
        {
            return ParkEntityIconMarker.Marker.CollectFull;
        }

        if (Cash >= GetStorageAmountToCollect())
        {
            return ParkEntityIconMarker.Marker.Collect;
        }

        return ParkEntityIconMarker.Marker.None;
    }

    public void CollectCash()
    {
        // Fractions are lost: 57.9 collects 57, and cash is then set to 0.
        int floorToIntCash = Mathf.FloorToInt(cash);

        CollectCash(floorToIntCash);
    }

    public void CollectCash(int amount)
    {
        // Amounts under one coin do nothing at all: no effect, no reset, no save.
        if (amount < 1)
        {
            return;
        }

        PlayCollectVFX();

        // Captured before the addition so the HUD can animate from the old balance to the new one.
        float oldSoftcurrency = Wallet.Instance.SoftCurrency;

        Wallet.Instance.AddSoftCurrency(amount);

        MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView);
        if (mainHUDView != null)
        {
            mainHUDView.StartRefreshLerpSoftCurrency(oldSoftcurrency, Wallet.Instance.SoftCurrency);
        }

        // [Mission COLLECT_BUILDING]
        EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, new MissionActionGoal(MissionActionEnum.CollectBuilding, MissionGoalEnum.Specific, 1, GetName()));

        // Reset the last collect datetime of this entrance as well as its cash stored
        LastCashCollectDateTime = TimeManager.Instance.GetDateTime();
        // Both timestamps restart here, so the next accrual and the next offline credit begin at
        // this collection.
        lastCashAddDateTime = LastCashCollectDateTime;
        cash = 0f;

        // Saves after the reset so that the reset is persisted.
        ParkManager.currentPark.SavePark();

        // Time to hide Marker since we just collected cash
        ParkEntitiesIconMarkerManager.Instance.UpdateAndShowEntranceIconMarker(ParkEntityIconMarker.Marker.None);

        UIFeedbackView.AddCoinsCollectedUIElement(base.gameObject.transform.position, amount);
    }

    public void PlayCollectVFX()
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect, 1.0f);

        PlayCollectVFXRecursive(transform);
    }

    /// <summary>
    /// Depth-first walk of the children. A tagged child is played and its own children are not
    /// searched; untagged children are searched further.
    /// </summary>
    private void PlayCollectVFXRecursive(Transform currentTransform)
    {
        for(int i = 0; i < currentTransform.childCount; ++i)
        {
            Transform currentChildTransform = currentTransform.GetChild(i);
            if (currentChildTransform.CompareTag(TAG_COLLECT_VFX))
            {
                ParticleSystem vfx = currentChildTransform.GetComponent<ParticleSystem>();
                if(vfx != null)
                {
                    vfx.Play();
                }
                else
                {
                    // A tagged object without a particle system is switched on instead, and it
                    // stays on.
                    currentChildTransform.gameObject.SetActive(true);
                }
            }
            else
            {
                PlayCollectVFXRecursive(currentChildTransform);
            }
        }
    }

    public void PlayLevelUpVFX()
    {
        PlayLevelUpVFXRecursive(transform);
    }

    private void PlayLevelUpVFXRecursive(Transform currentTransform)
    {
        for (int i = 0; i < currentTransform.childCount; ++i)
        {
            Transform currentChildTransform = currentTransform.GetChild(i);
            if (currentChildTransform.CompareTag(TAG_UPGRADE_VFX))
            {
                ParticleSystem vfx = currentChildTransform.GetComponent<ParticleSystem>();
                if (vfx != null)
                {
                    vfx.Play();
                    // A coroutine stops it after VFX_UPGRADE_LENGHT_IN_SECONDS.
                    CoroutineRunner.RunCoroutine(StopUpgradeVFX(vfx));
                }
                else
                {
                    currentChildTransform.gameObject.SetActive(true);
                    CoroutineRunner.RunCoroutine(DisableUpgradeVFX(currentChildTransform.gameObject));
                }
            }
            else
            {
                PlayLevelUpVFXRecursive(currentChildTransform);
            }
        }
    }

    private IEnumerator StopUpgradeVFX(ParticleSystem upgradeParticleSystem)
    {
        yield return new WaitForSeconds(VFX_UPGRADE_LENGHT_IN_SECONDS);

        // Unity's object check skips the call if the effect was destroyed during the wait.
        if (upgradeParticleSystem)
        {
            upgradeParticleSystem.Stop();
        }
    }

    private IEnumerator DisableUpgradeVFX(GameObject upgradeGameObject)
    {
        yield return new WaitForSeconds(VFX_UPGRADE_LENGHT_IN_SECONDS);

        if (upgradeGameObject)
        {
            upgradeGameObject.SetActive(false);
        }
    }

    public string GetName()
    {
        return PARK_ENTRANCE_NAME;
    }

    public int GetCurrentLoad()
    {
        return ParkManager.currentPark.PeepSpawner.GetAmountOfPeeps();
    }

    public int GetMaxCapacity()
    {
        return SimulationManager.Instance.RealParkCapacity;
    }

    public int GetHourlyRevenue()
    {
        // Extra peeps from the campaign boost. With generation 10, a boost of 0.5 and a price of
        // 2, this gives floor((10 + 5) * 2) = 30.
        float boostedPeeps = SimulationManager.Instance.PeepGeneration * MarketingCampaignsManager.Instance.GetCurrentPeepsBoost();

        return Mathf.FloorToInt((SimulationManager.Instance.PeepGeneration + boostedPeeps) * CurrentPrice);
    }

    public EntrancePriceBonusTypeEnum GetPriceBonusRatioStatus()
    {
        return SimulationManager.Instance.GetEntrancePriceBonusStatus();
    }

    public EntrancePriceBonusTypeEnum GetPriceBonusRatioStatus(int price)
    {
        return SimulationManager.Instance.GetEntrancePriceBonusStatus(price);
    }

    public void Dispose()
    {
        // The marker is removed only while the marker manager reports itself active.
        if (ParkEntitiesIconMarkerManager.IsActive())
        {
            ParkEntitiesIconMarkerManager.Instance.RemoveParkEntranceIconMarker();
        }
    }

    public void TintParkEntranceBuilding(Color colorToTint)
    {
        // Passes level 0 to the shader's toggle while applying the colour.
        SetTintColorAndLevel(colorToTint, 0);
    }

    public void RemoveParkEntranceBuildingTint()
    {
        // Removing the tint hides the tint object; it does not restore its materials.
        if (parkEntranceBuildingForTinting != null)
        {
            parkEntranceBuildingForTinting.SetActive(false);
        }
    }

    private void SetTintColorAndLevel(Color colorToTint, float level)
    {
        if (parkEntranceBuildingForTinting != null)
        {
            Renderer[] renderers = parkEntranceBuildingForTinting.GetComponentsInChildren<Renderer>();
            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; ++i)
                {
                    Renderer buildingRenderer = renderers[i];

                    buildingRenderer.material.SetFloat("_Toggle", level);
                    buildingRenderer.material.SetColor("_Color", colorToTint);
                }
            }

            // The tint object is shown after its materials are set.
            parkEntranceBuildingForTinting.SetActive(true);
        }
    }

    private void AddCashWithCalculatedParameters(int storage, float actualCashFlow, float regularTimePercentage, float boostedCashFlow, float boostedTimePercentage, TimeSpan? timePassed)
    {
        if (timePassed != null)
        {
            // Converts the blended hourly flow to a per-minute rate and multiplies it by the
            // elapsed minutes. For example, half regular time at 120 per hour plus half boosted
            // time at 240 gives 180 / 60 = 3 per minute, so 30 minutes adds 90.
            float cashToAdd = ((regularTimePercentage * actualCashFlow + boostedTimePercentage * boostedCashFlow) / (60.0f)) * (float)timePassed.Value.TotalMinutes;
            // A zero or negative result leaves the timestamp alone, so that time keeps counting
            // toward the next addition.
            if (cashToAdd > 0)
            {
                cash += cashToAdd;
                // Capped at storage, so time spent while full earns nothing.
                if (cash >= storage)
                {
                    cash = storage;
                }

                lastCashAddDateTime = TimeManager.Instance.GetDateTime();
            }
        }

        // The marker is refreshed even when nothing was added.
        if (gameObject != null)
        {
            ParkEntitiesIconMarkerManager.Instance.UpdateAndShowEntranceIconMarker(GetMarkerToShow());
        }
    }
}
