/*
 * Mutable 2D float vector for the AI code, with arithmetic operators and implicit conversions to
 * and from UnityEngine.Vector2 so values can pass between the AI code and the engine. Being a
 * class, assignment shares one instance; use the copy constructor to get an independent copy.
 */
namespace Evrivik.RCTM.Core.AI.Math
{
    public class Vector2
    {
        public Vector2()
        {
            x = 0;
            y = 0;
        }

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector2(Vector2 from)
        {
            x = from.x;
            y = from.y;
        }
        /// <summary>
        /// One shared instance: because x and y have public setters, writing to Vector2.zero
        /// changes it for every later reader.
        /// </summary>
        public static Vector2 zero = new Vector2(0, 0);

        public float x { get; set; }

        public float y { get; set; }

        /// <summary>
        /// Scales in place to unit length and returns true, e.g. (3, 4) has magnitude 5 and becomes
        /// (0.6, 0.8); a zero vector stays (0, 0) and returns false.
        /// </summary>
        public bool Normalize()
        {
            var mag = magnitude;
            if (mag != 0)
            {
                x = x / mag;
                y = y / mag;
                return true;
            }
            else
            {
                x = 0;
                y = 0;
                return false;
            }

        }

        public float magnitude
        {
            get { return (float)System.Math.Sqrt((double)(x * x + y * y)); }
        }

        public static float Dot(Vector2 one, Vector2 two)
        {
            return one.x * two.x + one. y * two.y;
        }

        /// <summary>
        /// Returns the scalar 2D cross product, not a component-wise product: (1, 0) * (0, 1) = 1*1
        /// - 0*0 = 1, and swapping the operands flips the sign.
        /// </summary>
        public static float operator *(Vector2 one, Vector2 two)
        {
            return one.x * two.y - one.y * two.x;
        }

        /// <summary>
        /// Returns a new instance; neither operand is modified.
        /// </summary>
        public static Vector2 operator +(Vector2 one, Vector2 two)
        {
            Vector2 result = new Vector2();
            result.x = one.x + two.x;
            result.y = one.y + two.y;
            return result;
        }

        public static Vector2 operator -(Vector2 one, Vector2 two)
        {
            Vector2 result = new Vector2();
            result.x = one.x - two.x;
            result.y = one.y - two.y;
            return result;
        }
     
        public static implicit operator UnityEngine.Vector2(Vector2 vector)
        {
            return new UnityEngine.Vector3(vector.x, vector.y);
        }

        public static implicit operator Vector2(UnityEngine.Vector2 vector)
        {
            return new Vector2(vector.x, vector.y);
        }
    }

}
