/*
 * Show gets the dialog screen from Gui and fills its private fields directly, which a static
 * method of the same class may do. Null texts show as empty.
 */
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace LordaraLib.UI
{
    // A dialog with a caption, a description and one button that closes it and runs the def's action.
    public class MessageBoxScreen : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private Button _buttonA;
        [SerializeField] private TextMeshProUGUI _buttonALabel;

        public static MessageBoxScreen Show(MessageBoxDef def)
        {
            var gui = ContainerHolder.Container.Resolve<Gui>();
            var screen = gui.Show<MessageBoxScreen>(GuiScreenType.Dialog);
            screen._caption.SetText(def.Caption ?? string.Empty);
            screen._description.SetText(def.Description ?? string.Empty);
            screen._buttonALabel.SetText(def.ButtonALabel ?? string.Empty);
            screen._buttonA.onClick.RemoveAllListeners();
            // Old listeners are dropped so one click runs one handler. The screen closes before
            // the action runs, and a null action only closes it.
            screen._buttonA.onClick.AddListener(() =>
            {
                gui.Close(screen.gameObject);
                def.ButtonAAction?.Invoke();
            });
            return screen;
        }
    }
}
