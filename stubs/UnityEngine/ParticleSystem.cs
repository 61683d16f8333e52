// Stand-in for UnityEngine.ParticleSystem: play state and module settings are kept on the system; nothing is simulated or drawn.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool m_CollisionEnabled, m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        MinMaxCurve m_StartSpeed = new MinMaxCurve(5f), m_StartSize = new MinMaxCurve(1f);
        Burst[] m_Bursts = new Burst[0];
        Vector3 m_ShapeScale = Vector3.one;
        bool m_ColorOverLifetimeEnabled;
        Gradient m_ColorOverLifetime = new Gradient();
        bool _playing;

        public bool isPlaying => _playing;
        public bool isStopped => !_playing;
        /// <summary>
        /// The count changes only through Emit, Clear and a clearing Stop. Playing emits nothing
        /// here, whereas in Unity the count grows while the system plays.
        /// </summary>
        public int particleCount { get; private set; }

        public MainModule main => new MainModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public Color startColor { get => m_StartColor.color; set => m_StartColor = value; }

        public void Play() => Play(true);
        public void Play(bool withChildren) => ForEach(withChildren, ps => ps._playing = true);
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => ForEach(withChildren, ps =>
        {
            ps._playing = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.particleCount = 0;
        });
        /// <summary>
        /// Only this system is cleared here. Unity's Clear() also clears child systems by default.
        /// </summary>
        public void Clear() => particleCount = 0;
        public void Emit(int count) => particleCount += count;
        /// <summary>
        /// The emit parameters are ignored here. Only the count is added.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => particleCount += count;

        void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) action(this);
            else foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) action(ps);
        }

        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) => _system = system;
            public MinMaxGradient startColor { get => _system.m_StartColor; set => _system.m_StartColor = value; }
            public MinMaxCurve startSpeed { get => _system.m_StartSpeed; set => _system.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => _system.m_StartSize; set => _system.m_StartSize = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem _system;
            internal CollisionModule(ParticleSystem system) => _system = system;
            public bool enabled { get => _system.m_CollisionEnabled; set => _system.m_CollisionEnabled = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) => _system = system;
            public bool enabled { get => _system.m_EmissionEnabled; set => _system.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => _system.m_RateOverTime; set => _system.m_RateOverTime = value; }
            public int burstCount => _system.m_Bursts.Length;
            public Burst GetBurst(int index) => _system.m_Bursts[index];
            public void SetBurst(int index, Burst burst)
            {
                if (index >= _system.m_Bursts.Length) Array.Resize(ref _system.m_Bursts, index + 1);
                _system.m_Bursts[index] = burst;
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem _system;
            internal ShapeModule(ParticleSystem system) => _system = system;
            public Vector3 scale { get => _system.m_ShapeScale; set => _system.m_ShapeScale = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem _system;
            internal ColorOverLifetimeModule(ParticleSystem system) => _system = system;
            public bool enabled { get => _system.m_ColorOverLifetimeEnabled; set => _system.m_ColorOverLifetimeEnabled = value; }
            public Gradient color { get => _system.m_ColorOverLifetime; set => _system.m_ColorOverLifetime = value; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        [Serializable]
        public struct Burst
        {
            public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; }
            public float time { get; set; }
            public short minCount { get; set; }
            public short maxCount { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public float rotation { get; set; }
            public Vector3 velocity { get; set; }
            public float angularVelocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public uint randomSeed { get; set; }
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
}
