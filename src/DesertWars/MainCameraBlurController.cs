/*
 * Switches the camera blur on each GUI screen change. Blur is on unless the top screen is named
 * "MainMenuScreen", and it is also on when there is no top screen.
 */
using UnityDI;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace DesertWars
{
    [RequireComponent(typeof(BlurOptimized))]
    [RequireComponent(typeof(Camera))]
    public partial class MainCameraBlurController : MonoBehaviour
    {
        [Inject] private LordaraLib.UI.Gui _gui;
        private Camera _mainCamera;
        private BlurOptimized _blur;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            _mainCamera = GetComponent<Camera>();
            _blur = GetComponent<BlurOptimized>();
            _gui.OnChangeScreen += BlurOnChangeScreen;
        }

        private void BlurOnChangeScreen(Component from, Component to)
        {
            if (_blur == null)
            {
                return;
            }

            _blur.enabled = _gui.TopScreen == null || _gui.TopScreen.name != "MainMenuScreen";
        }

        private void OnDestroy()
        {
            // Unsubscribes so the GUI does not keep calling into a destroyed controller.
            _gui.OnChangeScreen -= BlurOnChangeScreen;
        }
    }
}
