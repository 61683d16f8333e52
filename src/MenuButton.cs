/*
 * Tab-style menu button with four visual states: normal, active, pressed and disabled, each with
 * its own GameObject. It also has a localized label that refreshes when the locale changes, and
 * optional badges. Pointer down presses the button. Pointer up makes it Active only if the pointer
 * is still inside, as tracked by the enter and exit handlers; otherwise it goes back to Normal.
 * Disabled and Active buttons ignore pointer input. The offsets for the active and pressed states
 * come from serialized vectors, with a separate pair for vertical panels.
 */
using DarkTonic.MasterAudio;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public partial class MenuButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
{
    [Inject] private LocalizationData _localizationData;
    [SerializeField] private Button _button;
    [SerializeField] private TMP_Text _name;
    [SerializeField] private GameObject _normal;
    [SerializeField] private GameObject _active;
    [SerializeField] private GameObject _pressed;
    [SerializeField] private GameObject _disabled;
    [SerializeField] private Transform _content;
    [SerializeField] private GameObject _notification;
    [SerializeField] private GameObject _freeIndicator;
    [SerializeField] private GameObject _upgradeIndicator;
    [SerializeField] private bool _isVerticalPanel;
    [SerializeField] private Vector3 _activePosition;
    [SerializeField] private Vector3 _activePositionVertical;
    [SerializeField] private Vector3 _pressedPosition;
    [SerializeField] private Vector3 _pressedPositionVertical;
    private ButtonState _state;
    private string _nameNotLocalized;
    private bool _isPointerInside;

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

    /// <summary>
    /// Write-only; each assignment adds another listener instead of replacing the previous one.
    /// </summary>
    public UnityAction OnClickEvent { set { _button.onClick.AddListener(value); } }

    public string Name
    {
        set
        {
            // Resolves the dependency on demand when the setter runs before injection has filled
            // the field.
            if (_localizationData == null)
            {
                _localizationData = ContainerHolder.Container.Resolve<LocalizationData>();
            }

            // Keeps the raw key so that UpdateName can translate it again after a locale change.
            _nameNotLocalized = value;
            // The shared cache builder is cleared before it is reused for this label.
            StringCache.builder.Length = 0;
            StringCache.builder.Append(_localizationData.Get(value));
            _name.SetText(StringCache.builder);
        }
    }

    private void UpdateName()
    {
        if (_name == null) return;
        // Running the key back through the Name setter looks it up again in the newly selected
        // locale.
        Name = _nameNotLocalized;
    }

    /// <summary>
    /// Reads the Button's interactable flag rather than State, which is why Disable and Enable set
    /// both.
    /// </summary>
    public bool IsDisabled { get { return !_button.interactable; } }
    public bool IsActive { get { return State == ButtonState.Active; } }

    public void Disable()
    {
        State = ButtonState.Disabled;
        _button.interactable = false;
    }

    public void Enable()
    {
        State = ButtonState.Normal;
        _button.interactable = true;
    }

    public void ShowNotification(bool show)
    {
        _notification.SetActiveFast(show);
    }

    public void ShowFreeIndicator(bool show)
    {
        _freeIndicator.SetActiveFast(show);
    }

    public void ShowUpgradeIndicator(bool show)
    {
        _upgradeIndicator.SetActiveFast(show);
    }

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);
        // Subscribed here and removed in OnDestroy, so labels follow locale changes for the
        // object's whole life.
        _localizationData.OnChangeLocale += UpdateName;
    }

    private void OnEnable()
    {
        // Re-applies the current state instead of resetting it, so a selected tab keeps its Active
        // look after being re-enabled.
        UpdateState();
    }

    private void OnDisable()
    {
        // Disabled buttons keep their Disabled visuals; any other state, Active included, drops
        // back to Normal.
        if (!IsDisabled)
            State = ButtonState.Normal;
    }

    private void OnDestroy()
    {
        _button.onClick.RemoveAllListeners();
        _localizationData.OnChangeLocale -= UpdateName;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // An Active button cannot be pressed again, and a disabled one gives no sound or feedback.
        if (IsDisabled || IsActive) return;

        State = ButtonState.Pressed;
        MasterAudio.PlaySound("UiClick");
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isPointerInside = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isPointerInside = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (IsDisabled || IsActive) return;

        // Example: press, drag off, then release gives Normal; press and release inside gives
        // Active.
        State = !_isPointerInside ? ButtonState.Normal : ButtonState.Active;
    }

    private void UpdateState()
    {
        _normal.SetActive(State == ButtonState.Normal);
        _active.SetActive(State == ButtonState.Active);
        _pressed.SetActive(State == ButtonState.Pressed);
        _disabled.SetActive(State == ButtonState.Disabled);

        if (State == ButtonState.Active)
        {
            // The same offset moves both the active graphic and the content, chosen by panel
            // orientation.
            _active.transform.localPosition = !_isVerticalPanel ? _activePosition : _activePositionVertical;
            _content.localPosition = !_isVerticalPanel ? _activePosition : _activePositionVertical;
        }
        else if (State == ButtonState.Pressed)
        {
            _pressed.transform.localPosition = !_isVerticalPanel ? _pressedPosition : _pressedPositionVertical;
            _content.localPosition = !_isVerticalPanel ? _pressedPosition : _pressedPositionVertical;
        }
        else
        {
            // Non-active, non-pressed states reset offsets to the origin.
            _active.transform.localPosition = Vector3.zero;
            _pressed.transform.localPosition = Vector3.zero;
            _content.localPosition = Vector3.zero;
        }
    }
}
