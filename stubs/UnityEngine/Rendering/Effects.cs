// Stand-in for the Unity engine: Animator and ParticleSystem. They hold their state and draw nothing. An animator whose
// controller (m_Controller, a RuntimeAnimatorController) has the state played plays that state's clip while it is
// active and enabled, at its speed, and calls the clip's events on its object's components as their times pass, as
// Unity does; with no such state, the state lasts one second and then ends in the state "Finished", as the game's
// controllers do. A particle system plays for Unity's default duration of five seconds.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        const float StateLength = 1f;
        const string FinishedState = "Finished";
        static readonly List<Animator> playing = new List<Animator>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
#pragma warning disable CS0649 // given by the prefab
        [SerializeField] RuntimeAnimatorController m_Controller;
#pragma warning restore CS0649
        RuntimeAnimatorController.State clip;
        string state = "";
        float stateStart = Time.time, startTime, clipTime;

        public float speed { get; set; } = 1f;

        public void Play(string stateName) { Play(stateName, -1, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateStart = Time.time;
            startTime = normalizedTime;
            clip = m_Controller != null ? m_Controller.Find(stateName) : null;
            if (clip == null) return;
            clipTime = normalizedTime * clip.length;
            if (!playing.Contains(this)) playing.Add(this);
        }

        /// <summary>Plays the clips of the animators that play one, as the engine does after Update each frame.</summary>
        internal static void Tick()
        {
            playing.RemoveAll(a => a == null || a.clip == null);
            foreach (Animator a in playing.ToArray())
                if (a.isActiveAndEnabled) a.Advance(Time.deltaTime * a.speed);
        }

        internal static void Reset() { playing.Clear(); }

        // the clip's time goes from clipTime to clipTime + delta: its events whose times fall in it are called in order
        void Advance(float delta)
        {
            RuntimeAnimatorController.State played = clip;
            float from = clipTime, to = clipTime + delta;
            clipTime = to;
            if (played.events == null || played.length <= 0f) return;
            int last = played.loop ? Mathf.FloorToInt(to / played.length) : 0;
            for (int cycle = played.loop ? Mathf.FloorToInt(from / played.length) : 0; cycle <= last; cycle++)
                foreach (AnimationEvent e in played.events)
                {
                    float at = cycle * played.length + e.time;
                    if (at >= from && at < to && clip == played) gameObject.SendMessage(e.functionName);
                }
        }

        public void Rebind() { Play("", -1, 0f); }

        public void SetBool(string name, bool value) { bools[name] = value; }

        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (clip != null) return new AnimatorStateInfo(state, clip.length > 0f ? clipTime / clip.length : 1f);
            float t = startTime + (Time.time - stateStart) * speed / StateLength;
            return new AnimatorStateInfo(t >= 1f ? FinishedState : state, t);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string name;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            this.name = name;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }

        public bool IsName(string name) { return this.name == name; }
    }

    public sealed class ParticleSystem : Component
    {
        const float Duration = 5f;
        float? startedAt;

        public bool isPlaying { get { return startedAt.HasValue && Time.time - startedAt.Value < Duration; } }

        public float time { get { return startedAt.HasValue ? Mathf.Min(Time.time - startedAt.Value, Duration) : 0f; } }

        public void Play()
        {
            if (!isPlaying) startedAt = Time.time;
        }

        public void Stop() { startedAt = null; }

        public void Clear() { }
    }
}
