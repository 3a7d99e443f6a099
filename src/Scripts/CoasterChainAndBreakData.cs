/*
 * Adds per-level durability to a coaster part. Durability returns false and 0 for a null or empty
 * array, and otherwise clamps the 1-based level to the array's bounds.
 */
using System;

[Serializable]
public class CoasterChainAndBreakData : BaseCoasterPartData
{
	public int[] durability;

	public bool Durability(int level, out int result)
	{
		if (this.durability == null)
		{
			result = 0;
			return false;
		}
		if (this.durability.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.durability.Length - 1));
		result = this.durability[levelIndex];
		return true;
	}
}
