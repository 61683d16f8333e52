// Stand-in for UnityEngine.UI's LayoutGroup, GridLayoutGroup and HorizontalLayoutGroup, and UnityEngine.RectOffset:
// each frame, before LateUpdate, a grid places its active children in cells from the upper left, row by row (Unity's
// defaults for start corner, start axis and alignment), and a horizontal group places them left to right at their
// own sizes with its spacing between them, as Unity's layout rebuild does.
using System.Linq;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : MonoBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        static LayoutGroup() => Engine.Updated += () =>
        {
            foreach (var group in FindObjectsOfType<LayoutGroup>()) if (group.enabled) group.SetLayout();
        };

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }

        /// <summary>Lays the group out at once, as Unity's layout pass does when a script asks for it.</summary>
        public void CalculateLayoutInputVertical() => SetLayout();

        protected RectTransform[] rectChildren =>
            transform.children.Where(c => c.gameObject.activeInHierarchy).OfType<RectTransform>().ToArray();

        protected abstract void SetLayout();
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out the layout groups under the root at once, inner ones first, as Unity's rebuild does.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (var group in layoutRoot.GetComponentsInChildren<LayoutGroup>().Reverse()) group.CalculateLayoutInputVertical();
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f), m_Spacing;
        [SerializeField] Constraint m_Constraint;
        [SerializeField] int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

        protected override void SetLayout()
        {
            var children = rectChildren;
            int columns = m_Constraint == Constraint.FixedColumnCount ? m_ConstraintCount
                : m_Constraint == Constraint.FixedRowCount ? Mathf.CeilToInt(children.Length / (float)m_ConstraintCount)
                : Mathf.Max(1, Mathf.FloorToInt((((RectTransform)transform).rect.width - m_Padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
            for (int i = 0; i < children.Length; i++)
            {
                var child = children[i];
                child.anchorMin = child.anchorMax = Vector2.up;
                child.sizeDelta = m_CellSize;
                child.anchoredPosition = new Vector2(
                    m_Padding.left + (i % columns) * (m_CellSize.x + m_Spacing.x) + m_CellSize.x * child.pivot.x,
                    -(m_Padding.top + (i / columns) * (m_CellSize.y + m_Spacing.y) + m_CellSize.y * (1f - child.pivot.y)));
            }
        }
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }

        protected override void SetLayout()
        {
            float x = m_Padding.left;
            foreach (var child in rectChildren)
            {
                var size = child.rect.size;
                child.anchorMin = child.anchorMax = Vector2.up;
                child.sizeDelta = size;
                child.anchoredPosition = new Vector2(x + size.x * child.pivot.x, -(m_Padding.top + size.y * (1f - child.pivot.y)));
                x += size.x + m_Spacing;
            }
        }
    }
}

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;

        public int horizontal => left + right;
    }
}
