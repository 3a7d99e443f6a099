// Stand-in for the Unity engine: Input, the touches (and the mouse that mirrors the first touch) that the engine loop
// delivers one frame at a time: one finger, or two (fingerId 0 and 1).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        static readonly Queue<Touch[]> queued = new Queue<Touch[]>();
        static readonly List<Touch> current = new List<Touch>();
        static readonly Vector2[] lastPositions = new Vector2[2];

        internal static void Reset()
        {
            queued.Clear();
            current.Clear();
        }

        /// <summary>One frame's touches: a finger at each position, all in this phase.</summary>
        internal static void Queue(TouchPhase phase, params Vector2[] positions)
        {
            var touches = new Touch[positions.Length];
            // tapCount is always 1 in this stub, while Unity counts quick repeated taps at the
            // same spot.
            for (int i = 0; i < positions.Length; i++) touches[i] = new Touch { fingerId = i, phase = phase, position = positions[i], tapCount = 1 };
            queued.Enqueue(touches);
        }

        internal static void BeginFrame()
        {
            current.Clear();
            if (queued.Count == 0) return;
            foreach (Touch touch in queued.Dequeue())
            {
                Touch t = touch;
                t.deltaPosition = t.phase == TouchPhase.Began ? Vector2.zero : t.position - lastPositions[t.fingerId];
                lastPositions[t.fingerId] = t.position;
                current.Add(t);
            }
        }

        public static int touchCount { get { return current.Count; } }

        public static Touch GetTouch(int index) { return current[index]; }

        /// <summary>The screen has no keys (nor a back button): none is ever pressed.</summary>
        public static bool GetKeyDown(KeyCode key) { return false; }

    }
}
