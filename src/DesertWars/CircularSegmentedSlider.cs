/*
 * Draws a ring of identical image segments around a shared pivot and colours the first ones white
 * to show progress. CreateSlider clears any existing children, clones the template once per
 * segment with an increasing rotation, greys all clones, whitens as many as the progress needs,
 * and then hides the template again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class CircularSegmentedSlider : MonoBehaviour
    {
        [SerializeField] private Transform _segmentsContainer;
        [SerializeField] private int _totalSegments;
        [SerializeField] private Image _segmentImage;
        private Image[] _segments;

        public void CreateSlider(float progress)
        {
            // Children are destroyed from the last index down, because DestroyImmediate removes
            // each child from the list at once, which shifts the indices above it.
            for (int i = _segmentsContainer.childCount - 1; i >= 0; i--)
            {
                if (_segmentsContainer.GetChild(i) != null)
                {
                    DestroyImmediate(_segmentsContainer.GetChild(i).gameObject);
                }
            }

            _segments = new Image[_totalSegments];
            // Integer division, so _totalSegments must be positive. With 12 segments each step is
            // 30 degrees; with 7 it is 51, so the last segment starts at 306.
            int angle = 360 / _totalSegments;
            int currentAngle = 0;
            
            // Example with 12 segments: progress 0.5 gives 180/30 = 6 white segments, and 0.51
            // gives 6.12, rounded up to 7. Any progress above zero lights at least one segment.
            int activeCount = Mathf.CeilToInt(360 * progress / (360 / _totalSegments));
            // The template is shown before cloning so that the clones start active. It is hidden
            // again once the loop ends.
            _segmentImage.gameObject.SetActive(true);
            for (int i = 0; i < _segments.Length; i++)
            {
                _segments[i] = Instantiate(_segmentImage, _segmentsContainer, false);
                _segments[i].name = "segment " + i;
                // A pivot at x = -0.5 lies half a width to the left of the image, so each rotation
                // swings the segment around that outside point and the segments form a ring.
                _segments[i].rectTransform.pivot = new Vector2(-0.5f, 0.5f);
                _segments[i].rectTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, currentAngle));
                _segments[i].color = Color.gray;
                currentAngle += angle;
            }

            for (int i = 0; i < _segments.Length && i < activeCount; i++)
            {
                _segments[i].color = Color.white;
            }

            _segmentImage.gameObject.SetActive(false);
        }
    }
}
