/*
 * Per-level storage bonus for a coaster station modifier. GetBonusStorage gives false and 0 on a
 * null or empty array, and clamps the level otherwise.
 */
using System;

[Serializable]
public class CoasterStationModifierData : BaseCoasterPartData
{
	public int[] storage;

	public bool GetBonusStorage(int level, out int result)
	{
		if (this.storage == null)
		{
			result = 0;
			return false;
		}
		if (this.storage.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.storage.Length - 1));
		result = this.storage[levelIndex];
		return true;
	}
}
