// Stand-in for DOTween (DG.Tweening): the ease, path and rotation options the game passes to its tweens.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// This stub's enum has five eases, starting with Linear; DOTween's own Ease starts with Unset
    /// and has many more.
    /// </summary>
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        OutQuad
    }

    public enum PathType
    {
        Linear
    }

    public enum PathMode
    {
        Full3D
    }

    public enum RotateMode
    {
        Fast
    }

    internal static class Easing
    {
        public static float Apply(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InSine:
                    return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine:
                    return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine:
                    return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.OutQuad:
                    return -t * (t - 2f);
                default:
                    return t;
            }
        }
    }
}
