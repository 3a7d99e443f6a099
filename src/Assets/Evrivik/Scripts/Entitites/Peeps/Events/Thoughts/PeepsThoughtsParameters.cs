/*
 * Holds the tuning values that decide how often peeps show thought bubbles, and scales them by the
 * number of peeps in the park. SummarizeParkEntitiesParameters copies the per-thought factors into
 * a lookup keyed by thought type. GetParkEntitiesParameter reads that lookup and applies a power
 * curve based on the current peep count. The lookup is not serialized, so it must be rebuilt with
 * SummarizeParkEntitiesParameters after loading and before any query.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.AI.Peeps.Events;
using UnityEngine;

[Serializable]
public class PeepsThoughtsParameters
{
    #region Feedback Thoughts and Parameters
    public float bubbleApparitionBase;
    public float bubbleApparitionRoot;
    
    public float fullRideTrigger;
    public float fullRideState;
    /// <summary>
    /// The peep count is divided by this before it is raised to bubbleApparitionRoot, so a park
    /// with exactly 50 peeps gives a multiplier of 1 for any root.
    /// </summary>
    public const int TRIGGER_FORMULA_DIVIDER = 50;
    
    public float entranceVeryExpensiveTrigger;
    public float entranceVeryCheapTrigger;
    public float tooExpensiveRideTrigger;
    public float veryCheapRideTrigger;
    public float brokenTrigger;
    public float decoratedValueTrigger;
    public float decoratedCounterTrigger;
    public float favoriteRideCounterTrigger;
    public float favoriteFoodCounterTrigger;

    public int cantReachRideTrigger;
    public int midLifeTrigger;
    public int midLifeRandom;
    #endregion

    #region Staff Thoughts and Parameters

    public float midLifeCountTrigger;
    public float midLifeCounterStart;
    public float mechaBoothCoverageLowTrigger;
    public float mechaBoothCoverageHighTrigger;
    public float mechaBoothCoverageCountTrigger;
    public float infoBoothCoverageLowTrigger;
    public float infoBoothCoverageHighTrigger;
    public float infoBoothCoverageCountTrigger;
    public float janitorBoothCoverageLowTrigger;
    public float janitorBoothCoverageHighTrigger;
    public float janitorBoothCoverageCountTrigger;
    public float entertainerBoothCoverageLowTrigger;
    public float entertainerBoothCoverageHighTrigger;
    public float entertainerBoothCoverageCountTrigger;

    public float dirtyCountTrigger;
    public float entertainerCountTrigger;

    /// <summary>
    /// This stays null until SummarizeParkEntitiesParameters runs, and it holds the field values
    /// from that moment. Later edits to the trigger fields are not seen until it is rebuilt.
    /// </summary>
    [NonSerialized]
    private Dictionary<PeepThoughtEventArgs.ThoughtType, float> parkEntitiesParameters;

    #endregion

    public void SummarizeParkEntitiesParameters()
    {
        // Only these thirteen thought types get a factor, and every other type falls through to
        // zero in GetParkEntitiesParameter.
        parkEntitiesParameters = new Dictionary<PeepThoughtEventArgs.ThoughtType, float>
        {
            {PeepThoughtEventArgs.ThoughtType.CannotRideBroken, brokenTrigger},
            {PeepThoughtEventArgs.ThoughtType.CannotRideFullRide, fullRideTrigger},
            {PeepThoughtEventArgs.ThoughtType.CannotRideTooExpensive, tooExpensiveRideTrigger},
            {PeepThoughtEventArgs.ThoughtType.FoundGoodDeal, veryCheapRideTrigger},
            {PeepThoughtEventArgs.ThoughtType.DecorationFeedback, decoratedCounterTrigger},
            {PeepThoughtEventArgs.ThoughtType.FavoriteRideFeedback, favoriteRideCounterTrigger},
            {PeepThoughtEventArgs.ThoughtType.FavoriteFoodFeedback, favoriteFoodCounterTrigger},
            {PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryCheap, entranceVeryCheapTrigger},
            {PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryExpensive, entranceVeryExpensiveTrigger},
            
            {PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageTrigger, infoBoothCoverageCountTrigger},
            {PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageTrigger, mechaBoothCoverageCountTrigger},
            {PeepThoughtEventArgs.ThoughtType.JanitorCoverageTrigger, janitorBoothCoverageCountTrigger},
            
            {PeepThoughtEventArgs.ThoughtType.JanitorDirtyTrigger, dirtyCountTrigger}
        };
    }

    public int GetParkEntitiesParameter(PeepThoughtEventArgs.ThoughtType thoughtType)
    {
        // Before the lookup is built, every type returns 0, including CannotRideNotConnected.
        if (parkEntitiesParameters == null)
            return 0;

        // This type skips the peep-count scaling and returns its raw integer threshold.
        if (thoughtType == PeepThoughtEventArgs.ThoughtType.CannotRideNotConnected)
            return cantReachRideTrigger;

        var value = 0f;
        // A type missing from the lookup leaves value at 0, so the formula below also returns 0.
        parkEntitiesParameters.TryGetValue(thoughtType, out value);
        var peepsAmmount = ParkManager.currentPark.PeepSpawner.GetAmountOfPeeps();

        // The float cast avoids integer division. For example, with base 2, root 0.5, factor 3 and
        // 200 peeps: 200/50 = 4, 4^0.5 = 2, and 2 × 2 × 3 = 12. CeilToInt then rounds any
        // fractional result up.
        var ret = Mathf.CeilToInt(bubbleApparitionBase * Mathf.Pow((float) peepsAmmount / TRIGGER_FORMULA_DIVIDER, bubbleApparitionRoot) * value);
        return ret;
    }
}
