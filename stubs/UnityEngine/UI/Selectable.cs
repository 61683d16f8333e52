// Stand-in for UnityEngine.UI's Selectable, Button, InputField, Scrollbar, Slider and Toggle: the values and events the scripts use;
// a press is the handler call that Unity's input module makes (or onClick.Invoke()).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public virtual bool IsInteractable() => m_Interactable;

        /// <summary>Automatic navigation: the active selectable below that lies nearest to this one's bottom edge.</summary>
        public Selectable FindSelectableOnDown()
        {
            var dir = transform.rotation * Vector3.down;
            var rect = transform as RectTransform;
            var edge = rect != null ? rect.rect.center + Vector2.Scale(rect.rect.size, Vector2.down * 0.5f) : Vector2.zero;
            var from = transform.TransformPoint(edge);
            float best = float.NegativeInfinity;
            Selectable pick = null;
            foreach (var other in FindObjectsOfType<Selectable>())
            {
                if (other == this || !other.isActiveAndEnabled || !other.IsInteractable()) continue;
                var center = other.transform is RectTransform r ? (Vector3)r.rect.center : Vector3.zero;
                var to = other.transform.TransformPoint(center) - from;
                float dot = Vector3.Dot(dir, to);
                if (dot <= 0f || dot / to.sqrMagnitude <= best) continue;
                best = dot / to.sqrMagnitude;
                pick = other;
            }
            return pick;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>
        /// The pointer button is ignored in this stub, whereas Unity's Button reacts only to the
        /// left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class InputField : Selectable, IPointerClickHandler, IDeselectHandler
    {
        [SerializeField] string m_Text = "";

        /// <summary>
        /// Only stores the value, turning null into empty; Unity's setter also applies the
        /// character limit and content type and notifies onValueChanged listeners.
        /// </summary>
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public bool isFocused { get; private set; }

        /// <summary>
        /// Focus changes at once in this stub, whereas Unity activates the field on its next
        /// update.
        /// </summary>
        public void ActivateInputField() => isFocused = isActiveAndEnabled && IsInteractable();
        public void DeactivateInputField() => isFocused = false;

        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
        public virtual void OnDeselect(BaseEventData eventData) => DeactivateInputField();
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] float m_Value, m_Size = 0.2f;
        [NonSerialized] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }

        /// <summary>Setting a new value tells the listeners, as dragging the handle does.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                float old = m_Value;
                m_Value = Mathf.Clamp01(value);
                if (old != m_Value) m_OnValueChanged.Invoke(m_Value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] RectTransform m_FillRect;
        [NonSerialized] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public RectTransform fillRect { get => m_FillRect; set => m_FillRect = value; }
        /// <summary>
        /// The current value is not re-clamped in this stub, whereas Unity's Slider re-applies its
        /// value when minValue or maxValue changes.
        /// </summary>
        public float minValue { get => m_MinValue; set => m_MinValue = value; }
        public float maxValue { get => m_MaxValue; set => m_MaxValue = value; }

        /// <summary>Kept within the range; a new value tells the listeners, as dragging the handle does.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                float old = m_Value;
                m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (old != m_Value) m_OnValueChanged.Invoke(m_Value);
            }
        }

        public float normalizedValue => Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value);
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [NonSerialized] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>A new state tells the listeners, as a click does.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}
