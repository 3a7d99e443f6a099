/*
 * Builds one fence piece under this object: both sixteen-entry charts are read at the same pattern
 * index, one choosing the FenceShape taken from the FenceResource for the type ID, the other a
 * count of quarter turns.
 */
using UnityEngine;

public class Fence : MonoBehaviour
{
	private GameObject fenceObject;
	
	public static readonly int DONT_DRAW_ID = -1;
	public static readonly int NO_FENCE = 0;
	
	public static readonly int[] FENCE_PATTERN_CHART = new int[] {  NO_FENCE,	NO_FENCE,	NO_FENCE,	1,
																	NO_FENCE,	NO_FENCE, 	1,			2,
																	NO_FENCE,	1,			NO_FENCE,	2,
																	1,			2,			2,			3 };
	
	
	public static readonly int[] FENCE_PATTERN_ROTATION_CHART = 	new int[] {	0,	1,	0,	2,
																				1,	1,	1,	3,
																				0,	3,	0,	0,
																				0,	1,	2,	0	};
	
	public void ApplyFencePattern(int fencePattern, int fenceTypeID)
	{
        // Out-of-range patterns return before the destroy step, so any existing piece is left
        // untouched.
        if(fencePattern > 15 || fencePattern < NO_FENCE)
        {
            return;
        }

		if(fenceObject != null)
		{
			Destroy(fenceObject);
		}
		
		// Checked after the destroy, so passing NO_FENCE as the type clears the current piece.
		if(fenceTypeID == NO_FENCE)
		{
			return;
		}

        // Instantiate the fence with specific pattern
        FenceResource fence = FenceResourceManager.Instance.GetFenceResource(fenceTypeID);
        fenceObject = Object.Instantiate(fence.GetFence((FenceResourceManager.FenceShape)FENCE_PATTERN_CHART[fencePattern])) as GameObject;
		
        fenceObject.transform.SetParent(gameObject.transform, false);

		// Example: pattern 7 reads shape 2, cast to TShape, and rotation 3, giving a 270-degree
		// turn about Y.
		int rotationAmount = FENCE_PATTERN_ROTATION_CHART[fencePattern];
		fenceObject.transform.rotation = Quaternion.identity;
		fenceObject.transform.Rotate(-90.0f,90 * rotationAmount,0);
	}
}
