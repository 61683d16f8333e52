using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    // The dialog that tells the player a car or weapon has been unlocked, by its localized name; its button closes it.
    public class ItemUnlockedScreen : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _itemName;
        [SerializeField] private Button _closeButton;
        [Inject] private Gui _gui;
        [Inject] private LocalizationData _loc;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            _closeButton.onClick.AddListener(Close);
        }

        public void Setup(string itemName)
        {
            _itemName.SetText(_loc.Get(itemName));
        }

        private void Close()
        {
            _gui.Hide(gameObject, false);
        }
    }
}
