using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordaraLib.UI
{
    // The screen manager. Screens are the children of the UI canvas (dialogs of the popup canvas); a screen that is not
    // there yet is made from its prefab in _screens. Shown screens stack in the order they were shown.
    public class Gui : MonoBehaviour
    {
        [SerializeField] private Canvas _canvas;
        [SerializeField] private Canvas _popUpCanvas;
        [SerializeField] private Camera _uiCamera;
        [SerializeField] private List<GameObject> _screens = new List<GameObject>();

        private readonly List<KeyValuePair<Component, GuiScreenType>> _shown = new List<KeyValuePair<Component, GuiScreenType>>();
        // The screens made from the prefabs in _screens; the others are the scene's own.
        private readonly List<GameObject> _copies = new List<GameObject>();

        private static readonly GuiScreenType[] DialogTypes =
        {
            GuiScreenType.Dialog, GuiScreenType.DialogCenter, GuiScreenType.Popup, GuiScreenType.Modal, GuiScreenType.Quest,
            GuiScreenType.QuestRewardPopupScreen, GuiScreenType.Upgrade, GuiScreenType.ChangeName,
            GuiScreenType.DeleteDataConfirmation, GuiScreenType.TokenPacksScreen, GuiScreenType.TooltipPopup
        };

        // The top shown screen, dialog or overlay changed: the one before, the one now.
        public event Action<Component, Component> OnChangeScreen = (from, to) => { };

        public Canvas Canvas => _canvas;
        public Canvas PopUpCanvas => _popUpCanvas;
        public Camera UiCamera => _uiCamera;

        // Set by the loading screen's tasks while a scene loads.
        public bool IsLoading { get; set; }

        public Component TopScreen => Top(type => !DialogTypes.Contains(type) && type != GuiScreenType.Overlay);
        public Component TopDialog => Top(type => DialogTypes.Contains(type));
        public Component TopOverlay => Top(type => true);
        public bool AnyVisibleDialog => TopDialog != null;

        // A screen shown as Default (the player's top bar) stays under the others and is never the top one.
        private Component Top(Func<GuiScreenType, bool> kind)
        {
            return _shown.LastOrDefault(pair => pair.Key != null && pair.Key.gameObject.activeSelf && pair.Value != GuiScreenType.Default && kind(pair.Value)).Key;
        }

        public T Get<T>() where T : Component
        {
            return new[] { _canvas, _popUpCanvas }.Where(canvas => canvas != null)
                .Select(canvas => canvas.GetComponentInChildren<T>(true)).FirstOrDefault(screen => screen != null);
        }

        public T Show<T>() where T : Component
        {
            return Show<T>(GuiScreenType.Main);
        }

        // animate: a popup with a PopUpBackgroundAnim fades in through it.
        public T Show<T>(GuiScreenType type, bool animate = true) where T : Component
        {
            var dialog = DialogTypes.Contains(type);
            var screen = Get<T>();
            if (screen == null)
            {
                var prefab = _screens.Select(s => s.GetComponent<T>()).FirstOrDefault(s => s != null);
                if (prefab == null)
                {
                    throw new ArgumentException("No screen " + typeof(T).Name + " in the GUI");
                }
                screen = Instantiate(prefab, (dialog && _popUpCanvas != null ? _popUpCanvas : _canvas).transform, false);
                screen.name = prefab.name;
                _copies.Add(screen.gameObject);
            }

            var topScreen = TopOverlay;
            _shown.RemoveAll(pair => pair.Key == screen);
            _shown.Add(new KeyValuePair<Component, GuiScreenType>(screen, type));
            screen.transform.SetAsLastSibling();
            var anim = screen.GetComponent<PopUpBackgroundAnim>();
            if (animate && anim != null)
            {
                anim.SetActive(true);
            }
            else
            {
                screen.gameObject.SetActive(true);
            }

            var listener = screen as IScreen ?? screen.GetComponent<IScreen>();
            if (listener != null)
            {
                listener.OnScreenEvent(ScreenEvent.Shown);
                listener.OnScreenEvent(ScreenEvent.ShowCompleted);
            }
            ChangedFrom(topScreen);
            return screen;
        }

        // animate: a popup with a PopUpBackgroundAnim fades out through it.
        public void Hide(GameObject screen, bool animate = true)
        {
            var topScreen = TopOverlay;
            _shown.RemoveAll(pair => pair.Key == null || pair.Key.gameObject == screen);
            var anim = screen.GetComponent<PopUpBackgroundAnim>();
            if (animate && anim != null)
            {
                anim.SetActive(false);
            }
            else
            {
                screen.SetActive(false);
            }
            ChangedFrom(topScreen);
        }

        public void Hide<T>(bool animate = true) where T : Component
        {
            var screen = Get<T>();
            if (screen != null)
            {
                Hide(screen.gameObject, animate);
            }
        }

        // Closing hides the screen and destroys it if it was made from a prefab, so the next Show makes it anew; a screen of
        // the scene stays, hidden.
        public void Close(GameObject screen)
        {
            Hide(screen, false);
            if (_copies.Remove(screen))
            {
                Destroy(screen);
            }
        }

        public void Close<T>() where T : Component
        {
            var screen = Get<T>();
            if (screen != null)
            {
                Close(screen.gameObject);
            }
        }

        // Hides the screen on top, uncovering the one shown before it.
        public void GoBack()
        {
            var top = TopOverlay;
            if (top != null)
            {
                Hide(top.gameObject);
            }
        }

        private void ChangedFrom(Component topScreen)
        {
            var now = TopOverlay;
            if (now != topScreen)
            {
                OnChangeScreen(topScreen, now);
            }
        }
    }
}
