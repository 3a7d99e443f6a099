// Stand-in for the Unity engine: how the engine calls a MonoBehaviour's messages (Awake, OnEnable, Start, Update, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Lifecycle
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static MethodInfo FindMessage(Type type, string name, object argument)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && (argument == null || ps[0].ParameterType.IsInstanceOfType(argument)))) return m;
                }
            return null;
        }

        static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue(type, out Dictionary<string, MethodInfo> ofType)) messages[type] = ofType = new Dictionary<string, MethodInfo>();
            if (!ofType.TryGetValue(name, out MethodInfo m))
            {
                m = FindMessage(type, name, null);
                if (m != null && m.GetParameters().Length != 0) m = null;
                ofType[name] = m;
            }
            return m;
        }

        internal static bool Has(MonoBehaviour b, string name) { return Message(b.GetType(), name) != null; }

        internal static void Send(MonoBehaviour b, string name)
        {
            MethodInfo m = Message(b.GetType(), name);
            if (m == null) return;
            Engine.Call(() =>
            {
                object result = m.Invoke(b, null);
                // Any parameterless message that returns an IEnumerator is started as a coroutine
                // here, Awake and Update included, whereas Unity runs only some messages, such as
                // Start, as coroutines and does not do so for Awake or Update.
                if (result is IEnumerator routine) b.StartCoroutine(routine);
            });
        }

        internal static void Activate(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void Deactivate(MonoBehaviour b)
        {
            Disable(b);
            Coroutines.StopAll(b);
        }

        internal static void Destroyed(MonoBehaviour b)
        {
            Deactivate(b);
            if (b.awoken) Send(b, "OnDestroy");
        }
    }
}
