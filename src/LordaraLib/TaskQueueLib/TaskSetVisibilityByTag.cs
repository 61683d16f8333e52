using System.Linq;
using UnityEngine.SceneManagement;

namespace LordaraLib.TaskQueueLib
{
    // Shows or hides the loaded scenes' root objects that have the tag, hidden ones included, and completes at once.
    public class TaskSetVisibilityByTag : Task
    {
        private readonly bool _visible;
        private readonly string _tag;

        public TaskSetVisibilityByTag(bool visible, string tag)
        {
            _visible = visible;
            _tag = tag;
        }

        public override void Run()
        {
            for (var i = 0; i < SceneManager.sceneCount; i++)
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects().Where(root => root.CompareTag(_tag)))
                    root.SetActive(_visible);
            OnComplete(this);
        }
    }
}
