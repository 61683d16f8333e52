/*
 * Slides this object between its starting local position and a point shifted by _offset. When
 * _playOnStart is set, each enable moves it out at once and, after _delay, back to the origin; a
 * referenced ScrollRect is left unrestricted during the trip and set back to elastic once the
 * return tween ends.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class TweenToPosition : MonoBehaviour
{
    [SerializeField] private Vector2 _offset;
    [SerializeField] private bool _playOnStart;
    [SerializeField] private float _delay;
    [SerializeField] private float _durationToOrigin;
    [SerializeField] private float _durationToAway;
    [SerializeField] private GameObject _scrollRect;
    private Vector3 _origin;
    private Vector3 _away;

    void Awake()
    {
        DOTween.Init();

        _origin = gameObject.transform.localPosition;
        // The two-argument Vector3 sets z to 0, e.g. origin (10, 20, 5) with offset (0, -100)
        // gives (10, -80, 0).
        _away = new Vector3(_origin.x + _offset.x, _origin.y + _offset.y);
    }

    void OnEnable()
    {
        if (_playOnStart)
        {
            TweenAway();
            TweenToOrigin();
        }
    }

    public void TweenToOrigin()
    {
        StartCoroutine(TweenToOrigin(_delay));
    }

    public IEnumerator TweenToOrigin(float delay)
    {
        yield return new WaitForSeconds(delay);
        DOTween.To(() => gameObject.transform.localPosition, x => gameObject.transform.localPosition = x, _origin,
            _durationToOrigin);

        // Elastic bounds come back once the travel ends, the delay having been waited above, e.g.
        // 0.3 + 0.5 = 0.8 s after the start.
        StartCoroutine(EnableScrollingEffects(_durationToOrigin));
    }

    public void TweenAway()
    {
        if (_scrollRect != null)
        {
            // Unrestricted stops the ScrollRect from pulling its content back while it moves away.
            _scrollRect.GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Unrestricted;
        }

        DOTween.To(() => gameObject.transform.localPosition, x => gameObject.transform.localPosition = x, _away,
            _durationToAway);
    }

    public IEnumerator EnableScrollingEffects(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (_scrollRect != null)
        {
            _scrollRect.GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Elastic;
        }
    }
}
