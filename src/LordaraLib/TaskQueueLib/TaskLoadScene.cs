using UnityEngine.SceneManagement;

namespace LordaraLib.TaskQueueLib
{
    // Loads a scene over those already loaded and completes when it is in; a battle level becomes the active scene. A scene that
    // is already loaded is kept, unless it is to be reloaded: then it is unloaded first.
    public class TaskLoadScene : Task
    {
        private readonly string _sceneName;
        private readonly bool _setActive;
        private readonly bool _reload;

        public TaskLoadScene(string sceneName, bool setActive, bool reload = false)
        {
            _sceneName = sceneName;
            _setActive = setActive;
            _reload = reload;
        }

        public override void Run()
        {
            if (!SceneManager.GetSceneByName(_sceneName).isLoaded)
                Load();
            else if (_reload)
                SceneManager.UnloadSceneAsync(_sceneName).completed += unloaded => Load();
            else
                OnComplete(this);
        }

        private void Load()
        {
            SceneManager.LoadSceneAsync(_sceneName, LoadSceneMode.Additive).completed += loaded =>
            {
                if (_setActive)
                    SceneManager.SetActiveScene(SceneManager.GetSceneByName(_sceneName));
                OnComplete(this);
            };
        }
    }
}
