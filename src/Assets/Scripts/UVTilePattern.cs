/*
 * Pairs a UV coordinate array with a rotation and, optionally, a path-prop tile type.
 */
using UnityEngine;

public class UVTilePattern
{
    public Vector2[] uv;
    public ParkConstants.RotationAngleMultiplier orientation;
    public ParkConstants.TileTypeForPathProp tileTypeForPathProp;

    /// <summary>
    /// Leaves tileTypeForPathProp at its enum default; the uv array is kept by reference, not
    /// copied.
    /// </summary>
    public UVTilePattern(Vector2[] uv, ParkConstants.RotationAngleMultiplier orientation)
    {
        this.uv = uv;
        this.orientation = orientation;
    }
    
    public UVTilePattern(Vector2[] uv, ParkConstants.RotationAngleMultiplier orientation, ParkConstants.TileTypeForPathProp tileTypeForPathProp)
    {
        this.uv = uv;
        this.orientation = orientation;
        this.tileTypeForPathProp = tileTypeForPathProp;
    }
}
