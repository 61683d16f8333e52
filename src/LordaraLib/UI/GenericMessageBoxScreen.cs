/*
 * Show asks Gui for the dialog screen and then fills it through Setup, which stores the def that
 * later clicks and the auto-hide flag read. Each button, and the tap-anywhere area, runs through
 * Act. Act hides the screen first when AutoHide is set, then runs the action taken from the def.
 */
using System;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace LordaraLib.UI
{
    // A dialog with an icon, a caption, a description and up to two buttons, filled from a GenericMessageBoxDef.
    public class GenericMessageBoxScreen : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private Button _buttonA;
        [SerializeField] private TextMeshProUGUI _buttonALabel;
        [SerializeField] private Button _buttonB;
        [SerializeField] private TextMeshProUGUI _buttonBLabel;
        [SerializeField] private Button _tapAnywhere;

        private GenericMessageBoxDef _def;

        public bool IsAutoHide => _def.AutoHide;

        public static GenericMessageBoxScreen Show(GenericMessageBoxDef def)
        {
            var screen = ContainerHolder.Container.Resolve<Gui>().Show<GenericMessageBoxScreen>(GuiScreenType.Dialog);
            screen.Setup(def);
            return screen;
        }

        public GenericMessageBoxScreen SetAutoHide(bool autoHide)
        {
            // Changes the stored def's flag, so it only has effect after Show. It returns the
            // screen so it can chain onto Show.
            _def.AutoHide = autoHide;
            return this;
        }

        private void Setup(GenericMessageBoxDef def)
        {
            _def = def;
            _icon.gameObject.SetActive(!string.IsNullOrEmpty(def.Icon));
            if (!string.IsNullOrEmpty(def.Icon))
            {
                _icon.sprite = ContainerHolder.Container.Resolve<SpritesDatabase>().GetSprite(def.Icon);
            }
            _caption.SetText(def.Caption ?? string.Empty);
            _description.SetText(def.Description ?? string.Empty);
            // The actions are wrapped in a lambda, so each is read from the def when the button is
            // clicked, not when the button is set up.
            SetupButton(_buttonA, _buttonALabel, def.ButtonALabel, () => def.ButtonAAction);
            SetupButton(_buttonB, _buttonBLabel, def.ButtonBLabel, () => def.ButtonBAction);
            // Listeners are cleared first so that, if Gui hands back a screen set up before, one
            // tap runs only the new action.
            _tapAnywhere.onClick.RemoveAllListeners();
            _tapAnywhere.onClick.AddListener(() => Act(def.TapAnywhereAction));
        }

        private void SetupButton(Button button, TextMeshProUGUI label, string text, Func<Action> action)
        {
            // A button without a label is not shown.
            button.gameObject.SetActive(!string.IsNullOrEmpty(text));
            label.SetText(text ?? string.Empty);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => Act(action()));
        }

        private void Act(Action action)
        {
            if (_def.AutoHide)
            {
                ContainerHolder.Container.Resolve<Gui>().Hide(gameObject, false);
            }
            // A null action only hides the screen, and only when AutoHide is set.
            action?.Invoke();
        }
    }
}
