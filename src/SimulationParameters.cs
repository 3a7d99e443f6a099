/*
 * Loads the simulation's tuning tables and single records from the game database into static
 * fields through Initialize, then serves them through static getters. While loading, Initialize
 * derives extra fields in place: percentages become fractions, minutes become seconds or hours,
 * thresholds become reciprocal factors, and satisfaction weights are summed. Initialize must run
 * before any getter, because several getters (the selection weights, park value penalties and the
 * threshold index lookups) read their fields without a null check. Most other getters fall back to
 * fixed defaults when their record is missing. The threshold lookups walk lists that are expected
 * to be sorted in ascending order.
 */
using Evrivik.RCTM.AI;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Core.AI.Math;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using System.Collections.Generic;
using UnityEngine;

public class SimulationParameters
{
	public const int INITIAL_SATISFACTION_FUN = 50;
	public const int INITIAL_SATISFACTION_FOOD = 50;
	public const int INITIAL_SATISFACTION_HYGIENE = 50;
	public const int INITIAL_OVERALL_SATISFACTION = 50;

	private static List<PeepOverallSatisfactionData> peepOverallSatisfaction;

	private static List<PeepNeedGaugeData> peepNeedGauge;

	private static List<EntrancePriceBonusData> entranceBonus;

	private static List<RidePriceRatioBonusInfo> ridePriceBonus;

	private static List<HygienePerRideData> hygienePerRide;

	private static List<RideEINChartData> rideEINChart;

	private static DefaultPriceData defaultPrice;

	private static ParkEntranceParametersData parkEntranceParameters;

	private static DecoBonusData decoBonus;

	private static FoodPreferenceBonusData foodPreferenceBonus;

	private static FirstTimeBonusData firstTimeBonus;

	private static PeepPrefIBonusData peepPrefIBonus;

	private static StayInRideData stayInRide;

	private static PeepChoiceListData peepChoiceListData;

	private static GeneralPeepStatsData generalPeepStats;

	private static PeepTravelOvertimeDecayData peepTravelOvertimeDecay;

	private static PeepActivityOvertimeDecayData peepActivityOvertimeDecay;

	private static List<float> fillToCollectPerLevel;

	private static ParkValueData parkValueData;

	private static List<PeepChoiceWeightListData> entitySelectionWeights;

	private static MarketingBonusData marketingBonus;

	private static PeepTrainBoostData peepTrainBoost;

	private static List<RideVisualLoadData> rideVisualLoadThresholds;

	/// <summary>
	/// Filled by Initialize from the ParkValue record, one entry per card type. Restaurants reuse
	/// the shop penalty.
	/// </summary>
	private static Dictionary<Evrivik.RCTM.GeneratedEnums.CardTypeEnum, float> repetingEntitiesPenalties;

	/// <summary>
	/// Weight per choice criterion, taken from the WeightList rows, or four equal weights of 25
	/// when there are no rows.
	/// </summary>
	private static Dictionary<Evrivik.RCTM.GeneratedEnums.ChoiceWeightTypeEnum, float> selectionCriteriaWeights;

	private static PeepRandomizationParameters peepRandomizationParameters;

	private static PeepNeedThresholdData peepNeedThresholdData;

	private static PeepSatisfactionWeightData peepSatisfactionWeightData;

	private static ParkLoadingData parkLoadingData;

	private static PushNoteData pushNoteData;

	private static List<JanitorModifierData> janitorModifierData;

	/// <summary>
	/// All state lives in static fields, so an instance carries nothing.
	/// </summary>
	public SimulationParameters()
	{
	}

