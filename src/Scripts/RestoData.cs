/*
 * A collectible entity with a FoodTypeEnum value plus per-level food and hygiene values.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class RestoData : CollectiblePEData
{
	public FoodTypeEnum foodType;
	public int[] food;
	public int[] hygiene;

	/// <summary>
	/// Gives false and 0 when the array is null or empty; otherwise the level is clamped, so with
	/// four entries level 9 reads index 3. Hygiene works the same way.
	/// </summary>
	public bool Food(int level, out int result)
	{
		if (this.food == null)
		{
			result = 0;
			return false;
		}
		if (this.food.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.food.Length - 1));
		result = this.food[levelIndex];
		return true;
	}

	public bool Hygiene(int level, out int result)
	{
		if (this.hygiene == null)
		{
			result = 0;
			return false;
		}
		if (this.hygiene.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.hygiene.Length - 1));
		result = this.hygiene[levelIndex];
		return true;
	}
}
