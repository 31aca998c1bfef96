// Stand-in for UnityEngine.Coroutine: a running coroutine of a MonoBehaviour, stepped by the frame loop according to what it waits on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { FixedUpdate, Update, EndOfFrame }

        internal static readonly List<Coroutine> s_Running = new List<Coroutine>();
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        object m_Wait;
        int m_Frame;
        float m_Until;
        bool m_Done;

        Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
        }

        // Runs the first step at once, as the engine does.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine(owner, routine, methodName);
            s_Running.Add(c);
            c.Step();
            return c;
        }

        void Step()
        {
            try
            {
                if (!m_Routine.MoveNext())
                {
                    Finish();
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish();
                return;
            }
            object wait = m_Routine.Current;
            m_Wait = wait is IEnumerator inner ? Start(m_Owner, inner, null) : wait;
            m_Frame = Time.frameCount;
            if (wait is WaitForSeconds s) m_Until = Time.time + s.m_Seconds;
        }

        // Those waiting on this coroutine go on at once.
        void Finish()
        {
            Stop();
            foreach (Coroutine c in s_Running.ToArray())
                if (c.m_Wait == this && !c.m_Done) c.Step();
        }

        internal void Stop()
        {
            m_Done = true;
            s_Running.Remove(this);
        }

        internal static void StopWhere(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Running.FindAll(match)) c.Stop();
        }

        bool Ready(Phase phase)
        {
            if (m_Wait is WaitForFixedUpdate) return phase == Phase.FixedUpdate;
            if (m_Wait is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (phase != Phase.Update || Time.frameCount <= m_Frame) return false;
            switch (m_Wait)
            {
                case WaitForSeconds _: return Time.time >= m_Until;
                case Coroutine c: return c.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal static void Run(Phase phase)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (!c.m_Done && c.Ready(phase)) c.Step();
        }
    }
}
