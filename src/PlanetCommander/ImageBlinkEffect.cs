/*
 * Loops a sweep animation. _target slides from its starting local position to a mirrored end point
 * and snaps back. Then _onCompleteEffectTarget optionally bounces, and the sequence waits
 * _blinkInterval before repeating. Awake computes the end point once. OnEnable resets positions
 * and builds the endless DOTween sequence with a fixed or random start delay; OnDisable kills it
 * and restores positions.
 */
using DG.Tweening;
using UnityEngine;

namespace PlanetCommander
{
    public partial class ImageBlinkEffect : MonoBehaviour
    {
        [SerializeField] private Transform _target;
        [SerializeField] private Transform _parent;
        [SerializeField] private Transform _onCompleteEffectTarget;
        [SerializeField] private bool _leftToRight;
        [SerializeField] private float _delay;
        [SerializeField] private float _randomDelayMin;
        [SerializeField] private float _randomDelayMax;
        [SerializeField] private float _speed;
        [SerializeField] private float _blinkInterval;
        private Vector3 _originalPosition;
        private Vector3 _endPosition;
        private Sequence _sequence;

        private void Awake()
        {
            if(_target != null)
            {
                _originalPosition = _target.localPosition;
                // With _leftToRight the start point is negated, otherwise its absolute values are
                // used; a start of (-100, 20) ends at (100, -20) or (100, 20). z is forced to 0
                // either way.
                _endPosition = !_leftToRight ? 
                    new Vector3(Mathf.Abs(_originalPosition.x), Mathf.Abs(_originalPosition.y), 0) : 
                    new Vector3(-_originalPosition.x, -_originalPosition.y, 0);
            }
        }

        private void OnEnable()
        {
            _sequence = null;
            
            _sequence = DOTween.Sequence();
            
            // A positive fixed _delay wins; the random range is used only when _delay is zero or
            // less and _randomDelayMax is positive.
            if(_delay > 0)
            {
                _sequence.SetDelay(_delay);
            }
            else if(_randomDelayMax > 0)
            {
                _sequence.SetDelay(Random.Range(_randomDelayMin, _randomDelayMax));
            }
            
            if(_target != null)
            {
                _target.localPosition = _originalPosition;
                // _parent is reset alongside _target, so it must be assigned whenever _target is.
                _parent.localScale = Vector3.one;
                _sequence
                    .Append(_target.DOLocalMove(_endPosition, _speed))
                    .Append(_target.DOLocalMove(_originalPosition, 0));
            }

            if(_onCompleteEffectTarget != null)
            {
                _sequence
                    .Append(_onCompleteEffectTarget.DOLocalMoveY(5, 0.3f).SetLoops(2, LoopType.Yoyo));
            }
            
            _sequence.AppendInterval(_blinkInterval);

            // -1 repeats the whole sequence until OnDisable kills it.
            _sequence.SetLoops(-1);
            
            _sequence.Play();
        }

        private void OnDisable()
        {
            _sequence.Kill();

            if(_onCompleteEffectTarget != null)
            {
                // Resets to the local origin, not to any earlier position.
                _onCompleteEffectTarget.localPosition = Vector3.zero;
            }

            if(_target != null)
            {
                _target.localPosition = _originalPosition;
                _parent.localScale = Vector3.one;
            }
        }
    }
}