	public static void Initialize()
	{
		SimulationParameters.peepOverallSatisfaction = GameDataManager.GetListFromDatabase<PeepOverallSatisfactionData>("OverallSatisfaction");
		SimulationParameters.peepNeedGauge = GameDataManager.GetListFromDatabase<PeepNeedGaugeData>("NeedGauge");
		SimulationParameters.entranceBonus = GameDataManager.GetListFromDatabase<EntrancePriceBonusData>("EntrancePriceBonus");
		// Each row is paired with the enum value at its position plus one, so the row order in the
		// database decides each row's status. Row 0 gets value 1, row 1 gets value 2, and so on.
		List<RidePriceRatioBonusData> priceRatioBonusList = GameDataManager.GetListFromDatabase<RidePriceRatioBonusData>("PriceRatioBonus");
		SimulationParameters.ridePriceBonus = new List<RidePriceRatioBonusInfo>();
		for (int i = 0; i < priceRatioBonusList.Count; i++)
		{
			RidePriceRatioBonusInfo ridePriceRatioBonusInfo = new RidePriceRatioBonusInfo(priceRatioBonusList[i], (EntrancePriceBonusTypeEnum)(i + 1));
			SimulationParameters.ridePriceBonus.Add(ridePriceRatioBonusInfo);
		}
		SimulationParameters.hygienePerRide = GameDataManager.GetListFromDatabase<HygienePerRideData>("HPerRide");
		SimulationParameters.rideEINChart = GameDataManager.GetListFromDatabase<RideEINChartData>("RideEINChart");
		SimulationParameters.defaultPrice = GameDataManager.GetInstanceFromDatabase<DefaultPriceData>("DefaultPrice");
		SimulationParameters.parkEntranceParameters = GameDataManager.GetInstanceFromDatabase<ParkEntranceParametersData>("ParkEntranceParameters");
		// Turns the stored percentage into a fraction, so 25 becomes 0.25.
		SimulationParameters.parkEntranceParameters.ParkEntranceIconMarkerCollectAmountPercentage = (float)SimulationParameters.parkEntranceParameters.ParkEntranceIconMarkerCollectAmount / 100f;
		SimulationParameters.decoBonus = GameDataManager.GetInstanceFromDatabase<DecoBonusData>("DecoBonus");
		SimulationParameters.foodPreferenceBonus = GameDataManager.GetInstanceFromDatabase<FoodPreferenceBonusData>("FoPerResto");
		SimulationParameters.firstTimeBonus = GameDataManager.GetInstanceFromDatabase<FirstTimeBonusData>("FirstTime");
		SimulationParameters.peepPrefIBonus = GameDataManager.GetInstanceFromDatabase<PeepPrefIBonusData>("PrefIBonus");
		SimulationParameters.peepChoiceListData = GameDataManager.GetInstanceFromDatabase<PeepChoiceListData>("ChoiceList");
		SimulationParameters.peepTravelOvertimeDecay = GameDataManager.GetInstanceFromDatabase<PeepTravelOvertimeDecayData>("TravelOvertimeDecay");
		SimulationParameters.peepActivityOvertimeDecay = GameDataManager.GetInstanceFromDatabase<PeepActivityOvertimeDecayData>("ActivityOvertimeDecay");
		// The rows are flattened into a plain list of per-level values in row order. A null result
		// leaves the list empty, which makes GetFillToCollectValue fall back to 0.1.
		List<FillToCollectData> fillToCollectList = GameDataManager.GetListFromDatabase<FillToCollectData>("FillToCollect");
		SimulationParameters.fillToCollectPerLevel = new List<float>();
		if (fillToCollectList != null)
		{
			int i = 0;
			int count = fillToCollectList.Count;
			while (i < count)
			{
				SimulationParameters.fillToCollectPerLevel.Add(fillToCollectList[i].fillToCollect);
				i++;
			}
		}
		SimulationParameters.stayInRide = GameDataManager.GetInstanceFromDatabase<StayInRideData>("StayInRide");
		// Any non-positive time is replaced by one minute before the seconds are derived, so 2.5
		// minutes gives 150 seconds. A missing record makes the time getters return 1 instead.
		if (SimulationParameters.stayInRide != null)
		{
			if (SimulationParameters.stayInRide.inRideTime <= 0f)
			{
				SimulationParameters.stayInRide.inRideTime = 1f;
			}
			if (SimulationParameters.stayInRide.visualInRideTime <= 0f)
			{
				SimulationParameters.stayInRide.visualInRideTime = 1f;
			}
			SimulationParameters.stayInRide.inRideTimeInSeconds = SimulationParameters.stayInRide.inRideTime * 60f;
			SimulationParameters.stayInRide.visualInRideTimeInSeconds = SimulationParameters.stayInRide.visualInRideTime * 60f;
		}
		SimulationParameters.entitySelectionWeights = GameDataManager.GetListFromDatabase<PeepChoiceWeightListData>("WeightList");
		SimulationParameters.selectionCriteriaWeights = new Dictionary<ChoiceWeightTypeEnum, float>();
		if (SimulationParameters.entitySelectionWeights.Count > 0)
		{
			for (int i = 0; i < SimulationParameters.entitySelectionWeights.Count; i++)
			{
				// Each type may appear only once in WeightList, because Dictionary.Add throws on a
				// duplicate key.
				SimulationParameters.selectionCriteriaWeights.Add(SimulationParameters.entitySelectionWeights[i].type, (float)SimulationParameters.entitySelectionWeights[i].weight);
			}
		}
		else
		{
			// With no rows, the four criteria get equal weight.
			SimulationParameters.selectionCriteriaWeights.Add(ChoiceWeightTypeEnum.Ipref, 25f);
			SimulationParameters.selectionCriteriaWeights.Add(ChoiceWeightTypeEnum.Level, 25f);
			SimulationParameters.selectionCriteriaWeights.Add(ChoiceWeightTypeEnum.PriceRatio, 25f);
			SimulationParameters.selectionCriteriaWeights.Add(ChoiceWeightTypeEnum.Recent, 25f);
		}
		SimulationParameters.parkValueData = GameDataManager.GetInstanceFromDatabase<ParkValueData>("ParkValue");
		SimulationParameters.repetingEntitiesPenalties = new Dictionary<Evrivik.RCTM.GeneratedEnums.CardTypeEnum, float>();
		// Card types not added here get a penalty of 0 from GetParkValuePenalty.
		SimulationParameters.repetingEntitiesPenalties.Add(Evrivik.RCTM.GeneratedEnums.CardTypeEnum.FlatRide, SimulationParameters.parkValueData.ridePlacedPenality);
		SimulationParameters.repetingEntitiesPenalties.Add(Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Shop, SimulationParameters.parkValueData.shopPlacedPenality);
		SimulationParameters.repetingEntitiesPenalties.Add(Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Resto, SimulationParameters.parkValueData.shopPlacedPenality);
		SimulationParameters.repetingEntitiesPenalties.Add(Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Prop, SimulationParameters.parkValueData.propPlacedPenality);
		SimulationParameters.marketingBonus = GameDataManager.GetInstanceFromDatabase<MarketingBonusData>("Marketing");
		SimulationParameters.peepTrainBoost = GameDataManager.GetInstanceFromDatabase<PeepTrainBoostData>("PeepTrainBoost");
		SimulationParameters.rideVisualLoadThresholds = GameDataManager.GetListFromDatabase<RideVisualLoadData>("RideVisualLoad");
		SimulationParameters.generalPeepStats = GameDataManager.GetInstanceFromDatabase<GeneralPeepStatsData>("GeneralPeepStats");
		// Converts minutes to hours, so 90 becomes 1.5.
		SimulationParameters.generalPeepStats.maxStayingTimeInHours = (float)SimulationParameters.generalPeepStats.maxStayingTime / 60f;
		SimulationParameters.peepRandomizationParameters = GameDataManager.GetInstanceFromDatabase<PeepRandomizationParameters>("PeepRandomizationParameters");
		SimulationParameters.peepNeedThresholdData = GameDataManager.GetInstanceFromDatabase<PeepNeedThresholdData>("NeedThreshold");
		// The factor is 100 divided by the threshold, so a threshold of 40 gives 2.5. A
		// non-positive threshold skips the division and leaves the factor as loaded.
		if (SimulationParameters.peepNeedThresholdData.food > 0f)
		{
			SimulationParameters.peepNeedThresholdData.foodFactor = 100f / SimulationParameters.peepNeedThresholdData.food;
		}
		if (SimulationParameters.peepNeedThresholdData.hygiene > 0f)
		{
			SimulationParameters.peepNeedThresholdData.hygieneFactor = 100f / SimulationParameters.peepNeedThresholdData.hygiene;
		}
		SimulationParameters.peepSatisfactionWeightData = GameDataManager.GetInstanceFromDatabase<PeepSatisfactionWeightData>("PeepSatisfactionWeightData");
		// The sum of the three weights is kept so callers can normalise by it. It is forced to 1
		// when it is not positive, so dividing by it stays defined.
		SimulationParameters.peepSatisfactionWeightData.sumSatisfactionWeight = SimulationParameters.peepSatisfactionWeightData.funSatisfactionWeight + SimulationParameters.peepSatisfactionWeightData.satietySatisfactionWeight + SimulationParameters.peepSatisfactionWeightData.hygieneSatisfactionWeight;
		if (SimulationParameters.peepSatisfactionWeightData.sumSatisfactionWeight <= 0)
		{
			SimulationParameters.peepSatisfactionWeightData.sumSatisfactionWeight = 1;
		}
		SimulationParameters.parkLoadingData = GameDataManager.GetInstanceFromDatabase<ParkLoadingData>("ParkLoading");
		// The loaded value is multiplied by 60, so 2 becomes 120.
		SimulationParameters.parkLoadingData.simulationConvergingTimeInMin = 60f * SimulationParameters.parkLoadingData.simulationConvergingTime;
		SimulationParameters.pushNoteData = GameDataManager.GetInstanceFromDatabase<PushNoteData>("PushNote");
		SimulationParameters.janitorModifierData = GameDataManager.GetListFromDatabase<JanitorModifierData>("JanitorModfier");
	}

