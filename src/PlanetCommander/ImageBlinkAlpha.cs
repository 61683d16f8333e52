/*
 * Blinks an Image's alpha between two values with a DOTween sequence while the component is
 * enabled. StartBlink records the image's current color and sets the starting alpha. It then
 * builds a sequence of two half-period tweens, with an optional random start delay, looped _loops
 * times. OnDisable restores the recorded color and kills the sequence. With _disableOnComplete the
 * GameObject deactivates itself once the loops finish.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PlanetCommander
{
    public partial class ImageBlinkAlpha : MonoBehaviour
    {
        [SerializeField] private Image _targetImage;
        [SerializeField] private float _minAlpha;
        [SerializeField] private float _maxAlpha;
        [SerializeField] private float _blinkPeriod;
        [SerializeField] private bool _inverseBlink;
        [SerializeField] private bool _randomDelay;
        [SerializeField] private bool _disableOnComplete;
        /// <summary>
        /// Passed to SetLoops; in DOTween -1 loops forever, in which case OnComplete never fires.
        /// </summary>
        [SerializeField] private int _loops;
        private Color _initialColor;
        private Sequence _seq;

        private void OnEnable()
        {
            StartBlink();
        }

        private void OnDisable()
        {
            _targetImage.color = _initialColor;
            TryToKillSeq();
        }

        private void StartBlink()
        {
            _initialColor = _targetImage.color;

            // With an invalid range it logs and builds no sequence, leaving the image unchanged.
            if(_minAlpha >= _maxAlpha)
            {
                Debug.LogError("Wrong alpha setup");
                return;
            }
            
            // Kill any leftover sequence so two tweens never drive the same image.
            TryToKillSeq();
            _targetImage.color = new Color(
                _targetImage.color.r,
                _targetImage.color.g,
                _targetImage.color.b,
                !_inverseBlink ? _minAlpha : _maxAlpha);
            _seq = DOTween.Sequence();

            if(_randomDelay)
            {
                // Random start offset of 0 to 2 seconds so several blinking images fall out of
                // step.
                _seq.PrependInterval(Random.Range(0f, 2f));
            }
            
            // Inverse blinking starts at max and dips to min; normal blinking starts at min and
            // rises to max. Each cycle ends at its starting alpha, so loops join seamlessly.
            if(_inverseBlink)
            {
                _seq.Append(To(_minAlpha));
                _seq.Append(To(_maxAlpha));
            }
            else
            {
                _seq.Append(To(_maxAlpha));
                _seq.Append(To(_minAlpha));
            }
            _seq.SetLoops(_loops);

            if(_disableOnComplete)
            {
                _seq.OnComplete(() => gameObject.SetActive(false));
            }
            
            _seq.Play();
        }

        private Tweener To(float alpha)
        {
            // Tweens only the alpha channel, reading rgb each step so color changes made elsewhere
            // persist; each leg lasts half the period, so a 1 s period gives two 0.5 s legs.
            return DOTween.To(() => _targetImage.color.a, x => _targetImage.color = 
                new Color(
                    _targetImage.color.r,
                    _targetImage.color.g,
                    _targetImage.color.b,
                    x),
                alpha, _blinkPeriod / 2);
        }

        private void TryToKillSeq()
        {
            if(_seq != null)
            {
                _seq.Kill();
                _seq = null;
                // Restore the color captured when the blink started.
                _targetImage.color = _initialColor;
            }
        }
    }
}
