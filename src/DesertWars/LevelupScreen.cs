/*
 * Dependencies are injected in Awake, which also wires the close button to hide this object
 * through Gui.
 */
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    // The dialog that tells the player of the level reached; its button closes it.
    public class LevelupScreen : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _level;
        [SerializeField] private Button _closeButton;
        [Inject] private Gui _gui;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            _closeButton.onClick.AddListener(Close);
        }

        public void Setup(ExperienceDef experienceDef, int level)
        {
            // Only the level number is shown; experienceDef is never read. The format overload
            // writes the number without building a string first.
            _level.SetText("{0}", level);
        }

        private void Close()
        {
            _gui.Hide(gameObject, false);
        }
    }
}
