/*
 * Drives exhaust particles for the locally owned car. Throttle sets particle speed and size,
 * measured acceleration sets colour and emission, and emission grows as the owner's Health drops.
 */
using UnityEngine;

namespace DesertWars
{
	public partial class CarSmokeScript : MonoBehaviour
	{
		public float Gas;
		public float Acc;

		[SerializeField] private PhotonView _photonView;
		[SerializeField] private Rigidbody _rigidbody;
		[SerializeField] private EVP.VehicleController _vehicleController;
		[SerializeField] private ParticleSystem _particleSystem;
		[SerializeField] private Color _idleColor;
		[SerializeField] private Color _loadedColor;
		[SerializeField] private float _accelerationCoeff;
		[SerializeField] private float SpeedMin;
		[SerializeField] private float SpeedMax;
		[SerializeField] private float SizeMin;
		[SerializeField] private float SizeMax;
		[SerializeField] private float EmitMin;
		[SerializeField] private float EmitMax;

		private Damageable _owner;
		private float _acceleration;
		private float _currentSpeed;

		void Start()
		{
			// Remote copies destroy this whole object. Destroy is deferred, so the parent lookup
			// below still runs this frame.
			if(!_photonView.isMine)
			{
				Destroy(this.gameObject);
			}

			_owner = GetComponentInParent<Damageable>();
		}

		void FixedUpdate ()
		{
			// Time.deltaTime here is the fixed step, and the velocity is world z. Example: z
			// velocity going from 10 to 10.2 over 0.02 s gives 10.
			_acceleration = Mathf.Abs(_currentSpeed - _rigidbody.velocity.z) / Time.deltaTime;
			_currentSpeed = _rigidbody.velocity.z;
		}

		void Update()
		{
			Gas = _vehicleController.throttleInput;
			// With a coefficient of 0.05, an acceleration of 10 becomes 0.5. Braking forces it to
			// 0.
			Acc = Mathf.Clamp01(_acceleration * _accelerationCoeff);
			if (_vehicleController.brakeInput > float.Epsilon)
			{
				Acc = 0f;
			}

			var main = _particleSystem.main;
			main.startColor = Color.Lerp(_idleColor, _loadedColor, Acc);
			// Mathf.Lerp clamps its factor, so a negative throttle in reverse gives the minimum
			// speed and size.
			main.startSpeed = Mathf.Lerp(SpeedMin, SpeedMax, Gas );
			main.startSize = Mathf.Lerp(SizeMin, SizeMax, Gas);

			var emission = _particleSystem.emission;
			// Health 1 gives no emission, and Health 0.25 gives 75% of the lerped rate.
			emission.rateOverTime = Mathf.Lerp(EmitMin, EmitMax, Acc) * (1f-_owner.Health);
		}		
	}
}
