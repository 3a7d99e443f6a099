/*
 * A collectible shop with per-level fun. Fun returns false and 0 on a null or empty array, and
 * clamps the level otherwise.
 */
using System;

[Serializable]
public class ShopData : CollectiblePEData
{
	public int[] fun;

	public bool Fun(int level, out int result)
	{
		if (this.fun == null)
		{
			result = 0;
			return false;
		}
		if (this.fun.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.fun.Length - 1));
		result = this.fun[levelIndex];
		return true;
	}
}
