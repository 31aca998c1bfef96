// Stand-in for the engine's player loop: runs one frame of the scripts at a time, called by the host and the tests.
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // The main thread's synchronization context: await continuations posted to it run during the frame, as Unity's do.
        sealed class MainThreadContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => m_Posted.Enqueue((d, state));
            internal void Run()
            {
                for (int n = m_Posted.Count; n > 0 && m_Posted.TryDequeue(out var posted); n--)
                    try { posted.Item1(posted.Item2); } catch (System.Exception e) { Debug.LogException(e); }
            }
        }

        static readonly MainThreadContext s_Context = new MainThreadContext();

        // One frame: input edges, web requests, time step, scene loads, Start, FixedUpdate steps and rigidbody moves, Update, invokes, coroutines, await continuations, LateUpdate, end of frame, delayed destroys.
        public static void RunFrame()
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
            Input.NextFrame();
            Networking.UnityWebRequest.NextFrame();
            Time.NextFrame();
            SceneManager.Update();
            foreach (MonoBehaviour b in MonoBehaviour.s_All.ToArray())
                if (b.m_OnEnabled && !b.m_Started && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    if (b.Call(b.magic.Start) is IEnumerator routine) b.StartCoroutine(routine);
                }
            while (Time.NextFixedStep())
            {
                Send(b => b.magic.FixedUpdate);
                Rigidbody.Step();
                Coroutine.Run(Coroutine.Phase.FixedUpdate);
            }
            Send(b => b.magic.Update);
            MonoBehaviour.RunInvokes();
            Coroutine.Run(Coroutine.Phase.Update);
            s_Context.Run();
            Send(b => b.magic.LateUpdate);
            Coroutine.Run(Coroutine.Phase.EndOfFrame);
            Object.DestroyDue();
        }

        static void Send(System.Func<MonoBehaviour, MethodInfo> message)
        {
            foreach (MonoBehaviour b in MonoBehaviour.s_All.ToArray())
                if (b.m_Started && b.m_OnEnabled && !b.m_Destroyed) b.Call(message(b));
        }

        // The game closing: OnApplicationQuit to every active script, as the engine sends it before it quits; the host calls it once, after the last frame (when Application.IsQuitting or its frame count is reached).
        public static void Quit()
        {
            foreach (MonoBehaviour b in MonoBehaviour.s_All.ToArray())
                if (!b.m_Destroyed && b.m_GameObject.activeInHierarchy) b.Call(b.magic.OnApplicationQuit);
        }

        // A clean start: every object destroyed, no coroutine or invoke left, time at zero, one empty scene.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (go.transform.parent == null) Object.DestroyImmediate(go);
            Object.DestroyDue(true);
            Coroutine.s_Running.Clear();
            MonoBehaviour.s_Invokes.Clear();
            s_Context.m_Posted.Clear();
            Time.Reset();
            SceneManager.Reset();
        }
    }
}
