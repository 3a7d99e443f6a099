// Stand-in for the Unity engine: RuntimeAnimatorController, an animator's controller, and AnimationEvent. Loaded from
// Resources (<path>.asset, its fields as JSON): its states, each a name, a length in seconds, looping or not, and its
// clip's events, each a time in seconds and the method then called on the animator's object's components.
//   {"states": [{"name": "Entry", "length": 240, "loop": true, "events": [{"time": 0, "functionName": "SetDayTime"}]}]}
using System;
#pragma warning disable CS0649 // the fields are read from the asset's file

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] State[] states;

        internal State Find(string name) { return states == null ? null : Array.Find(states, s => s.name == name); }

        [Serializable]
        internal sealed class State
        {
            public string name;
            public float length;
            public bool loop;
            public AnimationEvent[] events;
        }
    }

    [Serializable]
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
    }
}
