// Stand-in for the Unity engine: UnityEvent and UnityAction, the events UI parts raise. As in Unity, an event holds the
// persistent calls its prefab gives (serialized, copied with the object, kept by RemoveAllListeners) and the listeners
// added in code; Invoke calls the persistent ones first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A call given in a prefab: a method on a component, with its argument (text, or an object) where the
    /// method takes one; a method that takes the event's own value and is given none is called with that value.</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal bool m_HasArgument;

        internal void Invoke(object[] eventValues)
        {
            if (m_Target == null) return;
            MethodInfo m = Method(m_Target.GetType(), m_MethodName, m_HasArgument ? 1 : eventValues.Length)
                ?? (m_HasArgument ? null : Method(m_Target.GetType(), m_MethodName, 0));
            if (m == null) throw new MissingMethodException(m_Target.GetType().Name, m_MethodName);
            object[] args = m.GetParameters().Length == 0 ? null
                : !m_HasArgument ? eventValues
                : new[] { m_ObjectArgument != null ? m_ObjectArgument : UnityStandIn.Serialized.Parse(m_StringArgument, m.GetParameters()[0].ParameterType) };
            try { m.Invoke(m_Target, args); }
            catch (TargetInvocationException e) when (e.InnerException != null) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static MethodInfo Method(Type type, string name, int parameters)
        {
            return type.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
        }
    }

    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void InvokePersistent(params object[] eventValues)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(eventValues);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}
