/*
 * Moves this button with DOTween between its local position captured in Awake and the local
 * position of _targetPosition, over half a second each way. Remind pulses its scale up to 1.1 and
 * back.
 */
using DG.Tweening;
using UnityEngine;

public partial class AdsButtonTweener : MonoBehaviour
{
    [SerializeField] private Transform _targetPosition;
    /// <summary>
    /// Captured in Awake, before any Show call can move the button, so Hide returns it to where it
    /// started.
    /// </summary>
    private Vector3 _originalPosition;

    void Awake()
    {
        _originalPosition = transform.localPosition;
    }

    public void Show()
    {
        DOTween.To(() => transform.localPosition,
            x => transform.localPosition = x,
            _targetPosition.localPosition, 0.5f);
    }

    public void Remind()
    {
        DOTween.To(() => transform.localScale,
                x => transform.localScale = x,
                new Vector3(1.1f, 1.1f, 1f), 0.2f)
            .SetLoops(2, LoopType.Yoyo);
    }

    public void Hide()
    {
        DOTween.To(() => transform.localPosition,
            x => transform.localPosition = x,
            _originalPosition, 0.5f);
    }
}
