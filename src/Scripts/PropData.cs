/*
 * An influenceable prop with per-level decoration. Decoration gives false and 0 on a null or empty
 * array, and otherwise clamps the 1-based level into range.
 */
using System;

[Serializable]
public class PropData : InfluenceablePEData
{
	public int[] decoration;

	public bool Decoration(int level, out int result)
	{
		if (this.decoration == null)
		{
			result = 0;
			return false;
		}
		if (this.decoration.Length == 0)
		{
			result = 0;
			return false;
		}
		int levelIndex = Math.Max(0, Math.Min(level - 1, this.decoration.Length - 1));
		result = this.decoration[levelIndex];
		return true;
	}
}
