// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes are named containers; scene files are not there, so a loaded scene starts empty.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Loads and GetSceneByName match only the exact names the host passed to RegisterBuildScene,
    /// so a scene path, which Unity also accepts, finds nothing. A load adds its scene record at
    /// once, not yet loaded, and Update finishes the queued operations in order; an operation still
    /// waiting on allowSceneActivation holds back every operation after it.
    /// </summary>
    public static class SceneManager
    {
        internal sealed class Data
        {
            public int handle, buildIndex;
            public string name;
            public bool isLoaded;
        }

        // A queued load or unload; loads reach 0.9 on the next frame, then activate in order once allowed.
        sealed class Operation : AsyncOperation
        {
            public Data scene;
            public LoadSceneMode mode;
            public bool unload;
        }

        internal const int k_DontDestroyHandle = -1;
        static readonly Data s_DontDestroy = new Data { handle = k_DontDestroyHandle, buildIndex = -1, name = "DontDestroyOnLoad", isLoaded = true };
        static readonly List<string> s_BuildScenes = new List<string>();
        static readonly List<Data> s_Scenes = new List<Data>();
        static readonly List<Operation> s_Operations = new List<Operation>();
        static int s_NextHandle;
        internal static Data s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }

        // The build settings' scene list, which the host fills; loads find scenes in it by name or index.
        public static void RegisterBuildScene(string name) => s_BuildScenes.Add(name);
        public static int sceneCountInBuildSettings => s_BuildScenes.Count;
        public static int sceneCount => s_Scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].handle);
        public static Scene GetActiveScene() => new Scene(s_Active.handle);
        public static Scene GetSceneByName(string name) => new Scene(s_Scenes.Find(d => d.name == name)?.handle ?? 0);
        internal static Data Get(int handle) => handle == k_DontDestroyHandle ? s_DontDestroy : s_Scenes.Find(d => d.handle == handle);

        public static bool SetActiveScene(Scene scene)
        {
            Data d = Get(scene.handle);
            if (d == null || !d.isLoaded || d == s_DontDestroy)
                throw new ArgumentException($"SceneManager.SetActiveScene failed; scene '{d?.name}' is not loaded and therefore cannot be set active");
            SetActive(d);
            return true;
        }

        static void SetActive(Data d)
        {
            if (d == s_Active || d == null) return;
            Scene old = new Scene(s_Active?.handle ?? 0);
            s_Active = d;
            activeSceneChanged?.Invoke(old, new Scene(d.handle));
        }

        // Done at the start of the next frame.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Loaded(LoadSceneAsync(sceneName, mode));
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Loaded(LoadSceneAsync(sceneBuildIndex, mode));

        static void Loaded(AsyncOperation op)
        {
            if (op != null) op.progress = 0.9f;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(s_BuildScenes.IndexOf(sceneName), mode, sceneName);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode, "#" + sceneBuildIndex);

        static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode, string asked)
        {
            if (index < 0 || index >= s_BuildScenes.Count)
            {
                Debug.LogError($"Scene '{asked}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var d = new Data { handle = ++s_NextHandle, buildIndex = index, name = s_BuildScenes[index] };
            s_Scenes.Add(d);
            var op = new Operation { scene = d, mode = mode };
            s_Operations.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName), options);

        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            Data d = Get(scene.handle);
            if (d == null || d == s_DontDestroy) throw new ArgumentException("Scene to unload is invalid");
            if (s_Scenes.FindAll(s => s.isLoaded).Count == 1 && d.isLoaded)
            {
                Debug.LogError("Unloading the last loaded scene is not supported.");
                return null;
            }
            var op = new Operation { scene = d, unload = true, progress = 0.9f };
            s_Operations.Add(op);
            return op;
        }

        // Called once per frame by the frame loop.
        internal static void Update()
        {
            bool blocked = false;
            foreach (Operation op in s_Operations.ToArray())
            {
                if (op.progress < 0.9f) op.progress = 0.9f;
                else if (!blocked && op.allowSceneActivation)
                {
                    s_Operations.Remove(op);
                    if (op.unload) Unload(op.scene);
                    else Activate(op);
                    op.Complete();
                }
                blocked |= !op.isDone;
            }
        }

        static void Activate(Operation op)
        {
            op.scene.isLoaded = true;
            if (op.mode == LoadSceneMode.Single)
            {
                foreach (Data d in s_Scenes.ToArray())
                    if (d != op.scene && d.isLoaded) Unload(d);
                SetActive(op.scene);
            }
            sceneLoaded?.Invoke(new Scene(op.scene.handle), op.mode);
        }

        static void Unload(Data d)
        {
            if (!s_Scenes.Contains(d)) return;
            foreach (GameObject go in new Scene(d.handle).GetRootGameObjects()) Object.DestroyImmediate(go);
            s_Scenes.Remove(d);
            d.isLoaded = false;
            if (d == s_Active) SetActive(s_Scenes.Find(s => s.isLoaded));
            sceneUnloaded?.Invoke(new Scene(d.handle));
        }

        // A clean start: one empty, untitled scene loaded and active, no build scenes, no listeners.
        internal static void Reset()
        {
            s_BuildScenes.Clear();
            s_Scenes.Clear();
            s_Operations.Clear();
            s_Scenes.Add(s_Active = new Data { handle = ++s_NextHandle, buildIndex = -1, name = "", isLoaded = true });
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
