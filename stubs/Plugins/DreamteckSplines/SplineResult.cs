// Stand-in for Dreamteck Splines (Dreamteck.Splines): what evaluating a spline at a percent gives.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineResult
    {
        public Vector3 position;
        public Vector3 direction = Vector3.forward;
        public Vector3 normal = Vector3.up;
        public double percent;
    }
}
