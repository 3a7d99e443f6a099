/// <summary>
/// The one random source of the peeps' simulation (choices, profiles, thoughts).
/// </summary>
public class RandomNumberGenerator
{
	private static RandomNumberGenerator instance;

	private readonly System.Random random;

	private RandomNumberGenerator()
	{
		random = new System.Random();
	}

	public static RandomNumberGenerator Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new RandomNumberGenerator();
			}
			return instance;
		}
	}

	/// <summary>
	/// An integer from min (inclusive) to max (exclusive), as UnityEngine.Random.Range does for integers.
	/// </summary>
	public int Range(int min, int max)
	{
		lock (random)
		{
			return max <= min ? min : random.Next(min, max);
		}
	}

	/// <summary>
	/// A float from min to max, both inclusive.
	/// </summary>
	public float Range(float min, float max)
	{
		lock (random)
		{
			return min + (float)random.NextDouble() * (max - min);
		}
	}
}
