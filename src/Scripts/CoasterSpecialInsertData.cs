/*
 * Describes a special coaster insert: per-level excitement, intensity and nausea read through
 * level accessors, plus placing limitation, inversion, inverted spline, file and forced air time
 * fields that are read directly.
 */
using System;

[Serializable]
public class CoasterSpecialInsertData : BaseCoasterPartData
{
	public int[] excitement;
	public int[] intensity;
	public int[] nausea;
	public int[] placingLimitation;
	public int inversion;
	public bool invertedSpline;
	public string file;
	public int forceAirTime;

	/// <summary>
	/// A null or empty array gives false and 0. Otherwise level 1 maps to index 0, and any level
	/// past the end reads the last entry, as in Intensity and Nausea.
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
}
