/*
 * Each enable restarts a one-shot pulse: _target grows to 2 and _effect to 4 together over
 * _duration, then each returns to its starting x scale over _backDuration. Disabling or
 * re-enabling kills a running sequence and resets _target to 1 and _effect to 0.
 */
using DG.Tweening;
using UnityEngine;

public partial class TweenAnimation : MonoBehaviour
{
    [SerializeField] private RectTransform _target;
    [SerializeField] private RectTransform _effect;
    [SerializeField] private float _duration;
    [SerializeField] private float _backDuration;
    private Sequence _seq;

    private void OnEnable()
    {
        TryToKillSeq();
        _seq = DOTween.Sequence();
        _seq.Append(ScaleLoop(_target, 2, _duration));
        // Inserting at 0 runs the effect's pulse alongside the target's rather than after it.
        _seq.Insert(0, ScaleLoop(_effect, 4, _duration));
        _seq.Play();
    }

    Sequence ScaleLoop(RectTransform target, float xy, float duration)
    {
        var seq = DOTween.Sequence();
        var defScale = target.localScale.x;
        seq.Append(Scale(target, xy, duration));
        seq.Append(Scale(target, defScale, _backDuration));
        seq.SetAutoKill(true);
        return seq;
    }

    Tweener Scale(RectTransform target, float xy, float duration)
    {
        return DOTween.To(() => target.localScale, x => target.localScale = x, new Vector3(xy, xy, 1),
            duration);
    }

    void OnDisable()
    {
        TryToKillSeq();
    }

    void TryToKillSeq()
    {
        if (_seq == null)
        {
            return;
        }

        _seq.Kill();
        _seq = null;
        _target.localScale = Vector3.one;
        _effect.localScale = Vector3.zero;
    }
}
