// Stand-in for Dreamteck Splines (Dreamteck.Splines): the component holding a spline's points (kept local to its transform,
// given and taken in world space by default) and evaluating, measuring and projecting onto it in world space.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineComputer : MonoBehaviour
    {
        public enum Space
        {
            World,
            Local
        }

        [SerializeField]
        SplinePoint[] points = new SplinePoint[0];
        [SerializeField]
        Spline.Type type = Spline.Type.CatmullRom;
        [SerializeField]
        bool closed;

        Spline worldSpline;
        Matrix4x4 worldSplineMatrix;

        public int pointCount
        {
            get { return points.Length; }
        }

        public bool isClosed
        {
            get { return closed; }
            // isClosed can be set here. In Dreamteck it is read-only, and a spline is closed or
            // broken through Close() and Break().
            set
            {
                closed = value;
                worldSpline = null;
            }
        }

        public SplinePoint[] GetPoints(Space space = Space.World)
        {
            SplinePoint[] result = new SplinePoint[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                result[i] = space == Space.World ? ToWorld(points[i]) : points[i];
            }
            return result;
        }

        public SplinePoint GetPoint(int index, Space space = Space.World)
        {
            return space == Space.World ? ToWorld(points[index]) : points[index];
        }

        public void SetPoints(SplinePoint[] points, Space space = Space.World)
        {
            SplinePoint[] local = new SplinePoint[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                local[i] = space == Space.World ? ToLocal(points[i]) : points[i];
            }
            this.points = local;
            worldSpline = null;
        }

        internal void MovePoint(int index, Vector3 worldPosition)
        {
            if (index < 0 || index >= points.Length)
            {
                return;
            }
            SplinePoint point = ToWorld(points[index]);
            Vector3 delta = worldPosition - point.position;
            point.position += delta;
            point.tangent += delta;
            point.tangent2 += delta;
            points[index] = ToLocal(point);
            worldSpline = null;
        }

        public SplineResult Evaluate(double percent)
        {
            return WorldSpline().Evaluate(percent);
        }

        public float CalculateLength(double from = 0.0, double to = 1.0, double resolution = 1.0, object address = null)
        {
            return WorldSpline().CalculateLength(from, to);
        }

        public double Project(Vector3 point, int subdivide = 4, double from = 0.0, double to = 1.0)
        {
            return WorldSpline().Project(point, subdivide, from, to);
        }

        internal Spline WorldSpline()
        {
            Matrix4x4 matrix = transform.localToWorldMatrix;
            if (worldSpline == null || matrix != worldSplineMatrix)
            {
                worldSpline = new Spline(GetPoints(Space.World), type, closed);
                worldSplineMatrix = matrix;
            }
            return worldSpline;
        }

        SplinePoint ToWorld(SplinePoint point)
        {
            point.position = transform.TransformPoint(point.position);
            point.tangent = transform.TransformPoint(point.tangent);
            point.tangent2 = transform.TransformPoint(point.tangent2);
            point.normal = transform.TransformDirection(point.normal);
            return point;
        }

        SplinePoint ToLocal(SplinePoint point)
        {
            point.position = transform.InverseTransformPoint(point.position);
            point.tangent = transform.InverseTransformPoint(point.tangent);
            point.tangent2 = transform.InverseTransformPoint(point.tangent2);
            point.normal = transform.InverseTransformDirection(point.normal);
            return point;
        }
    }
}
