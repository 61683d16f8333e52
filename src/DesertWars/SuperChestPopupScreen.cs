/*
 * Shows progress toward the king chest as "stars/StarsToOpen", for example 3 stars of 10 as
 * "3/10". Both the close button and a full-screen tap area hide the popup through Gui. Listeners
 * are added on enable and removed on disable, so showing it again does not stack handlers.
 */
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class SuperChestPopupScreen : MonoBehaviour
    {
        [Inject] private KingChestModule _kingChestModule;
        [Inject] private Gui _gui;
        [SerializeField] private Button _closeOnTapAnywhere;
        [SerializeField] private Button _closeButton;
        [SerializeField] private TextMeshProUGUI _progressText;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
        }

        private void OnEnable()
        {
            _closeOnTapAnywhere.onClick.AddListener(CloseOnTapAnywhere);
            _closeButton.onClick.AddListener(CloseOnTapAnywhere);
            // Only the current count is tinted.
            _progressText.text = $"<color=#74E3E8FF>{_kingChestModule.Stars}</color>/{KingChestModule.StarsToOpen}";
        }

        private void OnDisable()
        {
            // RemoveAllListeners also drops any other runtime listeners added to these buttons.
            _closeOnTapAnywhere.onClick.RemoveAllListeners();
            _closeButton.onClick.RemoveAllListeners();
        }

        private void CloseOnTapAnywhere()
        {
            _gui.Hide(gameObject);
        }

    }

}
