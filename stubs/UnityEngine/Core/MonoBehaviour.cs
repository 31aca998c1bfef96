// Stand-in for UnityEngine.MonoBehaviour: the base of the game's scripts; the frame loop calls their messages and runs their coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A method name that StartCoroutine(string) or Invoke cannot find is skipped with no log here,
    /// whereas Unity logs an error that the coroutine couldn't be started or the method couldn't be
    /// called.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_All = new List<MonoBehaviour>();
        internal static readonly List<KeyValuePair<MonoBehaviour, KeyValuePair<string, float>>> s_Invokes = new List<KeyValuePair<MonoBehaviour, KeyValuePair<string, float>>>();
        internal bool m_Awoken, m_Started, m_OnEnabled;
        MagicMethods m_Magic;
        internal MagicMethods magic => m_Magic ??= MagicMethods.For(GetType());

        internal object Call(System.Reflection.MethodInfo m) => MagicMethods.Call(this, m);

        // Awake once, then OnEnable if the script is enabled and its object active.
        internal void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Call(magic.Awake);
            }
            if (!m_OnEnabled && !m_Destroyed && enabled && m_GameObject.activeInHierarchy)
            {
                m_OnEnabled = true;
                Call(magic.OnEnable);
            }
        }

        // OnDisable; an object made inactive also stops its coroutines.
        internal void Deactivate(bool objectInactive)
        {
            if (objectInactive) StopAllCoroutines();
            if (!m_OnEnabled) return;
            m_OnEnabled = false;
            Call(magic.OnDisable);
        }

        internal override void DestroyNow()
        {
            Deactivate(true);
            if (m_Awoken) Call(magic.OnDestroy);
            s_All.Remove(this);
            s_Invokes.RemoveAll(i => i.Key == this);
            base.DestroyNow();
        }

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Call(MagicMethods.Find(GetType(), methodName)), methodName);

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (m_GameObject.activeInHierarchy) return routine == null ? null : Coroutine.Start(this, routine, methodName);
            Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
            return null;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(IEnumerator routine) => Coroutine.StopWhere(c => c.m_Owner == this && c.m_Routine == routine);
        public void StopCoroutine(string methodName) => Coroutine.StopWhere(c => c.m_Owner == this && c.m_MethodName == methodName);
        public void StopAllCoroutines() => Coroutine.StopWhere(c => c.m_Owner == this);

        public void Invoke(string methodName, float time) => s_Invokes.Add(new KeyValuePair<MonoBehaviour, KeyValuePair<string, float>>(this, new KeyValuePair<string, float>(methodName, Time.time + time)));

        public void CancelInvoke(string methodName) => s_Invokes.RemoveAll(i => i.Key == this && i.Value.Key == methodName);

        // The frame loop calls the invokes that are due.
        internal static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
                if (i.Value.Value <= Time.time && s_Invokes.Remove(i))
                    MagicMethods.Call(i.Key, MagicMethods.Find(i.Key.GetType(), i.Value.Key));
        }
    }
}
