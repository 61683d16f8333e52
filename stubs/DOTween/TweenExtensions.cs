// Stand-in for DOTween's settings and shortcut extensions: loops, ease, delay, callbacks, and the shortcuts of transforms, materials and audio sources.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }
    }

    /// <summary>
    /// Unlike DOTween's shortcuts, which set the transform, material or audio source as the tween's
    /// target, these tweens record no target, so nothing can find or kill them by that object.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.localPosition, x => target.localPosition = snapping ? new Vector3(Mathf.Round(x.x), Mathf.Round(x.y), Mathf.Round(x.z)) : x, endValue, duration);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, snapping ? Mathf.Round(y) : y, target.localPosition.z), endValue, duration);
        public static Tweener DOFade(this Material target, float endValue, float duration) =>
            DOTween.To(() => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration);
        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.To(() => target.volume, v => target.volume = v, endValue, duration);
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(snapping ? Mathf.Round(x) : x, target.anchoredPosition.y), endValue, duration);
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            new PunchTweener<Vector3>(() => target.localScale, x => target.localScale = x, (start, swing) => start + punch * swing, duration, vibrato, elasticity);
    }
}
