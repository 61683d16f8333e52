// Stand-in for UnityEngine.SceneManagement: loading a scene empties the old one (unless it is loaded additively) and creates the
// objects the host registered for the new one.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => true;
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects() => Engine.Objects.Where(g => g.transform.parent == null).ToArray();
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static Scene _active;
        static Scene? _pending;
        static LoadSceneMode _pendingMode;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCountInBuildSettings => Engine.SceneNames.Count;
        public static Scene GetActiveScene() => _active;

        /// <summary>Loads the scene at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            _pending = GetSceneByName(sceneName);
            _pendingMode = mode;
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
            if (!_pending.HasValue) return;
            var scene = _pending.Value;
            var mode = _pendingMode;
            _pending = null;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Engine.Objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray())
                    Engine.DestroyNow(go);
                Time.timeSinceLevelLoad = 0f;
            }
            if (Engine.SceneBuilders.TryGetValue(scene.name, out var build)) build?.Invoke();
            if (mode == LoadSceneMode.Single) SetActiveScene(scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void Reset()
        {
            _active = new Scene { name = "", buildIndex = 0 };
            _pending = null;
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
