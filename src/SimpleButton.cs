/*
 * Button that sinks its graphic, and its optional text, 5 units down while pressed and puts them
 * back on release, playing a click sound on press. Rest and pressed positions are captured once in
 * Awake from the anchored positions. Any later move of those transforms is overwritten on the next
 * state change.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public partial class SimpleButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private RectTransform _pressed;
    [SerializeField] private RectTransform _pressedText;
    private ButtonState _state;
    private Vector3 _initialPosition;
    private Vector3 _pressedPosition;
    private Vector3 _initialTextPosition;
    private Vector3 _pressedTextPosition;

    public ButtonState State
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
            UpdateState();
        }
    }

    private void Awake()
    {
        _initialPosition = _pressed.anchoredPosition;
        // Example: a rest position of (10, 20) gives a pressed position of (10, 15).
        _pressedPosition = new Vector3(_initialPosition.x, _initialPosition.y - 5, 0);
        // Without a text transform only the graphic moves; UpdateState makes the same check.
        if (_pressedText == null) return;
        _initialTextPosition = _pressedText.anchoredPosition;
        _pressedTextPosition = new Vector3(_initialTextPosition.x, _initialTextPosition.y - 5, 0);
    }

    private void OnEnable()
    {
        // Resetting on enable and disable keeps the button from staying sunk if it was hidden
        // mid-press.
        State = ButtonState.Normal;
    }

    private void OnDisable()
    {
        State = ButtonState.Normal;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        State = ButtonState.Pressed;
        MasterAudio.PlaySound("UiClick");
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        State = ButtonState.Normal;
    }

    private void UpdateState()
    {
        _pressed.anchoredPosition = State != ButtonState.Pressed ? _initialPosition : _pressedPosition;

        if (_pressedText == null) return;

        _pressedText.anchoredPosition = State != ButtonState.Pressed ? _initialTextPosition : _pressedTextPosition;
    }
}
