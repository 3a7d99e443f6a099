/*
 * Turns a direction into (pitch, yaw, 0) degrees. Yaw is signed around Y from world forward, and
 * pitch is negative when the vector points up.
 */
using UnityEngine;

public static class VectorMath
{
    public static Vector3 YawPitchFromForward(this Vector3 vector)
    {
        Vector3 inXZ = vector;
        inXZ.y = 0;
 
        Vector3 result = Vector3.Cross(Vector3.forward, inXZ);
        float yaw = Vector3.Angle(Vector3.forward, inXZ);
 
        if (result.y < 0) yaw *= -1;
 
        float pitch = Vector3.Angle(inXZ, vector);
 
        if (vector.y > 0) pitch *= -1;
 
        return new Vector3(pitch, yaw, 0);
    }
}
