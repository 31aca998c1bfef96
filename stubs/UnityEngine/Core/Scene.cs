// Stand-in for UnityEngine.SceneManagement.Scene: a handle to a named container of root GameObjects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// GetRootGameObjects lists objects even for a scene that is not loaded, whereas Unity throws
    /// an ArgumentException.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct Scene
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        SceneManager.Data data => SceneManager.Get(m_Handle);
        public int handle => m_Handle;
        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data?.isLoaded ?? false;
        public bool IsValid() => data != null;

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return GameObject.s_All.FindAll(g => g.m_Scene == h && g.transform.parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }
}
