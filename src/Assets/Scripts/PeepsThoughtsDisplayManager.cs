using System;
using System.Collections.Generic;
using Assets.Scripts.AI.Peeps;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using UnityEngine;
using PeepSatisfactionState = Evrivik.RCTM.AI.Actor.PeepSatisfactionState;

/// <summary>
/// This class handles everything that involves processing triggers and randomness for the thoughts system, and also taking care of instantiating
/// bubbles in the scene graph and coordinating everything else about presenting the bubbles.
/// 
/// It is designed as a singleton for the sake of convenience, but it isn't strictly necessary for it to be a singleton, especially once we 
/// switch to using designers to put Peeps objects in staic Unity scenes and stop doing all the in-game instantiation.
/// Actually "BillboardInGameParentComponent.cs" should be a much better example of how to convert this class given that requirement.
/// </summary>
public class PeepsThoughtsDisplayManager
{
	private static PeepsThoughtsDisplayManager instance;
	protected const string THOUGHT_BUBBLE_PATH="Billboards/ThoughtBubbleUI";
	/// <summary>
	/// This maps a park entity UniqueId string to per-thought-type counts that have not fired yet.
	/// </summary>
	private Dictionary<string, Dictionary<PeepThoughtEventArgs.ThoughtType, int>> thoughtCounterByParkEntity;
	private Dictionary<EntrancePriceBonusTypeEnum, int> thoughtCounterByEntranceBonusType;
	/// <summary>
	/// This is shared by the info, mechanic and janitor coverage thoughts and the dirty thought,
	/// keyed by the thought type being throttled.
	/// </summary>
	private Dictionary<PeepThoughtEventArgs.ThoughtType, int> coverageCounterByThoughtType=new Dictionary<PeepThoughtEventArgs.ThoughtType, int>();
	private Dictionary<PeepThoughtEventArgs.ThoughtType, List<PeepThoughtString>> thoughtStrings;
	private Dictionary<bool, Color> thoughtColorByPositivity;
	private PeepsThoughtsParameters parameters;
	private int midLifeThoughtCounter;
	private int infoCenterLevelRequirement;
	private int mechanicBoothlevelRequirement;
	private GameObject thoughtBubblesParent;

