using UnityEngine;

/// <summary>
/// A Vector3 as a Vector4 with the given w: 1 for a point that a matrix moves, 0 for a direction.
/// </summary>
public static class Vector3Extensions
{
    public static Vector4 toVector4(this Vector3 vector, float w)
    {
        return new Vector4(vector.x, vector.y, vector.z, w);
    }
}
