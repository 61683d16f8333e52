using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    // The dialog where the player types a new name: it opens with the current name, and its confirm button renames the
    // player and closes it.
    public class ChangeNameScreen : MonoBehaviour
    {
        [SerializeField] private InputField _name;
        [Inject] private Gui _gui;
        [Inject] private PlayerIdentity _playerIdentity;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
        }

        private void OnEnable()
        {
            _name.text = _playerIdentity.PlayerName;
        }

        public void Confirm()
        {
            _playerIdentity.SetPlayerName(_name.text);
            _gui.Hide(gameObject, false);
        }
    }
}
