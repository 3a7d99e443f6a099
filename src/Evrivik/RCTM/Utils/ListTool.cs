/*
 * List helper that shuffles a list in place with a Fisher–Yates pass driven by UnityEngine.Random.
 */
using System.Collections.Generic;

namespace Evrivik.RCTM.Utils {

public class ListTool
{


	public ListTool ()
	{
	}

	public static void Shuffle <T>(List<T> alpha)
	{
		if(alpha.Count > 1)
		{
			for (int i = 0; i < alpha.Count; i += 1) 
			{
				T temp = alpha[i];
				// Random.Range with int arguments excludes the maximum, so the index falls in [i,
				// Count). Allowing i itself is what keeps every ordering equally likely.
				int randomIndex = UnityEngine.Random.Range(i, alpha.Count);
				alpha[i] = alpha[randomIndex];
				alpha[randomIndex] = temp;
			}
		}
	}
}

}
