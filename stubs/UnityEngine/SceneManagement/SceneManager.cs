// Stand-in for UnityEngine.SceneManagement: loading a scene empties the old one (unless it is loaded additively) and creates the
// objects the host registered for the new one; an unloaded scene's objects are destroyed.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => SceneManager.Loaded.Contains(name);
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects()
        {
            var scene = name;
            return Engine.Objects.Where(g => g.transform.parent == null && g.sceneName == scene).ToArray();
        }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static Scene _active;
        static Scene? _pending;
        static LoadSceneMode _pendingMode;
        static AsyncOperation _pendingLoad;
        static readonly List<(string name, AsyncOperation operation)> PendingUnloads = new List<(string, AsyncOperation)>();
        internal static readonly List<string> Loaded = new List<string>();
        // The scene whose objects are being created: the objects made meanwhile belong to it, the others to the active scene.
        internal static string Loading;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCountInBuildSettings => Engine.SceneNames.Count;
        public static int sceneCount => Loaded.Count;
        public static Scene GetSceneAt(int index) => GetSceneByName(Loaded[index]);
        public static Scene GetActiveScene() => _active;

        /// <summary>Loads the scene at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            _pending = GetSceneByName(sceneName);
            _pendingMode = mode;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return _pendingLoad = new AsyncOperation();
        }

        /// <summary>Destroys the scene's objects at the end of the frame; if it was the active scene, the first scene loaded becomes active.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            PendingUnloads.Add((sceneName, operation));
            return operation;
        }

        public static Scene GetSceneByName(string name) => new Scene { name = name, buildIndex = Engine.SceneNames.IndexOf(name) };

        // An additively loaded scene becomes the active one only when told.
        public static bool SetActiveScene(Scene scene)
        {
            var old = _active;
            _active = scene;
            activeSceneChanged?.Invoke(old, _active);
            return true;
        }
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.SceneNames.Count)
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
            else LoadScene(Engine.SceneNames[sceneBuildIndex]);
        }

        internal static void LoadPending()
        {
            foreach (var (name, operation) in PendingUnloads.ToArray())
            {
                PendingUnloads.Remove((name, operation));
                foreach (var go in GetSceneByName(name).GetRootGameObjects()) Engine.DestroyNow(go);
                Loaded.Remove(name);
                if (_active.name == name && Loaded.Count > 0) SetActiveScene(GetSceneByName(Loaded[0]));
                operation.Complete();
            }
            if (!_pending.HasValue) return;
            var scene = _pending.Value;
            var mode = _pendingMode;
            var load = _pendingLoad;
            _pending = null;
            _pendingLoad = null;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Engine.Objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray())
                    Engine.DestroyNow(go);
                Loaded.Clear();
                Time.timeSinceLevelLoad = 0f;
            }
            Loaded.Add(scene.name);
            Loading = scene.name;
            try
            {
                if (Engine.SceneBuilders.TryGetValue(scene.name, out var build)) build?.Invoke();
            }
            finally
            {
                Loading = null;
            }
            if (mode == LoadSceneMode.Single) SetActiveScene(scene);
            sceneLoaded?.Invoke(scene, mode);
            load?.Complete();
        }

        internal static void Reset()
        {
            _active = new Scene { name = "", buildIndex = 0 };
            _pending = null;
            _pendingLoad = null;
            PendingUnloads.Clear();
            Loaded.Clear();
            Loading = null;
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
