/*
 * Runs a recycling scroll list on a ScrollRect with a GridLayoutGroup, creating only enough item
 * instances to cover the viewport plus two. As the user scrolls, an item leaving one end is moved
 * to the other end, the content is shifted back by one cell to hide the jump, and the callback
 * rebinds the item with its new data index. Init must run first: it hooks OnScroll to the
 * ScrollRect's value changes and creates the items. Because the real content only spans the live
 * items, OnScroll sets the scrollbar size and value itself from the full list length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class Carousel : MonoBehaviour {
    public ScrollRect scrollRect;
    [SerializeField] private GridLayoutGroup grid;

    /// <summary>
    /// Corner buffer shared by every instance and reused by GetRelativeBounds, so no array is
    /// allocated on each scroll event.
    /// </summary>
    private static readonly Vector3[] _corners;
    /// <summary>
    /// Live item instances in on-screen order; the grid lays them out by sibling order, which
    /// OnScroll keeps in step with this list.
    /// </summary>
    private readonly List<GameObject> listItems = new List<GameObject>();
    private bool initialized;
    private Action<GameObject, int> callback;
    private GameObject prefab;
    private int numElements;
    private int minElements;
    /// <summary>
    /// Data index bound to the last item in listItems; once the list holds minElements items, the
    /// first item shows positionIndex - (minElements - 1).
    /// </summary>
    private int positionIndex;
    /// <summary>
    /// Normalized scroll position at the end of the previous OnScroll, used to tell the scroll
    /// direction.
    /// </summary>
    private Vector2 lastNormalizedPosition;

    static Carousel()
    {
        _corners = new Vector3[4];
    }

    public bool Initialized
    {
        get { return initialized; }
    }

    public GridLayoutGroup Grid
    {
        get { return grid; }
    }

    public void Init(int elementsCount, GameObject _prefab, Action<GameObject, int> _callback)
    {
        // With both axes enabled, every later branch tests horizontal first, so the carousel runs
        // horizontally.
        if (scrollRect.horizontal && scrollRect.vertical)
            Debug.LogError("Bidirectional carousel is not supported, it will be horizontal");

        // Fixes the cross-axis count so that items extend along the scroll axis.
        grid.constraint = scrollRect.horizontal ? GridLayoutGroup.Constraint.FixedRowCount :
                                                  GridLayoutGroup.Constraint.FixedColumnCount;

        scrollRect.onValueChanged.AddListener(x =>
        {
            OnScroll();
        });

        callback = _callback;
        prefab = _prefab;
        numElements = elementsCount;

        float elemSize = scrollRect.horizontal ? grid.cellSize.x + grid.spacing.x :
                                                 grid.cellSize.y + grid.spacing.y;
        float viewSize = scrollRect.horizontal ? scrollRect.viewport.rect.width :
                                                 scrollRect.viewport.rect.height;

        // Cells that fit in the viewport plus two spares: a viewport of 500 with cell 100 and
        // spacing 20 gives round(4.17) + 2 = 6.
        minElements = Mathf.RoundToInt(viewSize / elemSize) + 2;

        // Creates min(count, minElements) items; with a count of 0 none are made and positionIndex
        // keeps its previous value.
        for (int i = 0; i < Mathf.Min(numElements, minElements); i++)
        {
            var item = Instantiate(prefab);
            item.SetActive(true);
            item.transform.SetParent(scrollRect.content, false);
            listItems.Add(item);
            callback(item, i);
            positionIndex = i;
        }

        initialized = true;

        // The scrollbar size is the viewport's share of the full virtual length, not of the
        // shorter real content: 500 / (10 × 120) ≈ 0.42.
        var fullListSize = numElements * elemSize;
        if (scrollRect.horizontal)
        {
            scrollRect.horizontalScrollbar.size = scrollRect.viewport.rect.width / fullListSize;
            scrollRect.horizontalScrollbar.value = 0;
        }
        else
        {
            scrollRect.verticalScrollbar.size = scrollRect.viewport.rect.height / fullListSize;
            scrollRect.verticalScrollbar.value = 1;
        }
    }

    public void Refresh()
    {
        // The whole list fits, so items are rebound to indices from 0 and the content goes back to
        // the start.
        if (listItems.Count < minElements)
        {
            for (int i = 0; i < listItems.Count; i++)
            {
                callback(listItems[i], i);
                positionIndex = i;
            }
            scrollRect.content.anchoredPosition = new Vector2(0, 0);
        }
        else
        {
            // Keeps the window's last index inside the data. Refresh does not change numElements;
            // SetElementsCount sets it.
            if (positionIndex > numElements - 1)
                positionIndex = numElements - 1;

            for (int i = 0; i < listItems.Count; i++)
            {
                // Rebinds the window that ends at positionIndex: with minElements 6 and
                // positionIndex 9, the items get 4 through 9.
                callback(listItems[i], positionIndex - (minElements - 1) + i);
            }
        }
    }

    public void SetElementsCount(int elementsCount)
    {
        // Only logs when Init has not run; execution continues.
        if (!initialized)
            Debug.LogError("Carousel is not initialized, call Init() first.");

        numElements = elementsCount;

        // Items are rebuilt whenever the window needs another number of them than exists.
        // Otherwise the existing items are rebound from index 0.
        if (listItems.Count != Mathf.Min(numElements, minElements))
        {
            for (int i = 0; i < listItems.Count; i++)
            {
                Destroy(listItems[i].gameObject);
            }
            listItems.Clear();

            for (int i = 0; i < Mathf.Min(numElements, minElements); i++)
            {
                var item = Instantiate(prefab, scrollRect.content);
                item.SetActive(true);
                listItems.Add(item);
                callback(item, i);
                positionIndex = i;
            }
        }
        else
        {
            for (int i = 0; i < Mathf.Min(numElements, minElements); i++)
            {
                callback(listItems[i], i);
                positionIndex = i;
            }
        }

        // Goes back to the start, 0 horizontally and 1 vertically; OnScroll then recomputes the
        // scrollbar, or returns early if the list fits.
        if (scrollRect.horizontal)
            scrollRect.horizontalScrollbar.value = 0;
        else
            scrollRect.verticalScrollbar.value = 1;
        scrollRect.content.anchoredPosition = new Vector2(0, 0);
        OnScroll();
    }

    private void OnScroll()
    {
        // Nothing to recycle when every element has its own instance.
        if (!initialized || numElements <= minElements)
            return;

        // A positive component means the normalized position decreased since the last call.
        var movement = lastNormalizedPosition - scrollRect.normalizedPosition;
        float elemSize = scrollRect.horizontal ? grid.cellSize.x + grid.spacing.x :
                                                 grid.cellSize.y + grid.spacing.y;

        var fullListSize = numElements * elemSize;

        if (scrollRect.horizontal)
        {
            // Normalized x grew, so the list moves toward its end; the first item is checked
            // against the viewport's left side.
            if (movement.x < 0)
            {
                var bounds = GetRelativeBounds(scrollRect.viewport, listItems[0].transform);
                // If the first item's left edge is more than a cell past the viewport origin,
                // floor(|min.x| / elemSize) items are recycled: min.x -250 with elemSize 120 gives
                // 2.
                if (bounds.min.x < -elemSize)
                {
                    for (int i = 0; i < (int)Mathf.Abs(bounds.min.x / elemSize); i++)
                    {
                        // Stops once the last item already shows the final data index.
                        if (positionIndex == numElements - 1)
                            break;

                        var item = listItems[0];
                        listItems.Remove(item);
                        listItems.Add(item);
                        // Sibling order drives the grid, so the moved item is laid out last; the
                        // one-cell content shift cancels the jump of the remaining items toward
                        // the start.
                        item.transform.SetAsLastSibling();
                        scrollRect.content.anchoredPosition += new Vector2(elemSize, 0);
                        positionIndex++;
                        callback(item, positionIndex);
                    }
                }
            }

            // positionIndex >= minElements means the first item shows index 1 or higher, so there
            // is an earlier element to bring back at the front.
            if (movement.x > 0 && positionIndex >= minElements)
            {
                var bounds = GetRelativeBounds(scrollRect.viewport, listItems[listItems.Count - 1].transform);
                // Same test on the far side: the last item's right edge lies beyond the viewport
                // width by more than one cell.
                if (bounds.max.x - scrollRect.viewport.rect.width > elemSize)
                {
                    for (int i = 0; i < (int)Mathf.Abs((bounds.max.x - scrollRect.viewport.rect.width) / elemSize); i++)
                    {
                        // Stops once the first item shows index 0.
                        if (positionIndex == minElements - 1)
                            break;

                        var item = listItems[listItems.Count - 1];
                        listItems.Remove(item);
                        listItems.Insert(0, item);
                        item.transform.SetAsFirstSibling();
                        scrollRect.content.anchoredPosition -= new Vector2(elemSize, 0);
                        positionIndex--;
                        // Index for the new first item, derived from positionIndex after the
                        // decrement.
                        callback(item, positionIndex - (minElements - 1));
                    }
                }
            }

            var viewBounds = new Bounds(scrollRect.viewRect.rect.center, scrollRect.viewRect.rect.size);
            // addition is the length of the items recycled off the front (first data index ×
            // elemSize), so leftSide is where the start of the full virtual list would be.
            float addition = (positionIndex - minElements + 1) * elemSize;
            float leftSide = scrollRect.content.anchoredPosition.x - addition;
            scrollRect.horizontalScrollbar.size = scrollRect.viewport.rect.width / (fullListSize);
            // The value is the distance from that virtual start to the viewport's min edge,
            // divided by the overflow (full length minus viewport size); the two negations cancel.
            scrollRect.horizontalScrollbar.value = -(viewBounds.min.x - leftSide) / (viewBounds.size.x - (fullListSize));
        }
        else
        {
            // Normalized y fell, so the list scrolls toward the bottom; items past the top move to
            // the end and content y drops by one cell to compensate.
            if (movement.y > 0)
            {
                var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(scrollRect.viewport, listItems[0].transform);
                if (bounds.max.y > elemSize)
                {
                    for (int i = 0; i < (int)Mathf.Abs(bounds.max.y / elemSize); i++)
                    {
                        if (positionIndex == numElements - 1)
                            break;

                        var item = listItems[0];
                        listItems.Remove(item);
                        listItems.Add(item);
                        item.transform.SetAsLastSibling();
                        scrollRect.content.anchoredPosition -= new Vector2(0, elemSize);
                        positionIndex++;
                        callback(item, positionIndex);
                    }
                }
            }

            // Mirror of the horizontal backward case, for scrolling up.
            if (movement.y < 0 && positionIndex >= minElements)
            {
                var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(scrollRect.viewport, listItems[listItems.Count - 1].transform);
                if (bounds.min.y + scrollRect.viewport.rect.height < -elemSize)
                {
                    for (int i = 0; i < (int)Mathf.Abs((bounds.min.y + scrollRect.viewport.rect.height) / elemSize); i++)
                    {
                        if (positionIndex == minElements - 1)
                            break;

                        var item = listItems[listItems.Count - 1];
                        listItems.Remove(item);
                        listItems.Insert(0, item);
                        item.transform.SetAsFirstSibling();
                        scrollRect.content.anchoredPosition += new Vector2(0, elemSize);
                        positionIndex--;
                        callback(item, positionIndex - (minElements - 1));
                    }
                }
            }

            var viewBounds = new Bounds(scrollRect.viewRect.rect.center, scrollRect.viewRect.rect.size);
            // upSide is the bottom edge of the live content; toTheEdge is the length of the
            // elements after the last bound one, so together they give the bottom of the virtual
            // list for the same ratio as the horizontal case.
            float upSide = scrollRect.content.anchoredPosition.y - scrollRect.content.rect.height;
            var toTheEdge = (numElements - 1 - positionIndex) * elemSize;

            scrollRect.verticalScrollbar.size = scrollRect.viewport.rect.height / (fullListSize);
            scrollRect.verticalScrollbar.value = -(viewBounds.min.y - (upSide - toTheEdge)) / (viewBounds.size.y - (fullListSize));
        }

        // Stored after any content shifts, so the next call compares against the corrected
        // position.
        lastNormalizedPosition = scrollRect.normalizedPosition;
    }

    /// <summary>
    /// Transforms the child's four world corners into root's local space and returns the
    /// axis-aligned box around them; the child must be a RectTransform.
    /// </summary>
    private static Bounds GetRelativeBounds(Transform root, Transform child)
    {
        ((RectTransform)child).GetWorldCorners(_corners);
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        var matrix = root.worldToLocalMatrix;
        for (int i = 0; i < 4; i++)
        {
            var v = matrix.MultiplyPoint3x4(_corners[i]);
            min = Vector3.Min(v, min);
            max = Vector3.Max(v, max);
        }

        Bounds bounds = new Bounds(min, Vector3.zero);
        bounds.Encapsulate(max);
        return bounds;

    }
}
