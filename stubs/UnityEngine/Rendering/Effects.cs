// Stand-in for the Unity engine: Animator and ParticleSystem. They hold their state and play nothing. With no animator
// controllers here, every state lasts one second and then ends in the state "Finished", as the game's controllers do;
// a particle system plays for Unity's default duration of five seconds.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        const float StateLength = 1f;
        const string FinishedState = "Finished";
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        string state = "";
        float stateStart = Time.time, startTime;

        public float speed { get; set; } = 1f;

        public void Play(string stateName) { Play(stateName, -1, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateStart = Time.time;
            startTime = normalizedTime;
        }

        public void Rebind() { Play("", -1, 0f); }

        public void SetBool(string name, bool value) { bools[name] = value; }

        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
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
