using UnityEngine.SceneManagement;

namespace LordaraLib.TaskQueueLib
{
    // Unloads the battle level, the active scene, and completes when it is gone; the boot scene becomes active again.
    public class TaskUnloadGameScene : Task
    {
        public override void Run()
        {
            SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene().name).completed += unloaded => OnComplete(this);
        }
    }
}
