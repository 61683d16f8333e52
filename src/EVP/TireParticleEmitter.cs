/*
 * Emits tire particles by hand through Emit, rate-limited by a time value the caller passes back
 * in. Each call emits as many particles as the elapsed time allows at emissionRate. It scales
 * their lifetime by pressure and by skid or speed, and returns the next reference time, or -1 to
 * start over.
 */
using UnityEngine;

namespace EVP
{
	[RequireComponent(typeof(ParticleSystem))]
	public partial class TireParticleEmitter : MonoBehaviour
	{
		public enum Mode { PressureAndSkid, PressureAndVelocity }

		public Mode mode = Mode.PressureAndSkid;
		public float emissionRate = 10f;
		public float emissionShuffle = 0f;
		public float maxLifetime = 7f;
		public float minVelocity = 1f;
		public float maxVelocity = 15f;
		public float tireVelocityRatio = 0.5f;
		public Color Color1 = Color.white;
		public Color Color2 = Color.gray;
		public bool randomColor;

		private ParticleSystem m_particles;
		private ParticleSystem.EmitParams m_emitParams;

		private void OnEnable()
		{
			m_particles = GetComponent<ParticleSystem>();
			// The system is stopped so that only the particles emitted here appear.
			m_particles.Stop();
		}

		public float EmitParticle(Vector3 position, Vector3 wheelVelocity, Vector3 tireVelocity, float pressureRatio, float intensityRatio, float lastParticleTime)
		{
			if(!isActiveAndEnabled)
			{
				return -1.0f;
			}

			if(lastParticleTime < 0.0f)
			{
				// A fresh start counts as one interval ago, so the first call emits one particle.
				lastParticleTime = Time.time - 1.0f / emissionRate;
			}

			// Elapsed time times the rate, truncated: at 10 per second, 0.25 s gives 2 particles.
			var emitCount = (int)((Time.time-lastParticleTime) * emissionRate);
			if(emitCount <= 0) // Minimum time interval between particles
			{
				return lastParticleTime;
			}

			var particleLifetime = 0.0f;
			switch(mode)
			{
				case Mode.PressureAndSkid: { particleLifetime = pressureRatio * intensityRatio * maxLifetime; break; }
				case Mode.PressureAndVelocity:
				{
					var velocity = tireVelocity.magnitude + wheelVelocity.magnitude;
					// Lifetime ramps linearly from 0 at minVelocity to full at maxVelocity and
					// above.
					particleLifetime = pressureRatio * maxLifetime * Mathf.InverseLerp(minVelocity, maxVelocity, velocity); break;
				}
			}

			if(particleLifetime <= 0.0f)
			{
				// A zero lifetime returns -1, so the next call starts fresh and emits at once.
				return -1.0f;
			}

			for(int i = 0; i < emitCount; ++i)
			{
				// Particles velocity, as we have local space particle system I set it to be close to wheel velocity
				var particleVelocity = wheelVelocity * 0.9f + tireVelocity * tireVelocityRatio;

				// Add randomness
				var lifetime = particleLifetime * Random.Range(0.6f, 1.4f);

				var particleSize = lifetime / maxLifetime * Random.Range(0.8f, 1.4f);

				var rotation = Random.Range(0.0f, 360.0f);
				var color = randomColor ? Color.Lerp(Color1, Color2, Random.value) : Color1;

				var randomSeed = (uint)Random.Range(0, 20000);

				m_emitParams.position = position;
				m_emitParams.rotation = rotation;
				m_emitParams.velocity = particleVelocity;
				m_emitParams.angularVelocity = 0.0f;
				m_emitParams.startLifetime = lifetime;
				m_emitParams.startSize = particleSize;
				m_emitParams.startColor = color;
				m_emitParams.randomSeed = randomSeed;

				m_particles.Emit(m_emitParams, 1);
			}
	
			// Returns now plus a jitter of up to emissionShuffle intervals: a shuffle of 0.5 at
			// rate 10 shifts the time by up to 0.05 s either way.
			return Time.time + Random.Range(-emissionShuffle, emissionShuffle) / emissionRate;
		}
	}
}
