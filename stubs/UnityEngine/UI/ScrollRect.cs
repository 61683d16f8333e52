// Stand-in for UnityEngine.UI.ScrollRect: the content's position within the viewport as a normalized position,
// reported to onValueChanged in LateUpdate when the content moved, as Unity does. The host scrolls by moving the
// content (as a drag does) or by setting normalizedPosition.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content, m_Viewport;
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [SerializeField] bool m_Horizontal = true, m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        [NonSerialized] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_PrevPosition;
        Bounds m_PrevContentBounds, m_PrevViewBounds;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        /// <summary>
        /// Stored but never applied in this stub; Unity's Elastic and Clamped types pull the
        /// content back within the viewport.
        /// </summary>
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        /// <summary>
        /// The scrollbars are only stored in this stub; Unity keeps their values and sizes in step
        /// with the content and scrolls when they move.
        /// </summary>
        public Scrollbar horizontalScrollbar { get => m_HorizontalScrollbar; set => m_HorizontalScrollbar = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        Bounds ViewBounds => new Bounds(viewRect.rect.center, viewRect.rect.size);
        Bounds ContentBounds => RectTransformUtility.RelativeBounds(viewRect, m_Content);

        /// <summary>0 at the content's left or bottom edge, 1 at its right or top edge.</summary>
        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1));
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        float GetNormalizedPosition(int axis)
        {
            Bounds view = ViewBounds, content = ContentBounds;
            float hidden = content.size[axis] - view.size[axis];
            if (hidden <= 0f || Mathf.Approximately(hidden, 0f)) return view.min[axis] > content.min[axis] ? 1f : 0f;
            return (view.min[axis] - content.min[axis]) / hidden;
        }

        void SetNormalizedPosition(float value, int axis)
        {
            Bounds view = ViewBounds, content = ContentBounds;
            float hidden = content.size[axis] - view.size[axis];
            var position = m_Content.anchoredPosition;
            position[axis] += view.min[axis] - value * hidden - content.min[axis];
            if (Mathf.Abs(position[axis] - m_Content.anchoredPosition[axis]) > 0.01f) m_Content.anchoredPosition = position;
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            Bounds view = ViewBounds, content = ContentBounds;
            if (m_Content.anchoredPosition == m_PrevPosition && view.Equals(m_PrevViewBounds) && content.Equals(m_PrevContentBounds)) return;
            m_OnValueChanged.Invoke(normalizedPosition);
            m_PrevPosition = m_Content.anchoredPosition;
            m_PrevViewBounds = ViewBounds;
            m_PrevContentBounds = ContentBounds;
        }
    }
}
