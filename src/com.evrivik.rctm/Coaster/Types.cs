/*
 * Serializable structs that store Unity vector and color values as plain float fields. Each struct
 * rebuilds the Unity type from those fields when its property is read.
 */
using UnityEngine;

namespace Evrivik.RCTM.Coaster.Types {
    [System.Serializable]
    public struct S_Vector3 {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// Copies each component of the vector into its own float field.
        /// </summary>
        public S_Vector3(Vector3 input) {
            x = input.x;
            y = input.y;
            z = input.z;
        }

        public Vector3 vector {
            // Builds a new Vector3 from the stored fields each time it is read.
            get { return new Vector3(x, y, z); }
            set { }
        }
    }

    [System.Serializable]
    public struct S_Color {
        public float r;
        public float g;
        public float b;
        public float a;

        /// <summary>
        /// Copies all four channels of the color, including alpha.
        /// </summary>
        public S_Color(Color input) {
            r = input.r;
            g = input.g;
            b = input.b;
            a = input.a;
        }

       public Color color {
           get { return new Color(r, g, b, a); }
           set { }
       }
    }

}
