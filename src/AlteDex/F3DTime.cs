using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// Frame-driven timers for the effects. The scene's instance, or one made on first use, is F3DTime.time.
    /// </summary>
    public class F3DTime : MonoBehaviour
    {
        private static F3DTime _time;

        public static F3DTime time
        {
            get { return _time != null ? _time : new GameObject("F3DTime").AddComponent<F3DTime>(); }
        }

        private class Timer
        {
            public int Id;
            public float Rate;
            public float Elapsed;
            // Ticks left; 0 repeats until the timer is removed.
            public int Ticks;
            public Action Callback;
        }

        private readonly List<Timer> _timers = new List<Timer>();
        private int _nextId;

        private void Awake()
        {
            _time = this;
        }

        /// <summary>
        /// Calls back every rate seconds until removed.
        /// </summary>
        public int AddTimer(float rate, Action callback)
        {
            return AddTimer(rate, 0, callback);
        }

        /// <summary>
        /// Calls back every rate seconds, ticks times.
        /// </summary>
        public int AddTimer(float rate, int ticks, Action callback)
        {
            _timers.Add(new Timer { Id = _nextId, Rate = rate, Ticks = ticks, Callback = callback });
            return _nextId++;
        }

        public void RemoveTimer(int id)
        {
            _timers.RemoveAll(t => t.Id == id);
        }

        private void Update()
        {
            foreach (var timer in _timers.ToArray())
            {
                timer.Elapsed += Time.deltaTime;
                if (timer.Elapsed < timer.Rate || !_timers.Contains(timer))
                    continue;
                timer.Elapsed -= timer.Rate;
                if (timer.Ticks > 0 && --timer.Ticks == 0)
                    _timers.Remove(timer);
                timer.Callback();
            }
        }
    }
}
