/*
 * Serializable unlock thresholds (level, heart) with a duration and two float boosts.
 */
using System;

namespace Evrivik.RCTM.GeneratedEnums
{
	[Serializable]
	public class PeepTrainBoostData
	{
		public int levelUnlock;
		public int heartUnlock;
		public float boostDuration;
		public float peepBoost;
		public float coinBoost;
	}
}
