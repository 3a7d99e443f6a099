/*
 * An influenceable entity with a per-level durability bonus. DurabilityBonus returns false and 0
 * when the array is null or empty, and clamps the level otherwise.
 */
using System;

[Serializable]
public class MaintenanceData : InfluenceablePEData
{
	public int[] durabilityBonus;

	public bool DurabilityBonus(int level, out int result)
	{
		if (this.durabilityBonus == null)
		{
			result = 0;
			return false;
		}
		if (this.durabilityBonus.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.durabilityBonus.Length - 1));
		result = this.durabilityBonus[levelIndex];
		return true;
	}
}
