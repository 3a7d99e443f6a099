// Stand-in for Dreamteck Splines (Dreamteck.Splines): a control point of a spline (Bezier handles in tangent and tangent2).
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    [Serializable]
    public struct SplinePoint
    {
        public enum Type
        {
            SmoothMirrored,
            Broken,
            SmoothFree
        }

        public Type type;
        public Vector3 position;
        public Vector3 tangent;
        public Vector3 tangent2;
        public Vector3 normal;
        public float size;
        public Color color;
    }
}
