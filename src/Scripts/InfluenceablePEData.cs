/*
 * Abstract base for park entities with a per-level range. Range returns false and 0 on a null or
 * empty array, and clamps the 1-based level otherwise.
 */
using System;

[Serializable]
public abstract class InfluenceablePEData : BaseParkEntityData
{
	public int[] range;

	public bool Range(int level, out int result)
	{
		if (this.range == null)
		{
			result = 0;
			return false;
		}
		if (this.range.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.range.Length - 1));
		result = this.range[levelIndex];
		return true;
	}
}
