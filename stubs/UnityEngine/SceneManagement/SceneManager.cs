// Stand-in for UnityEngine.SceneManagement: loading a scene empties the old one and creates the objects the host registered for the new one.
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

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCountInBuildSettings => Engine.SceneNames.Count;
        public static Scene GetActiveScene() => _active;

        /// <summary>Loads the scene at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => _pending = new Scene { name = sceneName, buildIndex = Engine.SceneNames.IndexOf(sceneName) };
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.SceneNames.Count)
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
            else LoadScene(Engine.SceneNames[sceneBuildIndex]);
        }

        internal static void LoadPending()
        {
            if (!_pending.HasValue) return;
            var old = _active;
            _active = _pending.Value;
            _pending = null;
            foreach (var go in Engine.Objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray())
                Engine.DestroyNow(go);
            Time.timeSinceLevelLoad = 0f;
            if (Engine.SceneBuilders.TryGetValue(_active.name, out var build)) build?.Invoke();
            activeSceneChanged?.Invoke(old, _active);
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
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
