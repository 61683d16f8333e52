using UnityEngine;

namespace DesertWars
{
    // The menu scene's switch for the UI fix: on in the menu and while its cameras slide, off for a battle.
    public class FixUIDisappear : MonoBehaviour
    {
        public static FixUIDisappear instance;

        private void Awake()
        {
            instance = this;
        }
    }
}
