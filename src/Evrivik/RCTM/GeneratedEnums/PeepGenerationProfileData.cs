/*
 * A serializable pair of a PeepAgeProfileTypeEnum value and its float weight.
 */
using System;

namespace Evrivik.RCTM.GeneratedEnums
{
	[Serializable]
	public class PeepGenerationProfileData
	{
		public PeepAgeProfileTypeEnum profileValue;
		public float profileWeight;
	}
}