	/// <summary>
	/// Returns a copy of the weights, so a caller can change the result without altering the shared
	/// table.
	/// </summary>
	public static Dictionary<ChoiceWeightTypeEnum, float> GetEntitySelectionWeights()
	{
		Dictionary<ChoiceWeightTypeEnum, float> dictionary = new Dictionary<ChoiceWeightTypeEnum, float>();
		using (Dictionary<ChoiceWeightTypeEnum, float>.Enumerator enumerator = SimulationParameters.selectionCriteriaWeights.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<ChoiceWeightTypeEnum, float> current = enumerator.Current;
				dictionary.Add(current.Key, current.Value);
			}
		}
		return dictionary;
	}

	public static ParkEntranceParametersData GetParkEntranceParameters()
	{
		return SimulationParameters.parkEntranceParameters;
	}

	public static MarketingBonusData GetMarketingBonusValue()
	{
		return SimulationParameters.marketingBonus;
	}

	public static PeepTrainBoostData GetPeepTrainBoostValue()
	{
		return SimulationParameters.peepTrainBoost;
	}

	/// <summary>
	/// Returns 0 for a card type that has no entry.
	/// </summary>
	public static float GetParkValuePenalty(Evrivik.RCTM.GeneratedEnums.CardTypeEnum type)
	{
		return (!SimulationParameters.repetingEntitiesPenalties.ContainsKey(type)) ? 0f : SimulationParameters.repetingEntitiesPenalties[type];
	}

	/// <summary>
	/// Starts at row 1 and stops at the first row whose minimum is above the load, then returns the
	/// row before it. With minimums [0, 0.3, 0.7] and a load of 0.5, the loop stops at i = 2 and
	/// returns row 1. A load below row 1's minimum gives row 0, and a load above every minimum
	/// gives the last row, so the list needs at least one row.
	/// </summary>
	public static RideVisualLoadData GetRideVisualLoadThresholds(float load)
	{
		int i = 1;
		for (; i < SimulationParameters.rideVisualLoadThresholds.Count; i++)
		{
			RideVisualLoadData rideVisualLoadData = SimulationParameters.rideVisualLoadThresholds[i];
			if (load < rideVisualLoadData.loadTresholdMin)
			{
				break;
			}
		}
		return SimulationParameters.rideVisualLoadThresholds[i - 1];
	}

	/// <summary>
	/// Uses the same scan as the load thresholds but returns the row index. With minimums [0, 20,
	/// 50], a factor of 60 runs past the end and returns 2.
	/// </summary>
	public static int GetPeepOverallSatisfactionIndex(float factor)
	{
		int i = 1;
		for (; i < SimulationParameters.peepOverallSatisfaction.Count; i++)
		{
			PeepOverallSatisfactionData peepOverallSatisfactionData = SimulationParameters.peepOverallSatisfaction[i];
			if (factor < peepOverallSatisfactionData.satisfactionTresholdMin)
			{
				break;
			}
		}
		return i - 1;
	}

	/// <summary>
	/// Returns the gauge row index by the same scan, for use with GetPeepNeedGaugeValue.
	/// </summary>
	public static int GetPeepNeedGaugeIndex(float factor)
	{
		int i = 1;
		for (; i < SimulationParameters.peepNeedGauge.Count; i++)
		{
			PeepNeedGaugeData peepNeedGaugeData = SimulationParameters.peepNeedGauge[i];
			if (factor < peepNeedGaugeData.satisfactionTresholdMin)
			{
				break;
			}
		}
		return i - 1;
	}

	public static float GetPeepNeedGaugeValue(int index, bool higherLimit = false)
	{
		// Clamps the index to the range 0 to 4, so 7 reads row 4 and -1 reads row 0. The gauge
		// table must therefore hold at least five rows. Passing higherLimit selects the row's
		// maximum instead of its minimum.
		int gaugeIndex = Mathf.Max(0, Mathf.Min(4, index));
		return (!higherLimit) ? SimulationParameters.peepNeedGauge[gaugeIndex].satisfactionTresholdMin : SimulationParameters.peepNeedGauge[gaugeIndex].satisfactionTresholdMax;
	}

	public static EntrancePriceBonusData GetBestEntrancePriceBonus()
	{
		// The first row is treated as the best bonus. Returns null when the list is missing or
		// empty.
		return (SimulationParameters.entranceBonus == null || SimulationParameters.entranceBonus.Count <= 0) ? null : SimulationParameters.entranceBonus[0];
	}

	public static EntrancePriceBonusTypeEnum GetBestEntrancePriceBonusEnumValue()
	{
		return EntrancePriceBonusTypeEnum.VeryCheap;
	}

	/// <summary>
	/// Returns the first row whose maximum ratio is at least priceDiff. With maximums [0.8, 1.0,
	/// 1.5], a priceDiff of 1.2 returns row 2. A priceDiff above every maximum returns the last
	/// row, and a null or empty list returns null.
	/// </summary>
	public static EntrancePriceBonusData GetEntrancePriceBonus(float priceDiff)
	{
		EntrancePriceBonusData entrancePriceBonusData = null;
		if (SimulationParameters.entranceBonus != null)
		{
			for (int i = 0; i < SimulationParameters.entranceBonus.Count; i++)
			{
				entrancePriceBonusData = SimulationParameters.entranceBonus[i];
				if (priceDiff <= entrancePriceBonusData.parkPriceRatioTresholdMax)
				{
					return entrancePriceBonusData;
				}
			}
		}
		return entrancePriceBonusData;
	}

	/// <summary>
	/// Scans the ride price rows the same way, returning the first row whose maximum is at least
	/// priceDiff. If none qualifies it returns the last row, and it returns null when nothing is
	/// scanned.
	/// </summary>
	public static RidePriceRatioBonusInfo GetRidePriceBonus(float priceDiff)
	{
		RidePriceRatioBonusInfo ridePriceRatioBonusInfo = null;
		if (SimulationParameters.entranceBonus != null)
		{
			for (int i = 0; i < SimulationParameters.ridePriceBonus.Count; i++)
			{
				ridePriceRatioBonusInfo = SimulationParameters.ridePriceBonus[i];
				if (priceDiff <= ridePriceRatioBonusInfo.ridePriceBonus.priceDiffTresholdMax)
				{
					return ridePriceRatioBonusInfo;
				}
			}
		}
		return ridePriceRatioBonusInfo;
	}

	/// <summary>
	/// When the default price record is missing, the root value falls back to 1 and the starting
	/// price to 1.
	/// </summary>
	public static float GetDefaultEntranceRootValue()
	{
		return (SimulationParameters.defaultPrice == null) ? 1f : SimulationParameters.defaultPrice.rootValue;
	}

	public static int GetDefaultStartingPriceValue()
	{
		return (SimulationParameters.defaultPrice == null) ? 1 : SimulationParameters.defaultPrice.startingPrice;
	}

	/// <summary>
	/// When their records are missing, the deco, food preference and first-time bonuses fall back
	/// to 0.
	/// </summary>
	public static float GetDecoBonusValue()
	{
		return (SimulationParameters.decoBonus == null) ? 0f : SimulationParameters.decoBonus.decoBonusMulti;
	}

	public static int GetFoodPreferenceBonusValue()
	{
		return (SimulationParameters.foodPreferenceBonus == null) ? 0 : SimulationParameters.foodPreferenceBonus.foodPrefBonus;
	}

	public static int GetFirstTimeBonusValue()
	{
		return (SimulationParameters.firstTimeBonus == null) ? 0 : SimulationParameters.firstTimeBonus.firstTimeBonus;
	}

	/// <summary>
	/// Returns the bonus of the first row whose maximum intensity is at least the given nausea, or
	/// the last row's bonus when nausea exceeds every maximum. Returns 1 when there are no rows.
	/// </summary>
	public static float GetHygieneBonusValue(float nausea)
	{
		HygienePerRideData hygienePerRideData = null;
		if (SimulationParameters.hygienePerRide != null)
		{
			for (int i = 0; i < SimulationParameters.hygienePerRide.Count; i++)
			{
				hygienePerRideData = SimulationParameters.hygienePerRide[i];
				if (nausea <= hygienePerRideData.intensityTresholdMax)
				{
					return hygienePerRideData.hygieneNBonus;
				}
			}
		}
		if (hygienePerRideData == null)
		{
			return 1f;
		}
		return hygienePerRideData.hygieneNBonus;
	}

	/// <summary>
	/// The index of the first chart row whose range contains the intensity is cast straight to the
	/// preference enum, so the row order must match the enum order. Values outside every range,
	/// including gaps between rows, and an empty chart give Extreme.
	/// </summary>
	public static PeepCategory.RidePreference GetRideIntensityType(float intensity)
	{
		if (SimulationParameters.rideEINChart == null || SimulationParameters.rideEINChart.Count == 0)
		{
			return PeepCategory.RidePreference.Extreme;
		}
		int count = SimulationParameters.rideEINChart.Count;
		for (int i = 0; i < count; i++)
		{
			RideEINChartData rideEINChartData = SimulationParameters.rideEINChart[i];
			if (intensity >= rideEINChartData.scaleTresholdMin && intensity <= rideEINChartData.scaleTresholdMax)
			{
				return (PeepCategory.RidePreference)i;
			}
		}
		return PeepCategory.RidePreference.Extreme;
	}

	public static bool IsPreferredIntensity(float intensity, PeepCategory.RidePreference peepPreference)
	{
		if (SimulationParameters.rideEINChart == null || SimulationParameters.rideEINChart.Count == 0)
		{
			return false;
		}
		// The chart row is picked by the preference's enum value, so the chart must hold a row for
		// that value.
		RideEINChartData rideEINChartData = SimulationParameters.rideEINChart[(int)peepPreference];
		return intensity >= rideEINChartData.scaleTresholdMin && intensity <= rideEINChartData.scaleTresholdMax;
	}

	/// <summary>
	/// Returns the under, over or on bonus depending on where the intensity lies relative to the
	/// preference's chart range. Returns 0 when the chart is missing, too short for the preference,
	/// or the bonus record is missing.
	/// </summary>
	public static int GetIPrefBonusValue(float intensity, PeepCategory.RidePreference peepPreference)
	{
		if (SimulationParameters.rideEINChart == null || SimulationParameters.rideEINChart.Count == 0 || SimulationParameters.rideEINChart.Count <= (int)peepPreference || SimulationParameters.peepPrefIBonus == null)
		{
			return 0;
		}
		RideEINChartData rideEINChartData = SimulationParameters.rideEINChart[(int)peepPreference];
		if (intensity < rideEINChartData.scaleTresholdMin)
		{
			return SimulationParameters.peepPrefIBonus.underIPrefBonus;
		}
		if (intensity > rideEINChartData.scaleTresholdMax)
		{
			return SimulationParameters.peepPrefIBonus.overIPrefBonus;
		}
		return SimulationParameters.peepPrefIBonus.onIPrefBonus;
	}

	/// <summary>
	/// Passing true reads the simulated in-ride time, and false reads the visual one. Both getters
	/// return 1 when the record is missing.
	/// </summary>
	public static float GetTimeInEntityInMinutes(bool forVirtualPeep)
	{
		if (SimulationParameters.stayInRide == null)
		{
			return 1f;
		}
		return (!forVirtualPeep) ? SimulationParameters.stayInRide.visualInRideTime : SimulationParameters.stayInRide.inRideTime;
	}

	public static float GetTimeInEntityInSeconds(bool forVirtualPeep)
	{
		if (SimulationParameters.stayInRide == null)
		{
			return 1f;
		}
		return (!forVirtualPeep) ? SimulationParameters.stayInRide.visualInRideTimeInSeconds : SimulationParameters.stayInRide.inRideTimeInSeconds;
	}

	/// <summary>
	/// When its record is missing, this getter and the general peep stat getters below all fall
	/// back to 1.
	/// </summary>
	public static int GetPeepChoiceListSize()
	{
		if (SimulationParameters.peepChoiceListData == null)
		{
			return 1;
		}
		return SimulationParameters.peepChoiceListData.amountPerList;
	}

	public static int GetPeepWalkingSpeed()
	{
		if (SimulationParameters.generalPeepStats == null)
		{
			return 1;
		}
		return SimulationParameters.generalPeepStats.walkingSpeed;
	}

	public static int GetPeepParkKnowledge()
	{
		if (SimulationParameters.generalPeepStats == null)
		{
			return 1;
		}
		return SimulationParameters.generalPeepStats.parkKnowledge;
	}

	public static int GetPeepMaxStayingTimeInMinutes()
	{
		if (SimulationParameters.generalPeepStats == null)
		{
			return 1;
		}
		return SimulationParameters.generalPeepStats.maxStayingTime;
	}

	public static float GetPeepMaxStayingTimeInHours()
	{
		if (SimulationParameters.generalPeepStats == null)
		{
			return 1f;
		}
		return SimulationParameters.generalPeepStats.maxStayingTimeInHours;
	}

	/// <summary>
	/// When the record is missing, a fresh default instance is built on every call and is not
	/// stored.
	/// </summary>
	public static PeepTravelOvertimeDecayData GetPeepTravelOvertimeDecayData()
	{
		if (SimulationParameters.peepTravelOvertimeDecay == null)
		{
			return new PeepTravelOvertimeDecayData();
		}
		return SimulationParameters.peepTravelOvertimeDecay;
	}

	public static PeepActivityOvertimeDecayData GetPeepActivityOvertimeDecayData()
	{
		if (SimulationParameters.peepActivityOvertimeDecay == null)
		{
			return new PeepActivityOvertimeDecayData();
		}
		return SimulationParameters.peepActivityOvertimeDecay;
	}

	/// <summary>
	/// Levels start at 1, so level 1 reads entry 0. At least ten entries are required. With fewer
	/// entries, or an empty list, every level gets 0.1.
	/// </summary>
	public static float GetFillToCollectValue(int cardLevel)
	{
		if (SimulationParameters.fillToCollectPerLevel == null)
		{
			return 0.1f;
		}
		if (SimulationParameters.fillToCollectPerLevel != null && SimulationParameters.fillToCollectPerLevel.Count > 9)
		{
			return SimulationParameters.fillToCollectPerLevel[cardLevel - 1];
		}
		return 0.1f;
	}

	public static PeepRandomizationParameters GetPeepRandomizationParameters()
	{
		return SimulationParameters.peepRandomizationParameters;
	}

	public static PeepNeedThresholdData GetPeepNeedThresholdData()
	{
		return SimulationParameters.peepNeedThresholdData;
	}

	public static PeepSatisfactionWeightData GetPeepSatisfactionWeightData()
	{
		return SimulationParameters.peepSatisfactionWeightData;
	}

	public static ParkLoadingData GetParkLoadingData()
	{
		return SimulationParameters.parkLoadingData;
	}

	/// <summary>
	/// This value and the three after it are fixed in code rather than loaded from the database.
	/// </summary>
	public static float GetForceReloadDeltaTimeInMinutes()
	{
		return 5f;
	}

	public static float GetInternetConnectionCheckTimeInMinutes()
	{
		return 2f;
	}

	public static float GetDailyRewardTimeIntervalInHours()
	{
		return 4f;
	}

	public static float GetVideoRewardTimeIntervalInMinutes()
	{
		return 0.5f;
	}

	/// <summary>
	/// Creates a default record when none was loaded. It also replaces non-positive triggers with
	/// 0.25 and 0.5, writing them into the shared record so later calls see the repaired values.
	/// </summary>
	public static PushNoteData GetPushNoteData()
	{
		if (SimulationParameters.pushNoteData == null)
		{
			SimulationParameters.pushNoteData = new PushNoteData();
		}
		if (SimulationParameters.pushNoteData.pNBrokenTrigger <= 0f)
		{
			SimulationParameters.pushNoteData.pNBrokenTrigger = 0.25f;
		}
		if (SimulationParameters.pushNoteData.pNFullRideTrigger <= 0f)
		{
			SimulationParameters.pushNoteData.pNFullRideTrigger = 0.5f;
		}
		return SimulationParameters.pushNoteData;
	}

	public static List<JanitorModifierData> GetJanitorModifierDatas()
	{
		return SimulationParameters.janitorModifierData;
	}

	/// <summary>
	/// Pairs one price-ratio row with the status that Initialize assigns from the row's position.
	/// </summary>
	public class RidePriceRatioBonusInfo
	{
		public RidePriceRatioBonusData ridePriceBonus;

		public EntrancePriceBonusTypeEnum status;

		public RidePriceRatioBonusInfo(RidePriceRatioBonusData ridePriceBonus, EntrancePriceBonusTypeEnum status)
		{
			this.ridePriceBonus = ridePriceBonus;
			this.status = status;
		}
	}
}
