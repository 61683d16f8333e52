// Stand-in for UnityEngine.EventSystems: the EventSystem (current, selection), event data and the handler interfaces;
// the host makes a press as Unity's input module would, by calling the handler.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unlike Unity, whose ExecuteEvents skips components that are not active and enabled and which
    /// refuses a new selection while one is in progress, this stub's SetSelectedGameObject calls
    /// the handlers of every undestroyed component, disabled ones included, and has no such guard.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;

        /// <summary>The first enabled EventSystem.</summary>
        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(e => e == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
        }

        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public GameObject currentSelectedGameObject { get; private set; }

        protected virtual void OnEnable() => s_EventSystems.Add(this);
        protected virtual void OnDisable() => s_EventSystems.Remove(this);

        /// <summary>Moves the selection, telling the old object's deselect and the new object's select handlers.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == currentSelectedGameObject) return;
            if (currentSelectedGameObject != null)
                foreach (var handler in currentSelectedGameObject.GetComponents<IDeselectHandler>()) handler.OnDeselect(pointer);
            currentSelectedGameObject = selected;
            if (selected != null)
                foreach (var handler in selected.GetComponents<ISelectHandler>()) handler.OnSelect(pointer);
        }
    }

    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) => m_EventSystem = eventSystem;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
}
