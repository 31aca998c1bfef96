// Stand-in for UnityEngine.Events.UnityEvent and its generic forms: listeners added at run time, called in order; the persistent (inspector) calls come from scene files, which are not there.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    [Serializable]
    class ArgumentCache
    {
        [SerializeField] Object m_ObjectArgument;
        [SerializeField] int m_IntArgument;
        [SerializeField] float m_FloatArgument;
        [SerializeField] string m_StringArgument;
        [SerializeField] bool m_BoolArgument;
    }

    [Serializable]
    class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] PersistentListenerMode m_Mode;
        [SerializeField] ArgumentCache m_Arguments = new ArgumentCache();
    }

    [Serializable]
    class PersistentCallGroup
    {
        [SerializeField] internal List<PersistentCall> m_Calls = new List<PersistentCall>();
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        public int GetPersistentEventCount() => m_PersistentCalls.m_Calls.Count;
        public string GetPersistentMethodName(int index) => m_PersistentCalls.m_Calls[index].m_MethodName;
        public Object GetPersistentTarget(int index) => m_PersistentCalls.m_Calls[index].m_Target;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] UnityAction m_Calls;
        public void AddListener(UnityAction call) { m_Calls += call; }
        public void RemoveListener(UnityAction call) { m_Calls -= call; }
        public void RemoveAllListeners() { m_Calls = null; }
        /// <summary>
        /// Calls only the listeners added with AddListener. The persistent calls in
        /// m_PersistentCalls are never run here, unlike Unity, whose Invoke also runs the calls set
        /// in the inspector.
        /// </summary>
        public void Invoke() { m_Calls?.Invoke(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] UnityAction<T0> m_Calls;
        public void AddListener(UnityAction<T0> call) { m_Calls += call; }
        public void RemoveListener(UnityAction<T0> call) { m_Calls -= call; }
        public void RemoveAllListeners() { m_Calls = null; }
        /// <summary>
        /// As with the parameterless Invoke, persistent calls are skipped, so only run-time
        /// listeners receive arg0.
        /// </summary>
        public void Invoke(T0 arg0) { m_Calls?.Invoke(arg0); }
    }
}
