/*
 * A mutable three-component float vector that converts implicitly to and from UnityEngine.Vector3,
 * so it can be handed straight to Unity calls. The + and - operators build new vectors and leave
 * their operands unchanged. Normalize rescales the vector in place.
 */
namespace Evrivik.RCTM.Core.AI.Math
{
    public class Vector3
    {
        public Vector3()
        {
            x = 0;
            y = 0;
            z = 0;
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3(Vector3 from)
        {
            x = from.x;
            y = from.y;
            z = from.z;
        }

        public float x { get; set; }

        public float y { get; set; }

        public float z { get; set; }

        /// <summary>
        /// Divides each component by the magnitude, so the vector ends up with length 1. For
        /// example, (3,0,4) has magnitude 5 and becomes (0.6,0,0.8). A zero-length vector stays
        /// (0,0,0) and the call returns false.
        /// </summary>
        public bool Normalize()
        {
            var mag = magnitude;
            if (mag != 0)
            {
                x = x / mag;
                y = y / mag;
                z = z / mag;
                return true;
            }
            else
            {
                x = 0;
                y = 0;
                z = 0;
                return false;
            }
        }

        public float magnitude
        {
            get { return (float)System.Math.Sqrt((double)(x * x + y * y + z * z)); }
        }

        public static Vector3 operator +(Vector3 one, Vector3 two)
        {
            return new Vector3(one.x + two.x, one.y + two.y, one.z + two.z);
        }

        public static Vector3 operator -(Vector3 one, Vector3 two)
        {
            return new Vector3(one.x - two.x, one.y - two.y, one.z - two.z);
        }

        /// <summary>
        /// Both conversions copy the three components into a new vector, so a later change to one
        /// vector does not reach the other.
        /// </summary>
        public static implicit operator UnityEngine.Vector3(Vector3 vector)
        {
            return new UnityEngine.Vector3(vector.x, vector.y, vector.z);
        }

        public static implicit operator Vector3(UnityEngine.Vector3 vector)
        {
            return new Vector3(vector.x, vector.y, vector.z);
        }
    }
}
