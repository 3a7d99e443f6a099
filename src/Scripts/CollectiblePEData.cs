/*
 * Abstract base for collectible park entities, adding a default price plus per-level storage and
 * maximum capacity. RideData, RestoData, ShopData and CoasterStationData derive from it.
 */
using System;

[Serializable]
public abstract class CollectiblePEData : BaseParkEntityData
{
	public int defaultPrice;
	public int[] storage;
	public int[] maxCapacity;

	/// <summary>
	/// The level counts from 1 and is clamped, so level 0 reads the first entry and any level past
	/// the end reads the last. MaxCapacity works the same way.
	/// </summary>
	public bool Storage(int level, out int result)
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
