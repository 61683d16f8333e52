/*
 * Each frame a key in NavigationKeys goes down, moves the EventSystem selection to the Selectable
 * below the current one. With no current selection or nothing below it, the selection goes back to
 * the EventSystem's first selected object. A newly selected InputField also gets a synthetic
 * pointer click, which activates it for typing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public partial class InputNavigator : MonoBehaviour
{
    public KeyCode[] NavigationKeys;
    private EventSystem system;
    private bool _keyDown;

    void Start()
    {
        system = EventSystem.current;
    }

    private void Update()
	{
        _keyDown = false;
        // anyKeyDown gates the per-key scan, so the loop runs only on frames where some key was
        // pressed.
        if (Input.anyKeyDown)
        {
            foreach (KeyCode c in NavigationKeys)
            {
                if (Input.GetKeyDown(c))
                {
                    _keyDown = true;
                    break;
                }
            }
        }

        if (_keyDown)
        {
            GameObject current = system.currentSelectedGameObject;
            Selectable selected = current != null ? current.GetComponent<Selectable>() : null;
            Selectable next = selected != null ? selected.FindSelectableOnDown() : null;

            if (next != null)
            {
                InputField inputField = next.GetComponent<InputField>();
                if (inputField != null)
                {
                    // The click comes before the selection change, so the field is already active
                    // when it becomes selected.
                    inputField.OnPointerClick(new PointerEventData(system));
                }
                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
            else
            {
                system.SetSelectedGameObject(system.firstSelectedGameObject, new BaseEventData(system));
            }
        }
    }
}
