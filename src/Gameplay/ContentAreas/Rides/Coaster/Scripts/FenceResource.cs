/*
 * Holds a fence type's ID and four serialized prefabs, one per fence shape; GetFence maps a
 * FenceResourceManager.FenceShape value to the matching prefab, returning null for None or any
 * unlisted value, and the four getters return the prefab fields directly.
 */
using UnityEngine;

/// <summary>
/// Holds Fences - Straights, Corner, TShape and Cross - and provides some getter functions. 
/// </summary>
public class FenceResource : MonoBehaviour
{
    /// <summary>
    /// FenceResourceManager.GetFenceResource compares this value to find a fence type by ID.
    /// </summary>
    [SerializeField] private int fenceID;
    [SerializeField] private string fenceTypeName;
    [SerializeField] private string seasonal;

	/// <summary>
	/// When the manager loads this resource, it reads the shared material from this prefab's
	/// Renderer and tints it.
	/// </summary>
	[SerializeField] private GameObject fenceStraight;
	[SerializeField] private GameObject fenceCorner;
	[SerializeField] private GameObject fenceTShape;
	[SerializeField] private GameObject fenceCross;
	
    public int FenceID{
        get { return fenceID;}
    }

	public GameObject GetFence(FenceResourceManager.FenceShape fenceShape){
		switch(fenceShape){
			case FenceResourceManager.FenceShape.None:
				return null;
			case FenceResourceManager.FenceShape.Straight:
				return GetStraightFenceResource();
			case FenceResourceManager.FenceShape.Corner:
				return GetCornerFenceResource();	
			case FenceResourceManager.FenceShape.TShape:
				return GetTShapeFenceResource();
			case FenceResourceManager.FenceShape.Cross:
				return GetCrossFenceResource();
			default:
				return null;
		}
	}
	
    public GameObject GetStraightFenceResource()
    {
        return fenceStraight;
    }

    public GameObject GetCornerFenceResource()
    {
        return fenceCorner;
    }

    public GameObject GetTShapeFenceResource()
    {
        return fenceTShape;
    }
    public GameObject GetCrossFenceResource()
    {
        return fenceCross;
    }
}
