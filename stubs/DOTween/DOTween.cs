// Stand-in for DOTween (DG.Tweening): tweens and sequences that the player loop advances every frame in scaled time;
// in safe mode, as by default, a tween whose target is missing is killed with a warning.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>
    /// Only a few of DOTween's eases are here; the real Ease has more, such as the elastic and
    /// bounce ones. Unset and OutQuad both fall to Evaluate's out-quad default.
    /// </summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, InOutBack }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new List<Tween>();

        static DOTween()
        {
            Engine.Updated += () =>
            {
                foreach (var tween in Active.ToArray())
                {
                    if (!tween.active || tween.parent != null) continue;
                    try { tween.Advance(Time.deltaTime); }
                    catch (NullReferenceException e)
                    {
                        Debug.LogWarning("DOTween: the target of a tween is missing; the tween was killed (" + e.Message + ")");
                        tween.Kill();
                    }
                }
            };
            Engine.Resetting += Active.Clear;
        }

        /// <summary>
        /// Does nothing in this stub, unlike DOTween.Init, which sets up the engine and its options
        /// and returns an object for further settings.
        /// </summary>
        public static void Init() { }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        // An int tween rounds each step, as DOTween does.
        public static Tweener To(Func<int> getter, Action<int> setter, int endValue, float duration) =>
            new ValueTweener<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t));
        public static Tweener To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration) =>
            new ValueTweener<Vector2>(getter, setter, endValue, duration, Vector2.LerpUnclamped);
        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped);
        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration) =>
            new ValueTweener<Color>(getter, setter, endValue, duration, Color.LerpUnclamped);

        public static Sequence Sequence() => new Sequence();

        public static int KillAll(bool complete = false)
        {
            var all = Active.FindAll(t => t.parent == null);
            foreach (var tween in all) tween.Kill(complete);
            return all.Count;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Mathf.Pow(1f - t, 3f);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                case Ease.InBack: return c3 * t * t * t - c1 * t * t;
                case Ease.OutBack: return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
                case Ease.InOutBack:
                    return t < 0.5f ? Mathf.Pow(2f * t, 2f) * ((c2 + 1f) * 2f * t - c2) / 2f
                        : (Mathf.Pow(2f * t - 2f, 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }
}