	private PeepsThoughtsDisplayManager()
	{
		thoughtCounterByParkEntity=new Dictionary<string, Dictionary<PeepThoughtEventArgs.ThoughtType, int>>();
		thoughtCounterByEntranceBonusType=new Dictionary<EntrancePriceBonusTypeEnum, int>();
		thoughtStrings=new Dictionary<PeepThoughtEventArgs.ThoughtType, List<PeepThoughtString>>();
		// Only thought types listed here have message strings. Any other type gets null from
		// GetMessageToDisplay.
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.CannotRideBroken]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_RideBroken");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.CannotRideFullRide]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_RideFull");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.CannotRideNotConnected]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_RideCantReach");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.CannotRideTooExpensive]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_RideTooExpensive");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.DecorationFeedback]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_DecoratedRide");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.FavoriteRideFeedback]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_FavoriteIntensity");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.FavoriteFoodFeedback]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_FavoriteFood");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFood]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_LeaveFood");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFun]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_LeaveFun");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowHygiene]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_LeaveHygiene");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkEuphoric]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_LeaveEuphoric");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkVeryHappy]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_LeaveVeryHappy");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkSlightlyHappy]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_LeaveSlightlyHappy");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkNeutral]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_LeaveNeutral");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.FoundGoodDeal]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_RideCheap");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFood]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_CriticalFood");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFun]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_CriticalFun");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionHygiene]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_CriticalHygiene");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.ReachedEuphoric]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_Euphoric");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.ReachedVeryHappy]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_VeryHappy");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.ReachedSlightlyHappy]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_SlightlyHappy");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.ReachedNeutral]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_Neutral");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryCheap]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_EntranceVeryCheap");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryExpensive]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_EntranceVeryExpensive");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageLow]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_BadInfo");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageHigh]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_GoodInfo");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageLow]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_BadMaintenance");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageHigh]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_GoodMaintenance");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.JanitorCoverageLow]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_BadJanitor");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.JanitorCoverageHigh]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_GoodJanitor");
		thoughtStrings[PeepThoughtEventArgs.ThoughtType.JanitorDirtyTrigger]
			=GameDataManager.GetListFromDatabase<PeepThoughtString>("PeepBubble_Dirty");
		parameters=GameDataManager.GetInstanceFromDatabase<PeepsThoughtsParameters>("PB_Triggers");
		// This runs once here, before any of the throttles below query GetParkEntitiesParameter.
		parameters.SummarizeParkEntitiesParameters();
		// We add some randomization so that the users don't find out the player now sees all the mid life thoughts at such and such ride count:
		midLifeThoughtCounter=Mathf.RoundToInt(parameters.midLifeCountTrigger*parameters.midLifeCounterStart);
		// The color is now based on transparent and is all white, but he color may change at design's discretion, so we keep handling strings for it:
		thoughtColorByPositivity=new Dictionary<bool, Color>(2);
		List<PeepBubbleColor> colorAtrributes=GameDataManager.GetListFromDatabase<PeepBubbleColor>("PeepBubbleColor");
		for(int i=0; i<colorAtrributes.Count; i++)
		{
			PeepBubbleColor nextAttribute=colorAtrributes[i];
			Color newTextColor=Color.white;
			// The success result is ignored. Later entries with the same isPositive value
			// overwrite earlier ones, so the last row for each key wins.
			ColorUtility.TryParseHtmlString(nextAttribute.color, out newTextColor);
			thoughtColorByPositivity[nextAttribute.isPositive]=newTextColor;
		}
		// Pure white is treated as unset. A positive color that is white, or absent, becomes blue,
		// which guarantees the true key exists.
		if(!thoughtColorByPositivity.ContainsKey(true) || thoughtColorByPositivity[true]==Color.white)
		{
			thoughtColorByPositivity[true]=Color.blue; // Unity's default blue :)
		}
		// The same rule applies to negatives. After this, both keys always exist.
		if(!thoughtColorByPositivity.ContainsKey(false) || thoughtColorByPositivity[false]==Color.white)
		{
			thoughtColorByPositivity[false]=Color.red; // Unity's default red :)
		}
		thoughtBubblesParent=null;
	}

	public static PeepsThoughtsDisplayManager Instance
	{
		get
		{
			return instance;
		}
	}

	public static void Initialize()
	{
		// This replaces any previous instance, which clears every counter and reloads all strings
		// and parameters. Instance stays null until this has run.
		instance=new PeepsThoughtsDisplayManager();
	}

	// We can't that in the constructor reliably because the card database might or might not be loaded:
	public void LoadLevelRequirementsFromCards()
	{
		infoCenterLevelRequirement=CardDatabase.GetCardByIdentificationName("Utilities_Information").levelUnlock;
		mechanicBoothlevelRequirement=CardDatabase.GetCardByIdentificationName("Utilities_Maintenance").levelUnlock;
	}

	/// <summary>
	/// Handles trigger and randomness checks for this type of thought.
	/// </summary>
	/// <returns>
	/// Whether the player should see this type of thought now or not.
	/// </returns>
	public bool ShouldPeepDisplayMidLifeMoodThought(int amountOfRidesDone)
	{
		// The window is inclusive on both ends. With midLifeTrigger 10 and midLifeRandom 2, ride
		// counts 8 through 12 qualify. The counter is shared by every peep, so it throttles across
		// the whole park rather than per peep.
		if(amountOfRidesDone>=parameters.midLifeTrigger-parameters.midLifeRandom
			&& amountOfRidesDone<=parameters.midLifeTrigger+parameters.midLifeRandom)
		{
			midLifeThoughtCounter++;
			// This fires on every midLifeCountTrigger-th qualifying call. After the reset, the
			// next firing needs that many calls again. Only the first firing depends on the
			// randomized starting value set in the constructor. With a count trigger of 5 and a
			// start of 0.6, the counter starts at 3, so it fires on the second qualifying call.
			if(midLifeThoughtCounter>=parameters.midLifeCountTrigger)
			{
				midLifeThoughtCounter=0;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// States other than the four listed give None, meaning no leaving thought.
	/// </summary>
	public PeepThoughtEventArgs.ThoughtType GetLeavingThought(PeepSatisfactionState peepSatisfactionState)
	{
		switch(peepSatisfactionState)
		{
			case PeepSatisfactionState.Euphoric:
				return PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkEuphoric;
			case PeepSatisfactionState.VeryHappy:
				return PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkVeryHappy;
			case PeepSatisfactionState.SlightlyHappy:
				return PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkSlightlyHappy;
			case PeepSatisfactionState.Neutral:
				return PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkNeutral;
		}
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	public PeepThoughtEventArgs.ThoughtType GetMoodThought(PeepSatisfactionState peepSatisfactionState)
	{
		switch(peepSatisfactionState)
		{
			case PeepSatisfactionState.Euphoric:
				return PeepThoughtEventArgs.ThoughtType.ReachedEuphoric;
			case PeepSatisfactionState.VeryHappy:
				return PeepThoughtEventArgs.ThoughtType.ReachedVeryHappy;
			case PeepSatisfactionState.SlightlyHappy:
				return PeepThoughtEventArgs.ThoughtType.ReachedSlightlyHappy;
			case PeepSatisfactionState.Neutral:
				return PeepThoughtEventArgs.ThoughtType.ReachedNeutral;
		}
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	/// <summary>
	/// Only the first need at gauge index 1 is reported, in the order Fun, Hygiene, Food. A peep
	/// critical on several needs shows just one thought.
	/// </summary>
	public PeepThoughtEventArgs.ThoughtType GetCriticalConditionThought(
		float peepFunSatisfaction, float peepFoodSatisfaction, float peepHygieneSatisfaction)
	{
		int peepNeedsGaugeState=SimulationParameters.GetPeepNeedGaugeIndex(peepFunSatisfaction);
		if(peepNeedsGaugeState==1)
		{
			return PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFun;
		}
		peepNeedsGaugeState=SimulationParameters.GetPeepNeedGaugeIndex(peepHygieneSatisfaction);
		if(peepNeedsGaugeState==1)
		{
			return PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionHygiene;
		}
		peepNeedsGaugeState=SimulationParameters.GetPeepNeedGaugeIndex(peepFoodSatisfaction);
		if(peepNeedsGaugeState==1)
		{
			return PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFood;
		}
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	/// <summary>
	/// Handles trigger and randomness checks for this type of thought.
	/// </summary>
	/// <returns>
	/// The thought to be displayed if any, or none if no thought should be shown as per the trigger and randomness checks.
	/// </returns>
	public PeepThoughtEventArgs.ThoughtType GetParkEntranceThought()
	{
		// Bonus types other than VeryCheap and VeryExpensive give None without touching any
		// counter.
		EntrancePriceBonusTypeEnum entranceBonusType=SimulationManager.Instance.GetEntrancePriceBonusStatus();
		PeepThoughtEventArgs.ThoughtType thoughtType
			=(entranceBonusType==EntrancePriceBonusTypeEnum.VeryCheap) ? PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryCheap
				: ((entranceBonusType==EntrancePriceBonusTypeEnum.VeryExpensive)
					? PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryExpensive : PeepThoughtEventArgs.ThoughtType.None);
		// Each bonus type keeps its own count. A streak of VeryCheap calls is not reset by a
		// VeryExpensive one, and the reverse is also true.
		if(thoughtType!=PeepThoughtEventArgs.ThoughtType.None)
		{
			int thoughtCounter=0;
			thoughtCounterByEntranceBonusType.TryGetValue(entranceBonusType, out thoughtCounter);
			// This is an every-Nth-call throttle, where N comes from the parameters. With N=3,
			// calls 1 and 2 store 1 and 2 and return None, and call 3 returns the thought.
			// Removing the entry equals a reset to zero, because TryGetValue yields 0 for a
			// missing key. An N of 1 or less fires on every call.
			if(thoughtCounter+1>=parameters.GetParkEntitiesParameter(thoughtType))
			{
				thoughtCounterByEntranceBonusType.Remove(entranceBonusType);
				return thoughtType;
			}
			thoughtCounterByEntranceBonusType[entranceBonusType]=thoughtCounter+1;
		}
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	/// <summary>
	/// Handles trigger and randomness checks for this type of thought.
	/// </summary>
	/// <returns>
	/// The thought to be displayed if any, or none if no thought should be shown as per the trigger and randomness checks.
	/// </returns>
	public PeepThoughtEventArgs.ThoughtType GetInfoBoothCoverageThought()
	{
		// The requirement stays 0 until LoadLevelRequirementsFromCards runs, so before that this
		// gate passes for any non-negative level.
		if(Account.Instance.PlayerLevel<infoCenterLevelRequirement)
		{
			return PeepThoughtEventArgs.ThoughtType.None;
		}
		float infoBoothCoverage=ParkManager.currentParkManager.GetWorld().GetInfoBoothPathCoverage();
		PeepThoughtEventArgs.ThoughtType thoughtType=PeepThoughtEventArgs.ThoughtType.None;
		// High needs coverage strictly above its trigger, and Low includes its trigger. Values in
		// between produce no thought and leave both counters unchanged.
		if(infoBoothCoverage>parameters.infoBoothCoverageHighTrigger)
		{
			thoughtType=PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageHigh;
		}
		else if(infoBoothCoverage<=parameters.infoBoothCoverageLowTrigger)
		{
			thoughtType=PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageLow;
		}
		if(thoughtType!=PeepThoughtEventArgs.ThoughtType.None)
		{
			int thoughtCounter=0;
			coverageCounterByThoughtType.TryGetValue(thoughtType, out thoughtCounter);
			// High and Low keep separate counts but share one threshold. A swing between them does
			// not reset the other side's count.
			if(thoughtCounter+1>=parameters.GetParkEntitiesParameter(PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageTrigger))
			{
				coverageCounterByThoughtType[thoughtType]=0;
				return thoughtType;
			}
			coverageCounterByThoughtType[thoughtType]=thoughtCounter+1;
		}
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	/// <summary>
	/// Handles trigger and randomness checks for this type of thought.
	/// </summary>
	/// <returns>
	/// The thought to be displayed if any, or none if no thought should be shown as per the trigger and randomness checks.
	/// </returns>
	public PeepThoughtEventArgs.ThoughtType GetMechanicBoothCoverage()
	{
		if(Account.Instance.PlayerLevel<mechanicBoothlevelRequirement)
		{
			return PeepThoughtEventArgs.ThoughtType.None;
		}
		float mechanicBoothCoverage=ParkManager.currentPark.GetMechanicBoothCoverage();
		if(mechanicBoothCoverage==-1)
		{
			return PeepThoughtEventArgs.ThoughtType.None; // Player doesn't have any Mechanic Booth
		}
		PeepThoughtEventArgs.ThoughtType thoughtType=PeepThoughtEventArgs.ThoughtType.None;
		// Unlike the info booth, the high trigger here is inclusive.
		if(mechanicBoothCoverage>=parameters.mechaBoothCoverageHighTrigger)
		{
			thoughtType=PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageHigh;
		}
		else if(mechanicBoothCoverage<=parameters.mechaBoothCoverageLowTrigger)
		{
			thoughtType=PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageLow;
		}
		if(thoughtType!=PeepThoughtEventArgs.ThoughtType.None)
		{
			int thoughtCounter=0;
			coverageCounterByThoughtType.TryGetValue(thoughtType, out thoughtCounter);
			if(thoughtCounter+1>=parameters.GetParkEntitiesParameter(
																	PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageTrigger))
			{
				coverageCounterByThoughtType[thoughtType]=0;
				return thoughtType;
			}
			coverageCounterByThoughtType[thoughtType]=thoughtCounter+1;
		}
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	/// <summary>
	/// Handles trigger and randomness checks for this type of thought.
	/// </summary>
	/// <returns>
	/// The thought to be displayed if any, or none if no thought should be shown as per the trigger and randomness checks.
	/// </returns>
	public PeepThoughtEventArgs.ThoughtType GetJanitorBoothCoverage()
	{
		float janitorBoothCoverage=InfluenceSystem.Instance.GetJanitorPercentageVisualCleanliness();
		// The float coverage is compared against the janitor system's sentinel for the case with
		// no booth.
		if(janitorBoothCoverage==JanitorSystem.DEFAULT_INT_INTIALIZATION_VALUE)
		{
			return PeepThoughtEventArgs.ThoughtType.None; // Player doesn't have any Janitor Booth
		}
		PeepThoughtEventArgs.ThoughtType thoughtType=PeepThoughtEventArgs.ThoughtType.None;
		if(janitorBoothCoverage>=parameters.janitorBoothCoverageHighTrigger)
		{
			thoughtType=PeepThoughtEventArgs.ThoughtType.JanitorCoverageHigh;
		}
		else if(janitorBoothCoverage<=parameters.janitorBoothCoverageLowTrigger)
		{
			thoughtType=PeepThoughtEventArgs.ThoughtType.JanitorCoverageLow;
		}
		if(thoughtType!=PeepThoughtEventArgs.ThoughtType.None)
		{
			int thoughtCounter=0;
			coverageCounterByThoughtType.TryGetValue(thoughtType, out thoughtCounter);
			if(thoughtCounter+1>=parameters.GetParkEntitiesParameter(
																	PeepThoughtEventArgs.ThoughtType.JanitorCoverageTrigger))
			{
				coverageCounterByThoughtType[thoughtType]=0;
				return thoughtType;
			}
			coverageCounterByThoughtType[thoughtType]=thoughtCounter+1;
		}
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	/// <summary>
	/// Handles trigger and randomness checks for this type of thought.
	/// </summary>
	/// <returns>
	/// The thought to be displayed if any, or none if no thought should be shown as per the trigger and randomness checks.
	/// </returns>
	public PeepThoughtEventArgs.ThoughtType GetJanitorDirtyTriggerThought()
	{
		// There is no level or coverage gate here, only the shared every-Nth-call throttle stored
		// under JanitorDirtyTrigger.
		PeepThoughtEventArgs.ThoughtType thoughtType=PeepThoughtEventArgs.ThoughtType.JanitorDirtyTrigger;
		int thoughtCounter=0;
		coverageCounterByThoughtType.TryGetValue(thoughtType, out thoughtCounter);
		if(thoughtCounter+1>=parameters.GetParkEntitiesParameter(thoughtType))
		{
			coverageCounterByThoughtType[thoughtType]=0;
			return thoughtType;
		}
		coverageCounterByThoughtType[thoughtType]=thoughtCounter+1;
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	public bool ShouldNoticeDecoration(ParkEntity parkEntity)
	{
		int decoValue=0;
		DecoratedBrick brick=parkEntity.construction.GetBrick<DecoratedBrick>();
		if(brick!=null)
		{
			decoValue=brick.DecoValue;
		}
		return decoValue>=parameters.decoratedValueTrigger*100;
	}

	/// <summary>
	/// Handles trigger and randomness checks for this type of thought.
	/// </summary>
	/// <returns>
	/// Whether the player should see this type of thought now or not.
	/// </returns>
	public bool ShouldDisplayThoughtAboutParkEntity(
		PeepThoughtEventArgs.ThoughtType thoughtType, ParkEntity parkEntityThoughtAbout)
	{
		// Entities with no UniqueId never show a thought and never create counter entries.
		if(parkEntityThoughtAbout.UniqueId==null)
		{
			return false;
		}
		if(thoughtType==PeepThoughtEventArgs.ThoughtType.DecorationFeedback)
		{
			int decoValue=0;
			DecoratedBrick brick=parkEntityThoughtAbout.construction.GetBrick<DecoratedBrick>();
			if(brick!=null)
			{
				decoValue=brick.DecoValue;
			}
			// The trigger is a fraction scaled by 100. A trigger of 0.5 requires a DecoValue of at
			// least 50. A construction without a DecoratedBrick counts as 0.
			if(decoValue<parameters.decoratedValueTrigger*100)
			{
				return false;
			}
		}
		else if(thoughtType==PeepThoughtEventArgs.ThoughtType.CannotRideNotConnected)
		{
			if(parkEntityThoughtAbout.ConnectedToEntrance)
			{
				return false;
			}
		}
		else if(thoughtType==PeepThoughtEventArgs.ThoughtType.CannotRideFullRide)
		{
			BasicBrick basicBrick=parkEntityThoughtAbout.construction.GetBrick<BasicBrick>();
			// A construction without a BasicBrick skips the load check and falls through to the
			// counter.
			if(basicBrick!=null && basicBrick.GetRideLoad()<parameters.fullRideState)
			{
				return false;
			}
		}
		// Counters are kept per entity UniqueId and per thought type. A dictionary created for a
		// new entity is stored only when the call does not fire. An entity's entry is dropped once
		// all its counters have fired, so the outer map holds only pending counts.
		string parkEntityKey=parkEntityThoughtAbout.UniqueId.ToString();
		Dictionary<PeepThoughtEventArgs.ThoughtType, int> parkEntityCounterDictionary;
		thoughtCounterByParkEntity.TryGetValue(parkEntityKey, out parkEntityCounterDictionary);
		int thoughtCounter=0;
		if(parkEntityCounterDictionary==null)
		{
			parkEntityCounterDictionary=new Dictionary<PeepThoughtEventArgs.ThoughtType, int>();
		}
		else
		{
			parkEntityCounterDictionary.TryGetValue(thoughtType, out thoughtCounter);
		}
		if(thoughtCounter+1>=parameters.GetParkEntitiesParameter(thoughtType))
		{
			parkEntityCounterDictionary.Remove(thoughtType);
			if(parkEntityCounterDictionary.Count==0)
			{
				thoughtCounterByParkEntity.Remove(parkEntityKey);
			}
			return true;
		}
		parkEntityCounterDictionary[thoughtType]=thoughtCounter+1;
		thoughtCounterByParkEntity[parkEntityKey]=parkEntityCounterDictionary;
		return false;
	}

	public PeepThoughtString GetMessageToDisplay(PeepThoughtEventArgs peepThought)
	{
		List<PeepThoughtString> filteredStrings;
		thoughtStrings.TryGetValue(peepThought.type, out filteredStrings);
		// Thought types with no entry, or with an empty list, yield null. GetThoughtTextColor maps
		// null to white.
		if(filteredStrings==null || filteredStrings.Count==0)
		{
			return null;
		}
		return filteredStrings[RandomNumberGenerator.Instance.Range(0, filteredStrings.Count)];
	}

	public void OnThoughtBubblesViewOpened(GameObject thoughtBubblesView)
	{
		thoughtBubblesParent=thoughtBubblesView;
	}

	public void OnThoughtBubblesViewClosed()
	{
		thoughtBubblesParent=null;
	}

	public void CreateThoughtBubble(PeepComponent thinkingPeep, PeepThoughtEventArgs peepThought)
	{
		// Without an open view there is no parent to attach to. The throttles below are also not
		// advanced in that case.
		if(thoughtBubblesParent==null || thinkingPeep.IsUsingRide())
		{
			return; // Ride View stills shows billboards for thinking Peeps still, maybe because it doesn't really know when the Peep is on the ride.
		}
		// ShouldDisplayThoughtAboutParkEntity is not a pure check, because each call advances that
		// entity's counter. It is reached only while the bubbles view is open and the peep is off
		// a ride, so thoughts raised at other times never count toward the throttle.
		if(peepThought.parkEntityThoughtAbout!=null
			&& !PeepsThoughtsDisplayManager.Instance.ShouldDisplayThoughtAboutParkEntity(peepThought.type, peepThought.parkEntityThoughtAbout))
		{
			return;
		}
		// Ride screen always considers the z axis maybe and make the bubble too small:
		GameObject peepThoughtBubbleInstance=UnityEngine.Object.Instantiate(Resources.Load<GameObject>(THOUGHT_BUBBLE_PATH));
		// Passing false keeps the prefab's local position, rotation and scale relative to the
		// view, instead of preserving its world transform.
		peepThoughtBubbleInstance.transform.SetParent(thoughtBubblesParent.transform, false);
		PeepThoughtBubbleComponent peepThoughtBubble=peepThoughtBubbleInstance.GetComponent<PeepThoughtBubbleComponent>();
		peepThoughtBubble.ConfigureThoughtBubble(thinkingPeep, peepThought);
	}

	public void OnThoughtBubblesViewTapped()
	{
		// We should destroy only the bubble that was displayed on this click... but we only display one at a time anyway for now:
		PeepThoughtBubbleComponent.DismissThoughtBubbleText();
	}

	public Color GetThoughtTextColor(PeepThoughtString messageToDisplay)
	{
		if(messageToDisplay==null)
		{
			return Color.white;
		}
		// The indexer cannot miss, because the constructor always fills both the true and false
		// keys.
		return thoughtColorByPositivity[messageToDisplay.isPositive];
	}
}
