using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // The dialog that tells the player a car or weapon has been unlocked, by its localized name; its button closes it.
    public class ItemUnlockedScreen : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _itemName;
        [Inject] private Gui _gui;
        [Inject] private LocalizationData _loc;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
        }

        public void Setup(string itemName)
        {
            _itemName.SetText(_loc.Get(itemName));
        }

        public void Close()
        {
            _gui.Hide(gameObject, false);
        }
    }
}
