// Stand-in for DOTween's Tween, Tweener and Sequence: a tween waits its delay, captures its start value when it starts,
// plays its loops (restart, yoyo or incremental) with its ease, then completes and, by default, kills itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal float delay, duration, position, delayElapsed;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, playing = true, started, complete, autoKill = true;
        internal Sequence parent;
        internal TweenCallback onStart, onComplete, onKill, onStepComplete;
        public float timeScale = 1f;

        protected Tween(float duration)
        {
            this.duration = duration;
            DOTween.Active.Add(this);
        }

        public float Duration(bool includeLoops = true) => includeLoops ? (loops < 0 ? float.PositiveInfinity : duration * loops) : duration;
        public bool IsActive() => active;
        public bool IsPlaying() => active && playing && !complete;
        public void Play() => playing = true;
        public void Pause() => playing = false;

        public void Rewind()
        {
            playing = false;
            position = delayElapsed = 0f;
            completedLoops = 0;
            complete = false;
            if (started) Goto(0f);
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && !this.complete && loops >= 0) Advance(float.PositiveInfinity);
            active = false;
            DOTween.Active.Remove(this);
            foreach (var child in DOTween.Active.FindAll(t => t.parent == this)) child.Kill();
            onKill?.Invoke();
        }

        // Advances a top-level tween by a frame's time.
        internal void Advance(float dt)
        {
            if (!playing || complete) return;
            dt *= timeScale;
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
            }
            position = Math.Min(position + dt, Duration());
            Seek(position);
            if (complete && autoKill) Kill();
        }

        // Puts the tween at a time within its loops, firing its callbacks on the way.
        internal void Seek(float time)
        {
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            var full = Duration();
            int loop = duration <= 0f ? Math.Max(loops, 1) : (int)Math.Min(Math.Floor(time / duration), loops < 0 ? int.MaxValue : loops);
            for (; completedLoops < loop && (loops < 0 || completedLoops < loops); completedLoops++)
            {
                Goto(LoopTime(duration, completedLoops));
                onStepComplete?.Invoke();
            }
            if (time >= full)
            {
                if (!complete) onComplete?.Invoke();
                complete = true;
                return;
            }
            complete = false;
            Goto(LoopTime(time - loop * duration, loop));
        }

        float LoopTime(float within, int loop) => loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - within : within;

        internal abstract void Startup();
        internal abstract void Goto(float loopTime);

        internal float Eased(float loopTime) => duration <= 0f ? 1f : DOTween.Evaluate(ease, Math.Clamp(loopTime / duration, 0f, 1f));

        internal void Restart()
        {
            started = complete = false;
            completedLoops = 0;
        }
    }

    public abstract class Tweener : Tween
    {
        protected Tweener(float duration) : base(duration) { }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> _getter;
        readonly Action<T> _setter;
        readonly T _end;
        readonly Func<T, T, float, T> _lerp;
        T _start;

        public ValueTweener(Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp) : base(duration)
        {
            _getter = getter;
            _setter = setter;
            _end = end;
            _lerp = lerp;
        }

        internal override void Startup() => _start = _getter();

        internal override void Goto(float loopTime)
        {
            var start = loopType == LoopType.Incremental ? _lerp(_start, _end, completedLoops) : _start;
            var end = loopType == LoopType.Incremental ? _lerp(_start, _end, completedLoops + 1) : _end;
            _setter(_lerp(start, end, Eased(loopTime)));
        }
    }

    // A punch: the value swings about its start with a shrinking reach, vibrato times, and ends where it began.
    internal sealed class PunchTweener<T> : Tweener
    {
        readonly Func<T> _getter;
        readonly Action<T> _setter;
        readonly Func<T, float, T> _offset;
        readonly int _vibrato;
        readonly float _elasticity;
        T _start;

        public PunchTweener(Func<T> getter, Action<T> setter, Func<T, float, T> offset, float duration, int vibrato, float elasticity) : base(duration)
        {
            _getter = getter;
            _setter = setter;
            _offset = offset;
            _vibrato = Math.Max(vibrato, 1);
            _elasticity = elasticity;
            ease = Ease.Linear;
        }

        internal override void Startup() => _start = _getter();

        internal override void Goto(float loopTime)
        {
            var t = Eased(loopTime);
            // The swing is a sine damped linearly to zero, which DOTween's own punch does not use:
            // DOTween builds a path of separate shake points, so values between the start and the
            // end differ from the library's, though both finish at the start value.
            var swing = (float)Math.Sin(Math.PI * _vibrato * t) * (1f - t);
            _setter(_offset(_start, swing < 0f ? swing * _elasticity : swing));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> _children = new List<(float, Tween)>();
        float _lastStart;
        int _childrenLoop;

        internal Sequence() : base(0f) { ease = Ease.Linear; }

        public Sequence Append(Tween tween) => Insert(duration, tween);
        public Sequence Join(Tween tween) => Insert(_lastStart, tween);
        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }
        public Sequence PrependInterval(float interval)
        {
            for (int i = 0; i < _children.Count; i++) _children[i] = (_children[i].at + interval, _children[i].tween);
            _lastStart += interval;
            duration += interval;
            return this;
        }
        public Sequence Insert(float atPosition, Tween tween)
        {
            tween.parent = this;
            _children.Add((atPosition, tween));
            _lastStart = atPosition;
            duration = Math.Max(duration, atPosition + tween.delay + tween.Duration());
            return this;
        }

        internal override void Startup() { }

        internal override void Goto(float loopTime)
        {
            if (_childrenLoop != completedLoops && loopType != LoopType.Yoyo)
            {
                _childrenLoop = completedLoops;
                foreach (var (_, tween) in _children) tween.Restart();
            }
            foreach (var (at, tween) in _children.OrderBy(c => c.at))
            {
                var local = loopTime - at - tween.delay;
                if (local < 0f && !tween.started) continue;
                tween.Seek(Math.Clamp(local, 0f, tween.Duration()));
            }
        }
    }
}
