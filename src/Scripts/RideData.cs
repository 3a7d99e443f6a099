/*
 * Collectible ride data with per-level durability, excitement, intensity and nausea arrays, each
 * read through its own accessor, alongside the storage and capacity accessors inherited from
 * CollectiblePEData.
 */
using System;

[Serializable]
public class RideData : CollectiblePEData
{
	public int[] durability;
	public int[] excitement;
	public int[] intensity;
	public int[] nausea;

	/// <summary>
	/// All four accessors share one rule: false and 0 for a null or empty array. Otherwise they use
	/// index level - 1 clamped to [0, Length - 1], so with two entries, levels 1, 2 and 7 read
	/// indices 0, 1 and 1.
	/// </summary>
	public bool Excitement(int level, out int result)
	{
		if (this.excitement == null)
		{
			result = 0;
			return false;
		}
		if (this.excitement.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.excitement.Length - 1));
		result = this.excitement[levelIndex];
		return true;
	}

	public bool Intensity(int level, out int result)
	{
		if (this.intensity == null)
		{
			result = 0;
			return false;
		}
		if (this.intensity.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.intensity.Length - 1));
		result = this.intensity[levelIndex];
		return true;
	}

	public bool Nausea(int level, out int result)
	{
		if (this.nausea == null)
		{
			result = 0;
			return false;
		}
		if (this.nausea.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.nausea.Length - 1));
		result = this.nausea[levelIndex];
		return true;
	}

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
