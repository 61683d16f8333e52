/*
 * Handles collisions for the locally owned car. It ignores impacts that are too slow or mostly
 * vertical, and it ignores any impact during the cooldown. Otherwise it turns the car's pre-impact
 * velocity into ram damage on an enemy car that is struck while the front checker is triggered.
 * FixedUpdate keeps a two-slot velocity history so the velocity from before the contact is still
 * available when OnCollisionEnter runs. For the main player it starts the cooldown and, unless
 * quality is Low, spawns speed-scaled debris on both cars, a second effect and a camera shake.
 * Debug mode records impact vectors for the gizmos and slows time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DesertWars;
using AlteDex;
using UnityDI;
using UnityEngine;

public partial class CarCollisionScript : MonoBehaviour
{
	public CarCollisionEffect[] Effects;
	/// <summary>
	/// Threshold compared against the magnitude of the collision's relative velocity.
	/// </summary>
	public float MinRelativeSpeed;
	public float Cooldown;
	[SerializeField] private CarScript _carScript;
	[SerializeField] private Transform _collisionEffect2;
	[SerializeField] private bool _debugCollisions;
	[Inject] private QualitySettingsManager _qualitySettingsManager;

	private Rigidbody _rigidbody;
	private Transform _collisionEffect;
	/// <summary>
	/// Slot 0 holds the older sample and slot 1 the newer one, so slot 0 is the velocity from two
	/// physics steps before the contact.
	/// </summary>
	private Vector3[] _carSpeedBeforeCollision = new Vector3[2];
	/// <summary>
	/// Time.time before which collisions are ignored; only the main player's collisions set it.
	/// </summary>
	private float _cooldownEndTimestamp;

	private class CollisionHistory
	{
		public Vector3 Point;
		public Vector3 RigidbodyVelocity;
		public Vector3 RelativeVelocity;
		public Vector3 ProjectedRelativeVelocity;
	}
	
	/// <summary>
	/// Filled only when _debugCollisions is on; OnDrawGizmos draws each entry.
	/// </summary>
	private List<CollisionHistory> _collisionHistory = new List<CollisionHistory>();

	private void Start()
	{
		ContainerHolder.Container.BuildUp(this);
		_rigidbody = GetComponent<Rigidbody>();

		// If no entry matches this car type, _collisionEffect stays null.
		var effect = Effects.FirstOrDefault(x => x.CarType == _carScript.CarType);
		
		if (effect != null)
			_collisionEffect = effect.Effect;

		F3DPoolManager.Pools["GeneratedPool"].IncrementItemsCount(_collisionEffect);
	}

	private void FixedUpdate()
	{
		_carSpeedBeforeCollision[0] = _carSpeedBeforeCollision[1];
		_carSpeedBeforeCollision[1] = _rigidbody.velocity;
	}

	void OnDrawGizmos() {
		foreach (var collisionPoint in _collisionHistory)
		{
			Gizmos.DrawCube(collisionPoint.Point, Vector3.one * 0.2f);
			
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(collisionPoint.Point + Vector3.up, collisionPoint.Point + collisionPoint.RigidbodyVelocity + Vector3.up);
			Gizmos.DrawWireSphere(collisionPoint.Point + collisionPoint.RigidbodyVelocity, .3f);
			
			Gizmos.color = Color.green;
			Gizmos.DrawLine(collisionPoint.Point + Vector3.up * .5f,
				collisionPoint.Point + collisionPoint.RelativeVelocity + Vector3.up * .5f);
			Gizmos.DrawWireSphere(collisionPoint.Point + collisionPoint.RelativeVelocity, .4f);
			
			Gizmos.color = Color.red;
			Gizmos.DrawLine(collisionPoint.Point, collisionPoint.Point + collisionPoint.ProjectedRelativeVelocity);
			Gizmos.DrawWireSphere(collisionPoint.Point + collisionPoint.ProjectedRelativeVelocity, .4f);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Only the Photon owner of the car evaluates collisions, so damage is applied once rather
		// than on every client.
		if (!_carScript.photonView.isMine || Time.time < _cooldownEndTimestamp) return;
		var point = collision.contacts[0];


		Vector3 relativeVelocity = collision.relativeVelocity;
		
		// The contact normal must lean less than 0.7 onto the up axis, which is about 45.6° to
		// 134.4° from vertical. Ground and roof contacts are skipped this way.
		if (relativeVelocity.magnitude > MinRelativeSpeed && Mathf.Abs(Vector3.Dot(point.normal, Vector3.up)) < .7f)
		{
			// Keeps only the part of this car's earlier velocity that lies along the impact
			// direction.
			var projectedVelocity = Vector3.Project(_carSpeedBeforeCollision[0], -collision.relativeVelocity);
	
			if (_debugCollisions)
			{
				_collisionHistory.Add(new CollisionHistory
				{
					Point = point.point,
					RigidbodyVelocity = _carSpeedBeforeCollision[0],
					RelativeVelocity = -collision.relativeVelocity,
					ProjectedRelativeVelocity = projectedVelocity
				});
			}

			
			// The projection is parallel to the impact direction, so this is 1 when the car was
			// moving into the impact, -1 when it was moving away, and 0 for a zero projection. For
			// example, a velocity of (10,0,0) against an impact direction of (1,0,0) gives 1 and a
			// damage of 10, while (-10,0,0) gives -1, and the Max below clamps it to 0.
			var angle = Vector3.Dot(-collision.relativeVelocity.normalized, projectedVelocity.normalized);
			
			CarScript otherCarScript = null;
			if (collision.rigidbody != null)
			{
				var damageable = collision.rigidbody.GetComponent<Damageable>();
				if (damageable != null)
				{
					otherCarScript = damageable.GetComponent<CarScript>();
					if (otherCarScript.Team != _carScript.Team && _carScript.CollisionChecker.Front.IsTriggered)
					{
						// This car's share of the closing speed. A projected speed of 10 against a
						// relative speed of 20 gives 0.5.
						var speedShare = projectedVelocity.magnitude / collision.relativeVelocity.magnitude;
						var damage = Mathf.Max(0, angle * projectedVelocity.magnitude);
						var damageDivisor = 200f;
						// Scales by the rammer's own max hitpoints. With 1000 hitpoints, a
						// coefficient of 1 and no boost, the factor is 1000/200*1 = 5, so a raw
						// damage of 10 deals 50.
						var damageFactor = _carScript.damageable.maxHitpoints / damageDivisor * (_carScript._upgradeDef.RamDamageCoeff + _carScript.RamDamageBoost);
						damageable.ApplyDamage(_carScript.ViewId, damage * damageFactor,true);
						if (_carScript.CarType == CarType.Police)
						{
							damageable.AddForceAtPosition(_carScript.transform.forward * speedShare * 30, point.point);
						}
						// A ram is counted in battle results only when this car supplied more than
						// half of the closing speed.
						if (_carScript.IsMainPlayer && speedShare > 0.5f)
						{
							ContainerHolder.Container.Resolve<BattleResultsCollector>().OnRam();
						}

						_carScript.OnRam();
					}
				}
			}

			if (_carScript.IsMainPlayer)
			{
				_cooldownEndTimestamp = Time.time + Cooldown;
				
				// Low quality still keeps the cooldown set above but skips all visual effects and
				// the shake.
				if (_qualitySettingsManager.CurrentQuality == QualityLevel.Low)
					return;
				
				var collisionPos = point.point + Vector3.up * 0.2f;
				float speed = _carScript._vehicleController.speed;
				const int maxSpeed = 30;
				// This value is not clamped. Lerp clamps its own t, so a speed of 15 gives 0.5 and
				// an offset of 6.5, and a speed of 45 gives an offset of 10. The burst counts in
				// SpawnPieces use the raw value, though.
				float normalizedSpeed = Mathf.Abs(speed / maxSpeed);
				const int minHeightDistanceToCamera = 3;
				const int maxHeightDistanceToCamera = 10;
				float cameraOffset = Mathf.Lerp(minHeightDistanceToCamera, maxHeightDistanceToCamera, normalizedSpeed);
				Vector3 cameraPos = _carScript.CameraController.transform.position + Vector3.up * cameraOffset;
				// Debris is aimed at a point above the camera, higher at greater speed.
				Quaternion dir = Quaternion.LookRotation(cameraPos - collisionPos);
				SpawnPieces(collisionPos, dir, normalizedSpeed);
				if (otherCarScript != null)
				{
					var carCollisionScript = otherCarScript.GetComponent<CarCollisionScript>();
					// The other car spawns its own type's debris, oriented along the relative
					// velocity.
					carCollisionScript.SpawnPieces(collisionPos,
						Quaternion.LookRotation(collision.relativeVelocity.normalized, Vector3.up), normalizedSpeed);

					if (_debugCollisions)
					{
						StartCoroutine(SlowMo());
					}
				}

				F3DPoolManager.Pools["GeneratedPool"].Spawn(_collisionEffect2, collisionPos, dir);
				
				CameraShake.instance.ProcessCollision(collision.relativeVelocity, normalizedSpeed);
			}
		}
	}

	public void SpawnPieces(Vector3 collisionPos, Quaternion dir, float normalizedSpeed)
	{
		// The pool may return null, in which case nothing is adjusted.
		var collisionEffect = F3DPoolManager.Pools["GeneratedPool"].Spawn(_collisionEffect, collisionPos, dir);
		if (collisionEffect != null)
		{
			var particleSystem = collisionEffect.GetComponent<ParticleSystem>();
			var emissionModule = particleSystem.emission;
			// Burst is a struct copy, so the edited values only take effect through SetBurst
			// below.
			var burst = emissionModule.GetBurst(0);
			
			// The counts are truncated by the cast. A normalizedSpeed of 0.5 gives a minimum of 12
			// and a maximum of 25.
			burst.minCount = (short) (normalizedSpeed * 25f);
			burst.maxCount = (short) (normalizedSpeed * 50f);
			particleSystem.emission.SetBurst(0, burst);
		}
	}

	private IEnumerator SlowMo()
	{
		Time.timeScale = 0.2f;
		// A realtime wait keeps the slow motion at 4 real seconds. A scaled wait at 0.2 would last
		// 20.
		yield return new WaitForSecondsRealtime(4f);
		Time.timeScale = 1f;
	}
}
