/*
 * A serializable pair of a FoodTypeEnum value and its float weight.
 */
using System;

namespace Evrivik.RCTM.GeneratedEnums
{
	[Serializable]
	public class PeepGenerationFoodPreferenceData
	{
		public FoodTypeEnum foodPrefValue;
		public float foodPrefWeight;
	}
}
