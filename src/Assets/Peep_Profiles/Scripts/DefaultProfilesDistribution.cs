/*
 * Holds the peep generation tables read from the game database, and draws one profile, one price
 * tolerance and one food preference per call by a weighted roll. Initialize must run first,
 * because until then the three static lists are null and GetPeepGenerationData throws on its first
 * loop. The properties hand out the stored list objects themselves.
 */
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DefaultProfilesDistribution
{
	private static List<PeepGenerationProfileData> peepsCategories;

	private static List<PeepGenerationPriceToleranceData> peepsPriceTolerances;

	private static List<PeepGenerationFoodPreferenceData> peepsFoodPreferences;

	public static List<PeepGenerationProfileData> PeepsCategories
	{
		get
		{
			return DefaultProfilesDistribution.peepsCategories;
		}
	}

	public static List<PeepGenerationPriceToleranceData> PeepsPriceTolerances
	{
		get
		{
			return DefaultProfilesDistribution.peepsPriceTolerances;
		}
	}

	public static List<PeepGenerationFoodPreferenceData> PeepsFoodPreferences
	{
		get
		{
			return DefaultProfilesDistribution.peepsFoodPreferences;
		}
	}

	public static void Initialize()
	{
		DefaultProfilesDistribution.peepsCategories = GameDataManager.GetListFromDatabase<PeepGenerationProfileData>("PeepGenerationProfile");
		DefaultProfilesDistribution.peepsPriceTolerances = GameDataManager.GetListFromDatabase<PeepGenerationPriceToleranceData>("PeepGenerationPriceTolerance");
		DefaultProfilesDistribution.peepsFoodPreferences = GameDataManager.GetListFromDatabase<PeepGenerationFoodPreferenceData>("PeepGenerationFoodPref");
	}

	/// <summary>
	/// Each of the three picks rolls a value in [0, 100] and walks its list, taking the entry whose
	/// band (cumulative, cumulative + weight] holds the roll, so weights act as percentages.
	/// Example: with weights 50, 30, 20 and a roll of 65, band (0, 50] is skipped and the second
	/// entry is taken in (50, 80]. A roll of exactly 0, or one above the weight total, matches
	/// nothing and leaves that output null.
	/// </summary>
	public static void GetPeepGenerationData(out PeepGenerationProfileData profileData, out PeepGenerationPriceToleranceData priceToleranceData, out PeepGenerationFoodPreferenceData foodPreferenceData)
	{
		profileData = null;
		float cumulativeWeight = 0f;
		// This roll comes from RandomNumberGenerator.Instance, while the two rolls below use
		// UnityEngine.Random.
		float randomRoll = RandomNumberGenerator.Instance.Range(0f, 1f) * 100f;
		foreach (PeepGenerationProfileData peepGenerationProfileData in DefaultProfilesDistribution.peepsCategories)
		{
			if (randomRoll > cumulativeWeight && randomRoll <= peepGenerationProfileData.profileWeight + cumulativeWeight)
			{
				profileData = peepGenerationProfileData;
				break;
			}
			cumulativeWeight += peepGenerationProfileData.profileWeight;
		}
		priceToleranceData = null;
		cumulativeWeight = 0f;
		randomRoll = UnityEngine.Random.Range(0f, 1f) * 100f;
		foreach (PeepGenerationPriceToleranceData peepGenerationPriceToleranceData in DefaultProfilesDistribution.peepsPriceTolerances)
		{
			if (randomRoll > cumulativeWeight && randomRoll <= peepGenerationPriceToleranceData.priceToleranceWeight + cumulativeWeight)
			{
				priceToleranceData = peepGenerationPriceToleranceData;
				break;
			}
			cumulativeWeight += peepGenerationPriceToleranceData.priceToleranceWeight;
		}
		foodPreferenceData = null;
		cumulativeWeight = 0f;
		randomRoll = UnityEngine.Random.Range(0f, 1f) * 100f;
		foreach (PeepGenerationFoodPreferenceData peepGenerationFoodPreferenceData in DefaultProfilesDistribution.peepsFoodPreferences)
		{
			if (randomRoll > cumulativeWeight && randomRoll <= peepGenerationFoodPreferenceData.foodPrefWeight + cumulativeWeight)
			{
				foodPreferenceData = peepGenerationFoodPreferenceData;
				break;
			}
			cumulativeWeight += peepGenerationFoodPreferenceData.foodPrefWeight;
		}
	}
}
