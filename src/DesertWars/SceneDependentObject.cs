/*
 * In Start, activates or deactivates this object depending on whether the active scene is named
 * "Main" and on the ActiveInMenu or ActiveInBattle flag for that case.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DesertWars
{
    public partial class SceneDependentObject : MonoBehaviour
    {
        public bool ActiveInMenu;
        public bool ActiveInBattle;

        private void Start()
        {
            var sceneName = SceneManager.GetActiveScene().name;
            var mainMenu = sceneName == "Main";
            gameObject.SetActive(mainMenu && ActiveInMenu || !mainMenu && ActiveInBattle);
        }
    }
}
