using UnityEngine;

namespace DesertWars
{
    // A game mode's object in the battle scene, which GameModePicker turns on when its mode is picked.
    public class GameModeBase : MonoBehaviour
    {
        [SerializeField] private GameMode _mode;
        // Whether a destroyed car drops the items it carries.
        [SerializeField] private bool _isDropItemsAllowed;

        public GameMode Mode => _mode;
        public bool IsDropItemsAllowed => _isDropItemsAllowed;
    }
}
