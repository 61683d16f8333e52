/*
 * In Start, enables or disables the listed behaviours depending on whether the active scene is the
 * one named "Main" (the menu) or any other scene (battle).
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DesertWars
{
    public partial class SceneDependentComponent : MonoBehaviour
    {
        [SerializeField] private bool _activeInMenu;
        [SerializeField] private bool _activeInBattle;
        [SerializeField] private Behaviour[] _components;

        void Start()
        {
            var sceneName = SceneManager.GetActiveScene().name;
            var mainMenu = sceneName == "Main";

            // In a battle scene with _activeInMenu true and _activeInBattle false, this gives
            // false.
            var enabled = mainMenu && _activeInMenu || !mainMenu && _activeInBattle;

            foreach (Behaviour component in _components)
            {
                component.enabled = enabled;
            }
        }
    }
}
