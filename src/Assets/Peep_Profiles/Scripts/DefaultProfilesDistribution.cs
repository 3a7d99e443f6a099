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

	public static void GetPeepGenerationData(out PeepGenerationProfileData profileData, out PeepGenerationPriceToleranceData priceToleranceData, out PeepGenerationFoodPreferenceData foodPreferenceData)
	{
		profileData = null;
		float num = 0f;
		float num2 = RandomNumberGenerator.Instance.Range(0f, 1f) * 100f;
		foreach (PeepGenerationProfileData peepGenerationProfileData in DefaultProfilesDistribution.peepsCategories)
		{
			if (num2 > num && num2 <= peepGenerationProfileData.profileWeight + num)
			{
				profileData = peepGenerationProfileData;
				break;
			}
			num += peepGenerationProfileData.profileWeight;
		}
		priceToleranceData = null;
		num = 0f;
		num2 = UnityEngine.Random.Range(0f, 1f) * 100f;
		foreach (PeepGenerationPriceToleranceData peepGenerationPriceToleranceData in DefaultProfilesDistribution.peepsPriceTolerances)
		{
			if (num2 > num && num2 <= peepGenerationPriceToleranceData.priceToleranceWeight + num)
			{
				priceToleranceData = peepGenerationPriceToleranceData;
				break;
			}
			num += peepGenerationPriceToleranceData.priceToleranceWeight;
		}
		foodPreferenceData = null;
		num = 0f;
		num2 = UnityEngine.Random.Range(0f, 1f) * 100f;
		foreach (PeepGenerationFoodPreferenceData peepGenerationFoodPreferenceData in DefaultProfilesDistribution.peepsFoodPreferences)
		{
			if (num2 > num && num2 <= peepGenerationFoodPreferenceData.foodPrefWeight + num)
			{
				foodPreferenceData = peepGenerationFoodPreferenceData;
				break;
			}
			num += peepGenerationFoodPreferenceData.foodPrefWeight;
		}
	}
}
