/*
 * A serializable pair of an int price tolerance and its float weight.
 */
using System;

namespace Evrivik.RCTM.GeneratedEnums
{
	[Serializable]
	public class PeepGenerationPriceToleranceData
	{
		public int priceToleranceValue;
		public float priceToleranceWeight;
	}
}
