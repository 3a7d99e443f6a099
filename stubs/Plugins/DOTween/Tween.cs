// Stand-in for DOTween (DG.Tweening): a tween that runs over the engine's frames, its chain settings and Kill.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public class Tween
    {
        internal static readonly List<Tween> active = new List<Tween>();
        static bool subscribed;

        internal readonly Object target;
        readonly float duration;
        readonly Func<Action<float>> begin;
        Action<float> apply;
        double elapsed;
        internal Ease ease = Ease.OutQuad;
        internal Action onComplete;
        bool running = true;

        internal Tween(Object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            PluginRunner.Ensure();
            if (!subscribed)
            {
                subscribed = true;
                PluginRunner.EveryFrame += UpdateAll;
            }
            active.Add(this);
        }

        public void Kill(bool complete = false)
        {
            if (!running)
            {
                return;
            }
            if (complete && target != null)
            {
                Finish();
                return;
            }
            running = false;
            active.Remove(this);
        }

        static void UpdateAll()
        {
            foreach (Tween tween in active.ToArray())
            {
                if (tween.running)
                {
                    tween.Step(Time.deltaTime);
                }
            }
        }

        void Step(float deltaTime)
        {
            if (target == null)
            {
                Kill();
                return;
            }
            if (apply == null)
            {
                apply = begin();
            }
            elapsed += deltaTime;
            if (elapsed >= duration - 1e-6)
            {
                Finish();
                return;
            }
            apply(Easing.Apply(ease, (float)(elapsed / duration)));
        }

        void Finish()
        {
            if (apply == null)
            {
                apply = begin();
            }
            running = false;
            active.Remove(this);
            apply(1f);
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        internal bool lookAt;

        internal Tweener(Object target, float duration, Func<Action<float>> begin) : base(target, duration, begin)
        {
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>
        /// lookAhead is ignored in this stub; DOTween uses it as how far along the path the target
        /// looks.
        /// </summary>
        public Tweener SetLookAt(float lookAhead)
        {
            lookAt = true;
            return this;
        }
    }
}
