// Stand-in for the Unity engine: Input, the touches (and the mouse that mirrors the first touch) that the engine loop
// delivers one frame at a time.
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

    public static class Input
    {
        static readonly Queue<Touch> queued = new Queue<Touch>();
        static readonly List<Touch> current = new List<Touch>();
        static Vector2 lastPosition;

        internal static void Reset()
        {
            queued.Clear();
            current.Clear();
        }

        internal static void Queue(TouchPhase phase, Vector2 position) { queued.Enqueue(new Touch { phase = phase, position = position, tapCount = 1 }); }

        internal static void BeginFrame()
        {
            current.Clear();
            if (queued.Count == 0) return;
            Touch t = queued.Dequeue();
            t.deltaPosition = t.phase == TouchPhase.Began ? Vector2.zero : t.position - lastPosition;
            lastPosition = t.position;
            current.Add(t);
        }

        public static int touchCount { get { return current.Count; } }

        public static Touch GetTouch(int index) { return current[index]; }

    }
}
