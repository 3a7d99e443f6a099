// Stand-in for Dreamteck Splines (Dreamteck.Splines): the spline curve through its points (Bezier, CatmullRom or Linear),
// evaluated by percent (each segment an equal share), with lengths, travel by distance and projection.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    public class Spline
    {
        /// <summary>
        /// Dreamteck's Spline.Type also has a BSpline curve type, which this stub does not offer.
        /// </summary>
        public enum Type
        {
            CatmullRom,
            Bezier,
            Linear
        }

        const int SamplesPerSegment = 32;

        readonly SplinePoint[] points;
        readonly Type type;
        readonly bool closed;
        float[] distances;

        public Spline(SplinePoint[] points, Type type, bool closed)
        {
            this.points = points;
            this.type = type;
            this.closed = closed;
        }

        int Segments
        {
            get { return points.Length < 2 ? 0 : closed ? points.Length : points.Length - 1; }
        }

        int SampleCount
        {
            get { return Segments * SamplesPerSegment; }
        }

        public SplineResult Evaluate(double percent)
        {
            percent = Math.Max(0.0, Math.Min(1.0, percent));
            SplineResult result = new SplineResult { percent = percent };
            if (points.Length == 0)
            {
                return result;
            }
            if (points.Length == 1)
            {
                result.position = points[0].position;
                return result;
            }
            Locate(percent, out int i, out float u);
            SplinePoint a = points[i];
            SplinePoint b = points[(i + 1) % points.Length];
            Vector3 derivative;
            result.position = Position(i, u, out derivative);
            Vector3 direction = derivative.sqrMagnitude > 1e-12f ? derivative.normalized : (b.position - a.position).normalized;
            if (direction == Vector3.zero)
            {
                direction = Vector3.forward;
            }
            Vector3 normal = Vector3.LerpUnclamped(a.normal, b.normal, u);
            normal -= Vector3.Dot(normal, direction) * direction;
            if (normal.sqrMagnitude < 1e-12f)
            {
                normal = Vector3.up - Vector3.Dot(Vector3.up, direction) * direction;
            }
            result.direction = direction;
            result.normal = normal.sqrMagnitude < 1e-12f ? Vector3.Cross(direction, Vector3.right).normalized : normal.normalized;
            return result;
        }

        public Vector3 EvaluatePosition(double percent)
        {
            if (points.Length < 2)
            {
                return points.Length == 0 ? Vector3.zero : points[0].position;
            }
            Locate(Math.Max(0.0, Math.Min(1.0, percent)), out int i, out float u);
            return Position(i, u, out _);
        }

        void Locate(double percent, out int segment, out float u)
        {
            double t = percent * Segments;
            segment = Math.Min((int)Math.Floor(t), Segments - 1);
            u = (float)(t - segment);
        }

        SplinePoint Point(int index)
        {
            int n = points.Length;
            if (closed)
            {
                return points[((index % n) + n) % n];
            }
            return points[Math.Max(0, Math.Min(n - 1, index))];
        }

        Vector3 Position(int i, float u, out Vector3 derivative)
        {
            Vector3 p1 = Point(i).position;
            Vector3 p2 = Point(i + 1).position;
            float v = 1f - u;
            switch (type)
            {
                case Type.Bezier:
                    Vector3 c1 = Point(i).tangent2;
                    Vector3 c2 = Point(i + 1).tangent;
                    derivative = 3f * v * v * (c1 - p1) + 6f * v * u * (c2 - c1) + 3f * u * u * (p2 - c2);
                    return v * v * v * p1 + 3f * v * v * u * c1 + 3f * v * u * u * c2 + u * u * u * p2;
                case Type.CatmullRom:
                    Vector3 p0 = Point(i - 1).position;
                    Vector3 p3 = Point(i + 2).position;
                    float u2 = u * u;
                    derivative = 0.5f * ((p2 - p0) + 2f * u * (2f * p0 - 5f * p1 + 4f * p2 - p3) + 3f * u2 * (-p0 + 3f * p1 - 3f * p2 + p3));
                    return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (-p0 + 3f * p1 - 3f * p2 + p3) * u2 * u);
                default:
                    derivative = p2 - p1;
                    return Vector3.LerpUnclamped(p1, p2, u);
            }
        }

        float[] Distances()
        {
            if (distances != null)
            {
                return distances;
            }
            distances = new float[SampleCount + 1];
            Vector3 previous = EvaluatePosition(0.0);
            for (int s = 1; s < distances.Length; s++)
            {
                Vector3 current = EvaluatePosition((double)s / SampleCount);
                distances[s] = distances[s - 1] + Vector3.Distance(previous, current);
                previous = current;
            }
            return distances;
        }

        public float DistanceAt(double percent)
        {
            if (SampleCount == 0)
            {
                return 0f;
            }
            float[] d = Distances();
            percent = Math.Max(0.0, Math.Min(1.0, percent));
            int s = Math.Min((int)Math.Floor(percent * SampleCount), SampleCount - 1);
            return d[s] + Vector3.Distance(EvaluatePosition((double)s / SampleCount), EvaluatePosition(percent));
        }

        public float CalculateLength(double from = 0.0, double to = 1.0)
        {
            return Mathf.Abs(DistanceAt(to) - DistanceAt(from));
        }

        public double PercentAt(float distance)
        {
            if (SampleCount == 0)
            {
                return 1.0;
            }
            float[] d = Distances();
            float total = d[d.Length - 1];
            if (total <= 0f || distance >= total)
            {
                return 1.0;
            }
            if (distance <= 0f)
            {
                return 0.0;
            }
            int low = 0;
            int high = d.Length - 1;
            while (high - low > 1)
            {
                int mid = (low + high) / 2;
                if (d[mid] < distance)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }
            double step = d[high] - d[low];
            double f = step > 0 ? (distance - d[low]) / step : 0.0;
            return (low + f) / SampleCount;
        }

        public double Project(Vector3 point, int subdivide = 4, double from = 0.0, double to = 1.0)
        {
            if (SampleCount == 0)
            {
                return from;
            }
            int count = Math.Max(1, Segments * Math.Max(1, subdivide) * 8);
            double step = (to - from) / count;
            double best = from;
            float bestDistance = float.MaxValue;
            for (int s = 0; s <= count; s++)
            {
                double p = from + step * s;
                float distance = (EvaluatePosition(p) - point).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = p;
                }
            }
            double low = Math.Max(from, best - step);
            double high = Math.Min(to, best + step);
            for (int k = 0; k < 40; k++)
            {
                double m1 = low + (high - low) / 3.0;
                double m2 = high - (high - low) / 3.0;
                if ((EvaluatePosition(m1) - point).sqrMagnitude < (EvaluatePosition(m2) - point).sqrMagnitude)
                {
                    high = m2;
                }
                else
                {
                    low = m1;
                }
            }
            return (low + high) / 2.0;
        }
    }
}
