/*
 * Shows a value against a maximum as text and as a two-part bar: a corner image that fills first,
 * then a stretchable fill rect. The parameterless OnValueChange, also reachable from the context
 * menu, feeds the public fields into the three-argument overload, which does all the work.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DesertWars
{
    public partial class DiagonalCutSlider : MonoBehaviour
    {
        /// <summary>
        /// MyValue and MaxValue are only read by the parameterless OnValueChange.
        /// </summary>
        public float MyValue;
        public float MaxValue;
        [SerializeField] private bool _inversePoints;
        [SerializeField] private TMP_Text _points;
        [SerializeField] private RectTransform _parentFill;
        [SerializeField] private Image _corner;
        [SerializeField] private RectTransform _fill;

        [ContextMenu("OnValueChange")]
        public void OnValueChange()
        {
            // The minimum is passed as 0.
            OnValueChange(MyValue, 0, MaxValue);
        }

        public void OnValueChange(float value, float minValue, float maxValue)
        {
            // When _inversePoints is set, the maximum is printed before the value; otherwise the
            // value comes first. Both are rounded to whole numbers.
            if (_inversePoints)
            {
                _points.SetText("{0} {1}", Mathf.RoundToInt(maxValue), Mathf.RoundToInt(value));
            }
            else
            {
                _points.SetText("{0} {1}", Mathf.RoundToInt(value), Mathf.RoundToInt(maxValue));
            }

            // Example: a parent 200 wide with value 30 of 100 gives a fillWidth of 60. With a
            // corner 20 wide, that takes the fill branch below.
            var fillWidth = _parentFill.rect.width * value / maxValue;
            var cornerWidth = _corner.rectTransform.rect.width;
            if (fillWidth <= cornerWidth)
            {
                // The fill rect is collapsed to zero width so that only the corner shows.
                _fill.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
                // Within the corner width, only the corner image fills, by its share
                // fillWidth/cornerWidth.
                _corner.fillAmount = fillWidth / cornerWidth;
                return;
            }
            // Past the corner width, the corner is drawn full and the fill rect is sized to
            // fillWidth + 1.
            _corner.fillAmount = 1;
            _fill.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fillWidth + 1);
            // After sizing, the left offset is set to -8 while the bottom offset is kept.
            _fill.offsetMin = new Vector2(-8, _fill.offsetMin.y);
        }
    }
}
