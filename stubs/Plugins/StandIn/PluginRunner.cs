// Shared by the SDK stand-ins (not an SDK API): a hidden object kept across scenes whose Update runs what an SDK
// answers on the next frame and what it advances every frame (tweens, followers).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandIn;

namespace StandIn
{
    public sealed class PluginRunner : MonoBehaviour
    {
        static PluginRunner instance;
        static readonly List<Action> nextFrame = new List<Action>();

        /// <summary>Called once every frame, after the queued answers.</summary>
        public static event Action EveryFrame;

        /// <summary>Makes sure the runner exists (an EveryFrame user calls this before it needs frames).</summary>
        public static void Ensure()
        {
            if (instance != null) return;
            nextFrame.Clear();
            var go = new GameObject("[PluginRunner]");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<PluginRunner>();
        }

        /// <summary>Runs the action on the next frame, as an SDK's callback arrives.</summary>
        public static void NextFrame(Action action)
        {
            Ensure();
            nextFrame.Add(action);
        }

        void Update()
        {
            Action[] due = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action action in due) Engine.Call(action);
            if (EveryFrame != null) Engine.Call(EveryFrame);
        }
    }
}
