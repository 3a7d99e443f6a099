using UnityEngine;

/// <summary>
/// A 2D bounding box on the ground plane (x, z of the world), used to keep the camera and the edited park entity inside the park.
/// </summary>
public class Bbox2_s
{
    public Vector2 min;
    public Vector2 max;

    public Bbox2_s(Vector2 min, Vector2 max)
    {
        this.min = min;
        this.max = max;
    }

    /// <summary>
    /// Clamps a ground position into the box scaled by limit (1 = the box itself).
    /// </summary>
    public Vector2 clamp(Vector2 position, float limit)
    {
        return new Vector2(Mathf.Clamp(position.x, min.x * limit, max.x * limit),
                           Mathf.Clamp(position.y, min.y * limit, max.y * limit));
    }

    /// <summary>
    /// Clamps the centre of a park entity so that its whole footprint stays inside the box.
    /// </summary>
    public Vector3 ClampParkEntity(Vector3 position, ParkEntity parkEntity)
    {
        float halfWidth = parkEntity.GetHorizontalSize() * ParkConstants.PARK_TILE_HALF_SIZE;
        float halfDepth = parkEntity.GetVerticalSize() * ParkConstants.PARK_TILE_HALF_SIZE;
        float x = Mathf.Clamp(position.x, min.x + halfWidth, max.x - halfWidth);
        float z = Mathf.Clamp(position.z, min.y + halfDepth, max.y - halfDepth);
        return new Vector3(x, position.y, z);
    }
}
