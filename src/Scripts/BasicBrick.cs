/*
 * Keeps the per-entity numbers the park simulation works with, plus the entity's tint and
 * highlight. Walking and virtual peeps are counted separately; a virtual peep arriving also adds
 * to NumRequestsPresimulation. Both counts are compared with the entity's MaxCapacity at its
 * current level. Satisfaction samples are summed until CalculateSatisfactionStat turns them into
 * AvgSatisfaction and clears the sums. Tint stores each material's color before the first tint so
 * RemoveTint can restore it, and the highlight coroutine alternates the two.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Copper.Utils;

/// <summary>
/// The brick every park entity holds: the peeps inside it (walking and virtual), the satisfaction it gives,
/// the values found by the presimulation (peeps per hour, requests, cash flow, load) and its tint and highlight.
/// </summary>
public class BasicBrick : Brick
{
    /// <summary>
    /// Length of each phase, lit or plain, so one full blink takes one second.
    /// </summary>
    private const float HIGHLIGHT_DURATION = 0.5f;
    private static readonly Color HIGHLIGHT_COLOR = new Color(1f, 1f, 0.6f);

    public ParkEntity entity;
    public BaseCardData data;

    /// <summary>Raised when a walking peep enters the entity, to play its sound.</summary>
    public event Action PlaySoundOnPeep;

    private int peepsInEntity = 0;
    private int virtualPeepsInEntity = 0;

    /// <summary>
    /// Running totals, cleared by CalculateSatisfactionStat and ResetPresimulationValues.
    /// </summary>
    private float satisfactionSum = 0f;
    private int satisfactionCount = 0;

    /// <summary>
    /// Holds each material's color from before its first tint; emptied by RemoveTint.
    /// </summary>
    private Dictionary<Material, Color> originalColors = new Dictionary<Material, Color>();
    /// <summary>
    /// Kept so StopHighlightAnimation can stop the running loop.
    /// </summary>
    private IEnumerator highlightRoutine;

    public BasicBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    /// <summary>
    /// Shares the entity and the card data and copies the presimulation values. Peep counts,
    /// satisfaction samples and tints start empty.
    /// </summary>
    public BasicBrick(BasicBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
        CopyPresimulationValues(brick.PeepsPerHourPresimulation, brick.NumRequestsPresimulation, brick.CashFlowPresimulation, brick.LoadPresimulation, brick.AvgSatisfaction);
    }

    public int PeepsInEntity
    {
        get { return peepsInEntity; }
    }

    public int VirtualPeepsInEntity
    {
        get { return virtualPeepsInEntity; }
    }

    public float PeepsPerHourPresimulation { get; set; }
    public int NumRequestsPresimulation { get; set; }
    public float CashFlowPresimulation { get; set; }
    public float LoadPresimulation { get; set; }
    public float AvgSatisfaction { get; private set; }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
        CopyPresimulationValues(peSaveData.peepsPerHourPresimulation, peSaveData.numRequestsPresimulation, peSaveData.cashFlowPresimulation, peSaveData.loadPresimulation, peSaveData.avgSatisfaction);
    }

    #region Peeps
    public void AddPeepToEntity(bool virtualPeep, int amount)
    {
        if (virtualPeep)
        {
            virtualPeepsInEntity += amount;
            // A virtual peep also counts as a request.
            NumRequestsPresimulation += amount;
        }
        else
        {
            peepsInEntity += amount;
            // Only walking peeps raise the sound event.
            if (PlaySoundOnPeep != null)
            {
                PlaySoundOnPeep();
            }
        }
    }

    public void RemovePeepFromEntity(bool virtualPeep, int amount)
    {
        if (virtualPeep)
        {
            // Clamped at zero: removing 5 from 2 leaves 0.
            virtualPeepsInEntity = Math.Max(0, virtualPeepsInEntity - amount);
        }
        else
        {
            peepsInEntity = Math.Max(0, peepsInEntity - amount);
        }
    }

    private int GetCapacity()
    {
        int capacity;
        // Zero when there is no entity or MaxCapacity reports no value for the current level.
        if (entity == null || !entity.MaxCapacity(entity.Level, out capacity))
        {
            return 0;
        }
        return capacity;
    }

    public bool IsFull(bool virtualPeep)
    {
        int capacity = GetCapacity();
        // An entity without a capacity is never full.
        if (capacity <= 0)
        {
            return false;
        }
        return (virtualPeep ? virtualPeepsInEntity : peepsInEntity) >= capacity;
    }

    /// <summary>
    /// The share of the capacity in use, 0 to 1: the walking peeps inside, or the presimulated load when none walk.
    /// </summary>
    public float GetRideLoad()
    {
        int capacity = GetCapacity();
        if (capacity <= 0)
        {
            return 0f;
        }
        // For a capacity of 20 with no walking peeps and LoadPresimulation 5, the load is 0.25.
        // With 30 walking peeps it is clamped to 1.
        float peeps = peepsInEntity > 0 ? peepsInEntity : LoadPresimulation;
        return Mathf.Clamp01(peeps / capacity);
    }

    public int GetRideLoadPercentage()
    {
        // For example, a load of 0.254 gives 25.
        return Mathf.RoundToInt(GetRideLoad() * 100f);
    }
    #endregion Peeps

    #region Satisfaction
    public void AccumulateSatisfactionStat(float satisfaction)
    {
        satisfactionSum += satisfaction;
        satisfactionCount++;
    }

    public void CalculateSatisfactionStat()
    {
        // With no samples the average is 0. Samples of 0.8 and 0.6 give 0.7. The sums are then
        // cleared for the next period.
        AvgSatisfaction = satisfactionCount > 0 ? satisfactionSum / satisfactionCount : 0f;
        satisfactionSum = 0f;
        satisfactionCount = 0;
    }
    #endregion Satisfaction

    #region Presimulation
    public void CopyPresimulationValues(float peepsPerHour, int numRequests, float cashFlow, float load, float avgSatisfaction)
    {
        PeepsPerHourPresimulation = peepsPerHour;
        NumRequestsPresimulation = numRequests;
        CashFlowPresimulation = cashFlow;
        LoadPresimulation = load;
        AvgSatisfaction = avgSatisfaction;
    }

    /// <summary>
    /// AvgSatisfaction and the walking peep count are kept.
    /// </summary>
    public void ResetPresimulationValues()
    {
        PeepsPerHourPresimulation = 0f;
        NumRequestsPresimulation = 0;
        CashFlowPresimulation = 0f;
        LoadPresimulation = 0f;
        virtualPeepsInEntity = 0;
        satisfactionSum = 0f;
        satisfactionCount = 0;
    }

    /// <summary>
    /// The hourly cash flow with the running marketing campaigns' peep boost.
    /// </summary>
    public float GetCashFlowWithModifiers()
    {
        float boost = MarketingCampaignsManager.Instance.GetCurrentPeepsBoost();
        // The flow is scaled by one plus the boost: 100 with a boost of 0.2 gives 120.
        return CashFlowPresimulation + CashFlowPresimulation * boost;
    }
    #endregion Presimulation

    #region Visuals
    private Renderer[] GetRenderers()
    {
        if (entity == null || entity.parkEntityModels == null)
        {
            // An empty array lets Tint run without work when there are no models.
            return new Renderer[0];
        }
        return entity.parkEntityModels.GetComponentsInChildren<Renderer>();
    }

    public void Tint(Color color)
    {
        Renderer[] renderers = GetRenderers();
        for (int i = 0; i < renderers.Length; i++)
        {
            Material material = renderers[i].material;
            if (material == null)
            {
                continue;
            }
            // Only the color before the first tint is stored, so repeated tints from the highlight
            // loop do not overwrite the original.
            if (!originalColors.ContainsKey(material))
            {
                originalColors[material] = material.color;
            }
            material.color = color;
        }
    }

    public void RemoveTint()
    {
        foreach (KeyValuePair<Material, Color> pair in originalColors)
        {
            if (pair.Key != null)
            {
                pair.Key.color = pair.Value;
            }
        }
        // After restoring, the map is cleared so the next Tint records the current colors again.
        originalColors.Clear();
    }

    public void StartHighlightAnimation()
    {
        // Any running loop is stopped first, so only one blink runs at a time.
        StopHighlightAnimation();
        highlightRoutine = HighlightAnimation();
        CoroutineRunner.RunCoroutine(highlightRoutine);
    }

    private IEnumerator HighlightAnimation()
    {
        WaitForSeconds wait = new WaitForSeconds(HIGHLIGHT_DURATION);
        // Loops until StopHighlightAnimation stops it.
        while (true)
        {
            Tint(HIGHLIGHT_COLOR);
            yield return wait;
            RemoveTint();
            yield return wait;
        }
    }

    public void StopHighlightAnimation()
    {
        if (highlightRoutine != null)
        {
            CoroutineRunner.StopCoroutine(highlightRoutine);
            highlightRoutine = null;
        }
        // Restores the colors even when the loop is stopped during a lit phase.
        RemoveTint();
    }
    #endregion Visuals
}
