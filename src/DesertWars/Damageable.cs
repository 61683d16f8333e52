/*
 * Tracks a car's hitpoints and barrier across Photon clients. Local hits are batched by
 * ApplyDamage and sent by TrySendDamage as a RemoteApplyDamage RPC to all clients; there the
 * target's own view scales the amount by the local player's MatchesWon, drains barrier before
 * hitpoints and, on the owning client, raises RegisterDeath when hitpoints hit zero. RegisterDeath
 * credits kills and assists, reports the death to the server and statistics, and plays the death
 * effect before OnDestroyObject. Update ticks damage-over-time, flushes pending damage and, for
 * the main player, keeps one damage indicator per enemy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon;
using LordaraLib.SharedLogic.Modules;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DesertWars
{
	public partial class Damageable : PunBehaviour
	{
		public BoxCollider hitBox;
		/// <summary>
		/// Used for the death motion; forces from RPCs go to _rb, which Awake takes from the same
		/// GameObject.
		/// </summary>
		[SerializeField] internal Rigidbody _rigidbody;

		[Inject] private ExperienceModule _expModule;
		[Inject] private ScoreboardStateHolder _scoreboardStateHolder;
		[Inject] private BattleResultsCollector _battleResultsCollector;
		[Inject] private CarsModule _carsModule;
		[Inject] private GameStatisticsModule _gameStatisticsModule;

		[SerializeField] private PhotonView _photonView;
		[SerializeField] private ParticleSystem _deathEffect;
		private const float DestroyEffectTime = 2f;

		private CarUpgradeDef _upgradeDef;
		public float HealthRegenAmount;
		/// <summary>
		/// Pending damage batch: the summed amount, the last damager, the ram flag and the batch's
		/// age all reset together in TrySendDamage.
		/// </summary>
		private float _accumulatedDamage;
		private int _lastDamagerViewId;
		private bool _isRam;
		private float _damageAggregatorTimer;

		public static Action OnSomebodyDied = () => { };
		public Action<int> OnDeath = (int i) => { };
		public Action OnBirth = () => { };
		public Action OnDestroyObject = () => { };
		public Action<int, float, bool> OnDamage = (int damagerViewId, float damageAmount, bool isRam) => { };
		public Action OnRegenerate = () => { };
		public Action<int, float> OnHeal = (int healerViewId, float healValue) => { };
		public Action<float> OnShield = (float amount) => { };
		

		/// <summary>
		/// Hitpoints as a 0..1 fraction, e.g. 30 of 120 gives 0.25; the MatchesWon damage rules
		/// compare it against 0.2.
		/// </summary>
		public float Health => Mathf.Clamp01(hitpoints / maxHitpoints);

		public bool isAlive = true;
		public float hitpoints = 100;
		public float maxHitpoints = 100;
		public float maxBarrier = 100;
		
		public float barierPoints = 0;
		[SerializeField] private float _minDamageToSend = 6;
		[SerializeField] private float _regenPerSecond = 5;
		[SerializeField] private float _regenCooldown = 2;

		private DamagerInfoComparer diComparer = new DamagerInfoComparer();
		private Rigidbody _rb;
		private CarScript _owner;
		[SerializeField]
		public List<DamagerInfo> damagerInfos = new List<DamagerInfo>(3);

		public GameObject barrier;
		public GameObject carBarrier;
		public Rigidbody bodyRigidBody;

		[SerializeField] private ForceMode _forceMode = ForceMode.Impulse;
		public float koefOfForce = 250;
		public Action OnDebugDeath = () => { };


		/// <summary>
		/// One damage-over-time source per damager; DmgTime counts down from DmgDuration and their
		/// ratio drives the effect's progress.
		/// </summary>
		private class DOTInfo
		{
			public int DamagerViewId;
			public float DmgPerSec;
			public float DmgTime;
			public float DmgDuration;
			public Effect effect;
		}

		private List<DOTInfo> _dotsInfo = new List<DOTInfo>();
		private Coroutine _regenCoroutine;

		private DateTime _spawnTime;

        private void Awake()
        {
            // Injected modules must be filled here, before Start or any RPC uses them.
            ContainerHolder.Container.BuildUp(this);
            _rb = GetComponent<Rigidbody>();
            _owner = GetComponent<CarScript>();
        }

		private void Start()
		{
			// Only the owner regenerates; other clients receive hitpoints through
			// OnPhotonSerializeView.
			if (photonView.isMine)
				ResetRegeneration();

            _spawnTime = DateTime.UtcNow;
		}

        /// <summary>
        /// Refills hitpoints to the upgrade's maximum; maxBarrier is a rounded share of it, e.g.
        /// 150 hitpoints at 0.4 gives 60. ResetAfterDeath reapplies the stored def, so this must
        /// have run once before it.
        /// </summary>
        public void ApplyUpgrade(CarUpgradeDef upgradeDef)
		{
			_upgradeDef = upgradeDef;

			hitpoints = upgradeDef.HitPoints;
			maxHitpoints = upgradeDef.HitPoints;
			_regenPerSecond = upgradeDef.RegenPerSecond;
			_regenCooldown = upgradeDef.RegenCooldown;
			maxBarrier = Mathf.RoundToInt(maxHitpoints * upgradeDef.MaxBarrierHealthPct);
		}

		public void ResetAfterDeath()
		{
			_dotsInfo.Clear();
			ApplyUpgrade(_upgradeDef);

			isAlive = true;
			_deathEffect.Stop();
			_rigidbody.velocity = Vector3.zero;
			_rigidbody.angularVelocity = Vector3.zero;
            _spawnTime = DateTime.UtcNow;

            OnBirth.Invoke();
		}

		private void ResetRegeneration()
		{
			if (_regenCoroutine != null)
				StopCoroutine(_regenCoroutine);

			_regenCoroutine = StartCoroutine(Regenerate());
		}

		/// <summary>
		/// Waits the cooldown, then heals in whole _regenPerSecond steps once per accumulated
		/// second until full. Between steps HealthRegenAmount grows as a fraction of max, e.g. 5
		/// per second on 100 max reaches 0.05 just before the step resets it. ResetRegeneration
		/// restarts the coroutine on each hit, so the cooldown starts over.
		/// </summary>
		private IEnumerator Regenerate()
		{
			HealthRegenAmount = 0;
			yield return new WaitForSeconds(_regenCooldown);

			var timer = 0f;
			while (hitpoints < maxHitpoints)
			{
				timer += Time.deltaTime;
				HealthRegenAmount += _regenPerSecond * Time.deltaTime / maxHitpoints;

				if (timer >= 1.0f)
				{
					timer -= 1;
					HealthRegenAmount = 0;
					hitpoints = Mathf.Clamp(hitpoints + _regenPerSecond, 0, maxHitpoints);
					OnRegenerate();
				}

				yield return null;
			}

			HealthRegenAmount = 0;
		}

		/// <summary>
		/// Skipped while an Invincibility effect is active. Only a hit above 5% of max hitpoints
		/// tries to send at once; smaller hits wait for Update, and both still pass TrySendDamage's
		/// threshold and timer.
		/// </summary>
		public void ApplyDamage(int damagerViewId, float damageAmount, bool isRam = false)
		{
			if (_owner.GetEffect(EffectType.Invincibility) != null)
				return;

			_accumulatedDamage += damageAmount;
			_lastDamagerViewId = damagerViewId;
			_isRam = isRam;
			if (damageAmount > maxHitpoints * 0.05f)
			{
				TrySendDamage();
			}
		}

		public static bool noDamageAll = false;
		[PunRPC]
		public void RemoteApplyDamage(int damagerViewId, int targetViewId, float damageAmount, bool isRam)
		{
			var damager = CarScript.GetByViewId(damagerViewId);
			if (photonView.viewID == targetViewId && _owner.IsInvincible)
				return;

			damageAmount *= 1;

			// On the damager's client the target is remembered for 5 seconds, refreshed on every
			// hit; RegisterDeath reads this for ram kills and assists.
			if (CarScript.Player.ViewId == damagerViewId)
			{
				var containsAlready = false;
				for (var i = 0; i < CarScript.RecentlyDamagedPlayers.Count; i++)
				{
					if (CarScript.RecentlyDamagedPlayers[i].ViewId == targetViewId)
					{
						CarScript.RecentlyDamagedPlayers[i].Time = 5f;
						CarScript.RecentlyDamagedPlayers[i].IsRam = isRam;
						containsAlready = true;
						break;
					}
				}

				if (!containsAlready)
				{
					CarScript.RecentlyDamagedPlayers.Add(new RecentlyDamagedPlayer
					{
						ViewId = targetViewId,
						IsRam = isRam,
						Time = 5f
					});
				}

				if (CarScript.Player.IsCarFlying && !isRam)
				{
					CarScript.Player.DealtDamageInAir = true;
				}
			}

			// Only the target's own component changes hitpoints; the other components on this
			// client only do the bookkeeping above and below.
			if (photonView.viewID == targetViewId)
			{

				// A lethal hit from someone else while the local player has no matches won is
				// dropped entirely, though the callbacks below still receive the unscaled amount.
				bool firstRoom = _expModule.MatchesWon == 0 && CarScript.Player.ViewId != damagerViewId && damageAmount > hitpoints;
				if (!firstRoom)
				{
					// With 0 wins damage is multiplied by Health and zeroed below 20% health, e.g.
					// 40 at Health 0.5 becomes 20; up to 2 wins it is then halved and adjusted by
					// the team score difference; 3 to 5 wins halves it.
					if (_expModule.MatchesWon == 0 && CarScript.Player.ViewId != damagerViewId)
					{
						damageAmount *= Health;
						if (Health < .2f)
						{
							damageAmount = 0.0f;
						}
					}

					if (_expModule.MatchesWon <= 2 && CarScript.Player.ViewId != damagerViewId)
					{
						damageAmount /= 2.0f;
						{
							var otherScore = _scoreboardStateHolder.GetTeamScore(Team.Beta);
							var myScore = _scoreboardStateHolder.GetTeamScore(CarScript.PlayerTeam);
							if (Health < .2f && _owner.Team == Team.Alpha && myScore - otherScore < 2)
							{
								damageAmount = 0.0f;
							}
							if (Health < .2f && _owner.Team == Team.Beta && myScore - otherScore >= 2)
							{
								damageAmount = 0.0f;
							}

							if (_owner.Team == Team.Alpha && myScore - otherScore >= 2)
							{
								damageAmount *= 2;
							}
						}
					}

					if (_expModule.MatchesWon > 2 && _expModule.MatchesWon < 6 && CarScript.Player.ViewId != damagerViewId)
					{
						damageAmount /= 2.0f;
					}

					// Barrier absorbs first and only the remainder reaches hitpoints, e.g. barrier
					// 10 against 25 damage leaves barrier 0 and takes 15; hitpoints stop at 0.
					if (barierPoints > damageAmount)
					{
						barierPoints -= damageAmount;
					}
					else
					{
						damageAmount -= barierPoints;
						barierPoints = 0;
						hitpoints -= damageAmount;

						if (hitpoints < 0)
							hitpoints = 0;
					}
				}
				// Every hit on the target, even one scaled to zero, restarts the regeneration
				// cooldown.
				ResetRegeneration();

				OnDamage(damagerViewId, damageAmount, isRam);
				_battleResultsCollector.OnDamage(damagerViewId, (int) damageAmount, isRam);

				// The isAlive check keeps a second lethal batch from sending RegisterDeath again.
				if (hitpoints == 0 && isAlive && _photonView.isMine)
				{
					_dotsInfo.Clear();
					_photonView.RPC("RegisterDeath", PhotonTargets.All, damagerViewId, targetViewId);
				}
			}

			// Indicator strength grows by ten times the hit's share of max hitpoints, e.g. 5 of
			// 100 adds 0.5, capped at 1, and holds for 2 seconds.
			if (_owner.IsMainPlayer)
			{
				for (var i = 0; i < damagerInfos.Count; i++)
				{
					var indicator = damagerInfos[i];

					if (indicator.damagerViewId == damagerViewId && damager != null)
					{
						indicator.recentDamage += damageAmount / maxHitpoints * 10;
						indicator.recentDamage = Mathf.Clamp01(indicator.recentDamage);
						indicator.timer = 2;
						damagerInfos[i] = indicator;
						break;
					}
				}
			}
		}

		private IEnumerator DebugDestroy()
		{
			ShowDeathEffect();
			yield return new WaitForSeconds(DestroyEffectTime);

			Destroy(gameObject);
			OnDebugDeath();
		}

		[PunRPC]
		public void RegisterDeath(int damagerViewId, int targetViewId)
		{

			isAlive = false;
			

			var index = -1;
			for (var i = 0; i < CarScript.RecentlyDamagedPlayers.Count; i++)
			{
				if (CarScript.RecentlyDamagedPlayers[i].ViewId == targetViewId)
				{
					index = i;
					break;
				}
			}

			if (CarScript.Player != null && CarScript.Player.ViewId == damagerViewId)
			{
				var otherPlayer = CarScript.GetByViewId(targetViewId);
				if (otherPlayer.CurrScore > 0)
				{
					_battleResultsCollector.OnCubeKill();
				}
				else if (index >= 0 && CarScript.RecentlyDamagedPlayers[index].IsRam)
				{
					_battleResultsCollector.OnRamKill();
				}
				else if (EventsFeed.RANGEKILL_WEAPONS.Contains(_carsModule.CurrentMainWeapon.WeaponType) 
					&& _carsModule.CurrentWeaponUpgrade.MaxDistance - CarScript.Player.TargetSelector.DistanceToCar[otherPlayer] <= 10f)
				{
					_battleResultsCollector.OnLongRangeKill();
				}
				else
				{
					_battleResultsCollector.OnKill();
				}
			}
			else if (index >= 0)
			{
				_battleResultsCollector.OnAssist();
			}

			// Dropping the entry keeps a later death of the same view id from crediting this
			// damage again.
			if (index >= 0)
				CarScript.RecentlyDamagedPlayers.RemoveAt(index);

			// Only the victim's owner reports the death to the server, so it is sent once.
			if (photonView.viewID == targetViewId && photonView.isMine)
			{
				if (_owner.IsMainPlayer)
				{
					GameModePicker.instance.GameModeObject.OnPlayerDeath();
					_battleResultsCollector.OnDeath();
				}
				
				var clientMessage = new DesertWarsClientMessage
				{
					RegisterDeath = new RegisterDeath {KillerId = damagerViewId, VictimId = targetViewId}
				};

				PhotonServerInterface.SendMessageToServer(clientMessage);
			}

			_dotsInfo.Clear();
			OnDeath(damagerViewId);
			OnSomebodyDied();

			StartCoroutine(DestroyWithEffect());

			if (CarScript.Player != null && CarScript.Player.photonView.viewID == damagerViewId)
			{
				var distance = (transform.position - CarScript.Player.transform.position).magnitude;
				GameStatistics.OnKill(CarScript.Player.damageable._upgradeDef.ItemId,
				                      CarScript.Player.WeaponController.WeaponDef.Id,
				                      CarScript.Player.damageable._upgradeDef.Level,
				                      CarScript.Player.WeaponController.WeaponUpgradeDef.Level,
				                      GameModePicker.GameMode.ToString(),
				                      distance,
				                      _owner._upgradeDef.ItemId,
				                      _gameStatisticsModule.GetStartedMatches());
			}

			if (CarScript.Player != null && CarScript.Player.photonView.viewID == targetViewId)
			{
				// Score lookup uses the view id for bots and the Photon player id for people.
				var target = 0;
				if (_owner.IsBot)
				{
					target = _photonView.viewID;
				}
				else
				{
					target = PhotonNetwork.player.ID;
				}
				GameStatistics.OnDeath(_upgradeDef.ItemId, _owner.WeaponController.WeaponDef.Id, (int) (DateTime.UtcNow - _spawnTime).TotalSeconds, _scoreboardStateHolder.GetScore(target), _gameStatisticsModule.GetStartedMatches());
			}
		}

		/// <summary>
		/// After the effect time it freezes the wreck only if no respawn has set isAlive again, and
		/// only the owner raises OnDestroyObject.
		/// </summary>
		private IEnumerator DestroyWithEffect()
		{
			ShowDeathEffect();
			yield return new WaitForSeconds(DestroyEffectTime);
			StopCoroutine(StopRotation());
			if (!isAlive)
			{
				_rigidbody.velocity = Vector3.zero;
				_rigidbody.angularVelocity = Vector3.zero;
				GetComponent<CarGravityController>().useGravity = false;
			}

			if (photonView.isMine)
				OnDestroyObject();
		}
		
		[ContextMenu("DeathEffect")]
		private void ShowDeathEffect()
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3("CarExplosion", transform.position);
			_rigidbody.useGravity = true;
			_rigidbody.velocity += Vector3.up * 9;
			StartCoroutine(StopRotation());
			_deathEffect.Play();
		}

		/// <summary>
		/// Waits a frame after the upward kick, then clears the spin and adds a random tumble.
		/// </summary>
		private IEnumerator StopRotation()
		{
			yield return null;
			_rigidbody.angularVelocity = Vector2.zero;
			_rigidbody.AddTorque(Random.onUnitSphere * 2.5f, ForceMode.VelocityChange);
		}

		/// <summary>
		/// Send and receive order must match: barrier, hitpoints, alive.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.isReading)
			{
				barierPoints = (float) stream.ReceiveNext();
				hitpoints = (float) stream.ReceiveNext();
				isAlive = (bool) stream.ReceiveNext();
			}
			else
			{
				stream.SendNext(barierPoints);
				stream.SendNext(hitpoints);
				stream.SendNext(isAlive);
			}
		}

		[PunRPC]
		public void RemoteAddForceAtPosition(int targetID, Vector3 force, Vector3 hitPosition)
		{
			if (_photonView.viewID == targetID)
			{
				// Force is scaled by koefOfForce and applied only on the component whose view id
				// matches.
				_rb.AddForceAtPosition(force * koefOfForce, hitPosition, _forceMode);
			}
		}

		[PunRPC]
		public void RemoteHeal(int healerViewId, int targetId, float healValue)
		{
			// OnHeal gets the hitpoints actually gained, not the requested value.
			if (hitpoints < maxHitpoints)
			{
				var newHealth = Mathf.Clamp(hitpoints + healValue, healValue, _upgradeDef.HitPoints);
				var realHealAmount = newHealth - hitpoints;
				hitpoints = newHealth;
				OnHeal(healerViewId, realHealAmount);
			}
		}

		[PunRPC]
		public void RemoteAddBarrier(int targetId, float amount)
		{
			// Barrier never exceeds maxBarrier, while OnShield receives the requested amount.
			barierPoints += amount;
			barierPoints = Mathf.Clamp(barierPoints, 0, maxBarrier);
			OnShield(amount);
		}

		public void Heal(int healerViewId, float healValue)
		{
			_photonView.RPC("RemoteHeal", PhotonTargets.All, healerViewId, _photonView.viewID, healValue);
		}

		[PunRPC]
		public void RemoteAddExplosionForce(int targetID, float force, Vector3 position, float radius)
		{
			if (_photonView.viewID == targetID)
			{
				_rb.AddExplosionForce(force, position, radius, 2, ForceMode.Impulse);
			}
		}

		public void AddForceAtPosition(Vector3 force, Vector3 hitPosition)
		{
			_photonView.RPC("RemoteAddForceAtPosition", PhotonTargets.All, _photonView.viewID, force, hitPosition);
		}

		public void AddExplosionForce(float force, Vector3 position, float radius)
		{
			_photonView.RPC("RemoteAddExplosionForce", PhotonTargets.All, _photonView.viewID, force, position, radius);
		}

		public void ApplyDOT(int damagerViewId, float dmgPerSec, float dmgTime)
		{
			_photonView.RPC("RemoteApplyDot", PhotonTargets.All, damagerViewId, _photonView.viewID, dmgPerSec, dmgTime);
		}

		[PunRPC]
		private void RemoteApplyDot(int damagerViewId, int targetViewId, float dmgPerSec, float dmgTime)
		{
			// Damage-over-time is tracked only by the target's owner; other clients ignore the
			// RPC.
			if (!_photonView.isMine || _photonView.viewID != targetViewId)
				return;

			// A repeat from the same damager refreshes rate and timer instead of stacking a second
			// entry or effect.
			var containsAlready = false;
			for (var i = 0; i < _dotsInfo.Count; i++)
			{
				var info = _dotsInfo[i];
				if (info.DamagerViewId == damagerViewId)
				{
					info.DmgPerSec = dmgPerSec;
					info.DmgTime = dmgTime;
					info.DmgDuration = dmgTime;
					containsAlready = true;
					break;
				}
			}

			if (!containsAlready)
			{
				var effect = _owner.AddEffect(EffectType.DamageDot, false);
				_dotsInfo.Add(new DOTInfo {DamagerViewId = damagerViewId, DmgPerSec = dmgPerSec, DmgTime = dmgTime, DmgDuration = dmgTime, effect = effect});
			}
		}

		public void TrySendDamage()
		{
			// Sends only once the batch reaches _minDamageToSend and has been pending for 0.05 s,
			// so a total below the minimum stays pending until more damage arrives.
			if (_accumulatedDamage >= _minDamageToSend && _damageAggregatorTimer >= 0.05f)
			{
				_photonView.RPC("RemoteApplyDamage", PhotonTargets.All,
				                _lastDamagerViewId, _photonView.viewID, _accumulatedDamage, _isRam);
				_accumulatedDamage = 0;
				_damageAggregatorTimer = 0;
				_isRam = false;
			}
		}

		public void Update()
		{
			if (photonView.isMine)
			{
				// Damage-over-time ticks join the same batch as direct hits; a finished entry
				// removes its effect and --i keeps the loop on the next item.
				for (var i = 0; i < _dotsInfo.Count; i++)
				{
					var dotInfo = _dotsInfo[i];
					ApplyDamage(dotInfo.DamagerViewId, dotInfo.DmgPerSec * Time.deltaTime);
					_dotsInfo[i].DmgTime -= Time.deltaTime;
					_dotsInfo[i].effect.progress = _dotsInfo[i].DmgTime / _dotsInfo[i].DmgDuration;
					if (dotInfo.DmgTime <= 0)
					{
						_owner.RemoveEffect(_dotsInfo[i].effect);
						_dotsInfo.RemoveAt(i);
						--i;
					}
				}
			}

			TrySendDamage();

			// The batch only ages while damage is pending; TrySendDamage resets the age on send.
			if (_accumulatedDamage > 0)
			{
				_damageAggregatorTimer += Time.deltaTime;
			}

			if (_owner.IsMainPlayer)
			{
				// Adds an indicator for each enemy without one, then drops indicators whose car no
				// longer resolves by view id.
				for (var i = 0; i < CarScript.PlayersList.Count; i++)
				{
					var player = CarScript.PlayersList[i];
					if (player.Team == CarScript.PlayerTeam) continue;

					var isMissing = true;
					foreach (var damagerInfo in damagerInfos)
					{
						if (damagerInfo.damagerViewId == player.photonView.viewID)
						{
							isMissing = false;
							break;
						}
					}

					if (!isMissing) continue;
					var indicator = new DamagerInfo();
					indicator.damagerViewId = player.PhotonView.viewID;
					damagerInfos.Add(indicator);
				}

				for (var i = 0; i < damagerInfos.Count; i++)
				{
					var indicator = damagerInfos[i];
					var car = CarScript.GetByViewId(indicator.damagerViewId);

					if (car == null)
					{
						damagerInfos.RemoveAt(i);
						i--;
						continue;
					}

					// Strength holds while the timer runs, then eases toward zero and snaps to
					// zero below 0.1.
					if (indicator.timer > 0)
					{
						indicator.timer -= Time.deltaTime;
					}
					else if (indicator.recentDamage > 0.1f)
					{
						indicator.recentDamage = Mathf.Lerp(indicator.recentDamage, 0, Time.deltaTime);
					}
					else
					{
						indicator.recentDamage = 0;
					}

					var lookDir = car.transform.position - transform.position;
					// The viewport point is recentred so the screen centre is the origin; for a
					// car behind the camera (z < 0) it is mirrored first, and the normalized x and
					// y become the indicator direction.
					lookDir = Camera.main.WorldToViewportPoint(car.transform.position);
					if (lookDir.z < 0)
					{
						lookDir *= -1;
						lookDir += Vector3.one * 0.5f;
					}
					else
					{
						lookDir -= Vector3.one * 0.5f;
					}

					var forward = new Vector2(lookDir.x, lookDir.y);

					indicator.dir = forward.normalized;

					damagerInfos[i] = indicator;
				}
			}
		}
	}
}
