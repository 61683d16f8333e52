/*
 * Walks every loaded scene's hierarchy, root by root, and returns the first object whose tag
 * matches, or null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LordaraLib.Utils
{
    // Finds objects by tag in every loaded scene, inactive ones too, which GameObject.FindWithTag skips.
    public static class TagRegistry
    {
        public static GameObject GetObjectByTag(string tag)
        {
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                {
                    // Passing true includes inactive objects. The root comes first, then its
                    // children depth-first, and the first match in that order wins.
                    foreach (var child in root.GetComponentsInChildren<Transform>(true))
                    {
                        if (child.CompareTag(tag))
                        {
                            return child.gameObject;
                        }
                    }
                }
            }
            return null;
        }
    }
}
