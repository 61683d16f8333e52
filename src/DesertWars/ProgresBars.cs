/*
 * Two UI bar widgets that turn numbers into image fill amounts. ComparsionProgressBar shows a
 * current value beside a proposed new value: a top bar for the smaller fill, a bottom bar for the
 * larger one tinted by the sign of the change, and signed delta text. LimitedRangeProgressBar maps
 * a single value onto a fill range between MinRange and MaxRange.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class ComparsionProgressBar : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Text _name;
        [SerializeField] private Text _currentValue;
        [SerializeField] private Text _deltaValue;
        /// <summary>
        /// Fill used when a value sits at minValue, so the bar is never fully empty; normalized
        /// values are spread between this and 1.
        /// </summary>
        [SerializeField] private float _minimalNormalizedValue;
        [SerializeField] private Image _topBar;
        [SerializeField] private Image _bottonBar;
        [SerializeField] private Color _positiveDeltaColor;
        [SerializeField] private Color _negativeDeltaColor;

        public void SetData(Sprite iconSprite, string barName, float currentValue, float newValue, float minValue, float maxValue)
        {
            _icon.sprite = iconSprite;
            _name.text = barName;
            // Both values are clamped to 0..1 by InverseLerp, then lifted into the minimal..1
            // span. For example, min 0, max 100, current 40, new 60 and minimal 0.1 give 0.1 + 0.9
            // * 0.4 = 0.46 and 0.1 + 0.9 * 0.6 = 0.64.
            var currentBarValue = Mathf.InverseLerp(minValue, maxValue, currentValue);
            currentBarValue = Mathf.Lerp(_minimalNormalizedValue, 1f, currentBarValue);
            var newBarValue = Mathf.InverseLerp(minValue, maxValue, newValue);
            newBarValue = Mathf.Lerp(_minimalNormalizedValue, 1f, newBarValue);
            _currentValue.text = Mathf.RoundToInt(currentValue).ToString();
            // With no real change, the bottom bar is emptied and the delta text is hidden, so
            // nothing from an earlier call stays visible.
            if (Mathf.Approximately(currentValue, newValue))
            {
                _topBar.fillAmount = currentBarValue;
                _bottonBar.fillAmount = 0;
                _deltaValue.enabled = false;
                return;
            }
            // On an increase, the bottom bar reaches the new value behind the current top fill, so
            // only the gained part shows in the positive color. With the 40 to 60 example, the top
            // is 0.46, the bottom is 0.64, and the text reads "+20".
            if (currentValue < newValue)
            {
                _topBar.fillAmount = currentBarValue;
                _bottonBar.fillAmount = newBarValue;
                _bottonBar.color = _positiveDeltaColor;
                _deltaValue.color = _positiveDeltaColor;
                _deltaValue.text = string.Format("+{0}", Mathf.RoundToInt(newValue - currentValue));
            }
            else
            {
                // On a decrease, the roles swap: the top shows the smaller new value and the
                // bottom keeps the current one, so the lost part shows in the negative color.
                _topBar.fillAmount = newBarValue;
                _bottonBar.fillAmount = currentBarValue;
                _bottonBar.color = _negativeDeltaColor;
                _deltaValue.color = _negativeDeltaColor;
                _deltaValue.text = string.Format("-{0}", Mathf.RoundToInt(currentValue - newValue));
            }
            _deltaValue.enabled = true;
        }
    }

    public partial class LimitedRangeProgressBar : MonoBehaviour
    {
        public float MinValue;
        public float MaxValue;
        public float MinRange;
        public float MaxRange;
        [SerializeField] private Image _bar;
        [SerializeField] private Text _text;

        public float Value
        {
            set
            {
                // The value is clamped into MinValue..MaxValue and then mapped onto
                // MinRange..MaxRange. For example, 0..10 with a range of 0.2..0.8 turns 5 into
                // 0.5. Either the image or the text may be left unassigned.
                var valueNormalized = Mathf.InverseLerp(MinValue, MaxValue, value);
                if (_bar != null)
                    _bar.fillAmount = Mathf.Lerp(MinRange, MaxRange, valueNormalized);
                if (_text != null)
                    _text.text = value.ToString();
            }
        }
    }
}
