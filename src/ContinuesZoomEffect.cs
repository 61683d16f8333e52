/*
 * Pulses this object's scale in an endless yoyo each time it is enabled: a prior pulse is killed,
 * scale snaps back to 1, and the loop starts after that frame ends.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public partial class ContinuesZoomEffect : MonoBehaviour
{
    [SerializeField] private float _scale;
    [SerializeField] private float _duration;
    [SerializeField] private Ease _ease;
    private Tweener _zooming;

    private void OnEnable()
    {
        if (_zooming != null)
        {
            _zooming.Kill();
        }
        transform.DOScale(1f, 0.01f);
        StartCoroutine(DoZoom());
    }

    IEnumerator DoZoom()
    {
        yield return new WaitForEndOfFrame();
        _zooming = transform.DOScale(_scale, _duration).SetEase(_ease).SetLoops(-1, LoopType.Yoyo);
    }
}
