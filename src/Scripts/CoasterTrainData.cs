/*
 * Per-level maximum capacity of a coaster train. MaxCapacity returns false and 0 for a null or
 * empty array, and otherwise clamps the 1-based level into range.
 */
using System;

[Serializable]
public class CoasterTrainData : BaseCoasterPartData
{
	public int[] maxCapacity;

	public bool MaxCapacity(int level, out int result)
	{
		if (this.maxCapacity == null)
		{
			result = 0;
			return false;
		}
		if (this.maxCapacity.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.maxCapacity.Length - 1));
		result = this.maxCapacity[levelIndex];
		return true;
	}
}
