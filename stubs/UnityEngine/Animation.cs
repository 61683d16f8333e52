// Stand-in for Unity's legacy Animation: clips play over frames, fire their events as messages and stop at their end;
// a clip that no asset defines has length 0.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] bool m_PlayAutomatically = true;
        readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        static Animation() => Engine.Updated += () =>
        {
            foreach (var animation in Object.FindObjectsOfType<Animation>()) if (animation.enabled) animation.Sample(Time.deltaTime);
        };

        public AnimationClip clip { get => m_Animation; set => m_Animation = value; }
        public bool playAutomatically { get => m_PlayAutomatically; set => m_PlayAutomatically = value; }
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => _states.Values.Any(s => s.playing);
        public AnimationState this[string name] => State(name);
        public IEnumerator GetEnumerator() => m_Animations.Where(c => c != null).Select(c => State(c.name)).ToList().GetEnumerator();

        AnimationState State(string name)
        {
            if (_states.TryGetValue(name, out var state)) return state;
            var clip = m_Animations.FirstOrDefault(c => c != null && c.name == name) ?? (m_Animation != null && m_Animation.name == name ? m_Animation : null);
            return clip == null ? null : _states[name] = new AnimationState { name = name, clip = clip, wrapMode = clip.wrapMode == WrapMode.Default ? wrapMode : clip.wrapMode };
        }

        void Start()
        {
            if (m_PlayAutomatically && m_Animation != null) Play();
        }

        public bool Play() => m_Animation != null && Play(m_Animation.name);
        public bool Play(string animation)
        {
            var state = State(animation);
            if (state == null) return false;
            foreach (var other in _states.Values) other.playing = false;
            state.playing = true;
            Fire(state, -1f, state.time);
            return true;
        }

        public void Stop()
        {
            foreach (var state in _states.Values) { state.playing = false; state.time = 0f; }
        }
        public void Stop(string name)
        {
            var state = State(name);
            if (state != null) { state.playing = false; state.time = 0f; }
        }
        public void Rewind()
        {
            foreach (var state in _states.Values) state.time = 0f;
        }
        public bool IsPlaying(string name) => State(name)?.playing == true;
        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            m_Animations = m_Animations.Concat(new[] { clip }).ToArray();
        }
        public AnimationClip GetClip(string name) => State(name)?.clip;
        public int GetClipCount() => m_Animations.Length;

        /// <summary>
        /// Only clip time and events advance here; unlike Unity, no curve is sampled, so playing a
        /// clip changes no property of the object.
        /// </summary>
        void Sample(float deltaTime)
        {
            foreach (var state in _states.Values.Where(s => s.playing).ToArray())
            {
                float from = state.time;
                state.time += deltaTime * state.speed;
                Fire(state, from, Mathf.Min(state.time, state.length));
                if (state.time < state.length) continue;
                // PingPong falls to the last branch and stops the clip, where Unity plays it back
                // and forth; and on a Loop wrap, events between zero and the wrapped time are
                // never fired, where Unity would fire them.
                if (state.wrapMode == WrapMode.Loop && state.length > 0f) state.time %= state.length;
                else if (state.wrapMode == WrapMode.ClampForever) state.time = state.length;
                else { state.playing = false; state.time = 0f; }
            }
        }

        void Fire(AnimationState state, float from, float to)
        {
            foreach (var e in state.clip.events.Where(e => e.time > from && e.time <= to))
                SendMessage(e.functionName, e.stringParameter, SendMessageOptions.RequireReceiver);
        }
    }

    public sealed class AnimationState
    {
        internal bool playing;
        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length => clip.length;
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
        public WrapMode wrapMode { get; set; }
        public bool enabled { get => playing; set => playing = value; }
    }

    public class AnimationClip : Object
    {
        [SerializeField] float m_Length;
        readonly List<AnimationEvent> _events = new List<AnimationEvent>();
        public float length => m_Length;
        public bool legacy { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events { get => _events.ToArray(); set { _events.Clear(); _events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) => _events.Add(evt);
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
}
