// Stand-in for Dreamteck Splines (Dreamteck.Splines): moves its transform along a SplineComputer's spline, by percent or
// distance, and every frame at followSpeed world units per second when autoFollow is on.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineFollower : SplineUser
    {
        public bool autoFollow = true;
        public float followSpeed = 1f;
        public SplineResult followResult = new SplineResult();

        double percent;

        public void Restart(double startPosition = 0.0)
        {
            SetPercent(startPosition);
        }

        public void SetPercent(double percent)
        {
            this.percent = percent < 0.0 ? 0.0 : percent > 1.0 ? 1.0 : percent;
            Apply();
        }

        public void SetDistance(float distance)
        {
            if (computer == null)
            {
                return;
            }
            SetPercent(computer.WorldSpline().PercentAt(distance));
        }

        void Update()
        {
            if (updateMethod != UpdateMethod.LateUpdate)
            {
                Follow();
            }
        }

        void LateUpdate()
        {
            if (updateMethod == UpdateMethod.LateUpdate)
            {
                Follow();
            }
        }

        void Follow()
        {
            if (!autoFollow || computer == null)
            {
                return;
            }
            Spline spline = computer.WorldSpline();
            float length = spline.CalculateLength();
            if (length <= 0f)
            {
                return;
            }
            float distance = spline.DistanceAt(percent) + followSpeed * Time.deltaTime;
            // The follower wraps only on a closed spline and otherwise stops at the end. The real
            // SplineFollower chooses between stopping, looping and ping-pong by its wrapMode.
            if (computer.isClosed)
            {
                distance = Mathf.Repeat(distance, length);
            }
            SetPercent(spline.PercentAt(distance));
        }

        void Apply()
        {
            if (computer == null)
            {
                return;
            }
            followResult = computer.Evaluate(percent);
            transform.position = followResult.position;
            transform.rotation = Quaternion.LookRotation(followResult.direction, followResult.normal);
        }
    }
}
