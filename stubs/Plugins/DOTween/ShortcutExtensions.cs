// Stand-in for DOTween (DG.Tweening): the DO* shortcuts on Transform and Material that start tweens, and DOKill.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float t, bool snapping)
        {
            if (t >= 1f)
            {
                return b;
            }
            Vector3 v = Vector3.LerpUnclamped(a, b, t);
            return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        }

        static float Lerp(float a, float b, float t, bool snapping)
        {
            if (t >= 1f)
            {
                return b;
            }
            float v = Mathf.LerpUnclamped(a, b, t);
            return snapping ? Mathf.Round(v) : v;
        }

        static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return t >= 1f ? b : Quaternion.SlerpUnclamped(a, b, t);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.position;
                return t => target.position = Lerp(start, endValue, t, snapping);
            });
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.position.y;
                return t =>
                {
                    Vector3 p = target.position;
                    p.y = Lerp(start, endValue, t, snapping);
                    target.position = p;
                };
            });
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                return t => target.localPosition = Lerp(start, endValue, t, snapping);
            });
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.localPosition.z;
                return t =>
                {
                    Vector3 p = target.localPosition;
                    p.z = Lerp(start, endValue, t, snapping);
                    target.localPosition = p;
                };
            });
        }

        /// <summary>
        /// pathType and pathMode are ignored here, so the points are always joined by straight
        /// segments; DOTween curves the path for CatmullRom and its other curved path types.
        /// </summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            Tweener tweener = null;
            tweener = new Tweener(target, duration, () =>
            {
                Vector3[] points = new Vector3[path.Length + 1];
                points[0] = target.localPosition;
                Array.Copy(path, 0, points, 1, path.Length);
                float[] lengths = new float[points.Length];
                for (int i = 1; i < points.Length; i++)
                {
                    lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]);
                }
                float total = lengths[lengths.Length - 1];
                return t =>
                {
                    if (points.Length < 2)
                    {
                        return;
                    }
                    float d = Mathf.Clamp(t, 0f, 1f) * total;
                    int i = 1;
                    while (i < points.Length - 1 && lengths[i] < d)
                    {
                        i++;
                    }
                    float segment = lengths[i] - lengths[i - 1];
                    target.localPosition = t >= 1f ? points[points.Length - 1] : Vector3.Lerp(points[i - 1], points[i], segment > 0f ? (d - lengths[i - 1]) / segment : 1f);
                    Vector3 direction = points[i] - points[i - 1];
                    // The target faces along the current segment with world up, where DOTween
                    // looks at a point further along the path.
                    if (tweener.lookAt && direction.sqrMagnitude > 1e-10f)
                    {
                        target.localRotation = Quaternion.LookRotation(direction, Vector3.up);
                    }
                };
            });
            return tweener;
        }

        /// <summary>
        /// The mode is ignored here, so every mode slerps the shortest way to the end rotation,
        /// unlike DOTween, which honours FastBeyond360 and the axis-add modes.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return target.DORotateQuaternion(Quaternion.Euler(endValue), duration);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Quaternion start = target.rotation;
                return t => target.rotation = Slerp(start, endValue, t);
            });
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Quaternion start = target.localRotation;
                return t => target.localRotation = Slerp(start, endValue, t);
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return t => target.localScale = Lerp(start, endValue, t, false);
            });
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Color start = target.GetColor(property);
                return t => target.SetColor(property, t >= 1f ? endValue : Color.LerpUnclamped(start, endValue, t));
            });
        }

        public static void DOKill(this Transform target, bool complete = false)
        {
            foreach (Tween tween in Tween.active.ToArray())
            {
                if (ReferenceEquals(tween.target, target))
                {
                    tween.Kill(complete);
                }
            }
        }
    }
}
