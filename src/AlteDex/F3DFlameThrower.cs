/*
 * Applies flamethrower damage alongside a particle effect. On the client whose PhotonView is mine,
 * Update sweeps a capsule from the emitter along forward for FireRange with radius FireRadius. It
 * maps the colliders hit to at most three live enemy cars and gives each per-frame direct damage
 * plus a damage-over-time effect. SetF3DFxController, ApplyWeaponDef and DamagerViewId must be set
 * before Update runs. Despawn, also reached from OnDisable, detaches the effect, stops the
 * particles and schedules the return to the pool.
 */
using UnityEngine;
using LordaraLib.SharedLogic.Modules;

namespace AlteDex
{
    public partial class F3DFlameThrower : MonoBehaviour, WeaponDefDependent
    {
        public ParticleSystem heat;
        [SerializeField] private LayerMask _carsLayerMask;

        ParticleSystem ps;
        bool despawn;
        F3DFXController _fxController;
        WeaponUpgradeDef _def;
        /// <summary>
        /// Up to three cars damaged this frame; cleared at the start of each Update.
        /// </summary>
        CarScript[] _targets = new CarScript[3];
        /// <summary>
        /// Capsule hits; OverlapCapsuleNonAlloc drops any colliders beyond 20.
        /// </summary>
        Collider[] _hits = new Collider[20];

        void Start()
        {
            ps = GetComponent<ParticleSystem>();
        }

        void OnDisable()
        {
            Despawn();
        }

        void OnSpawned()
        {
            // Re-arms Despawn for a reused pooled instance.
            despawn = false;
        }

        void OnDespawned()
        {

        }

        void OnDespawn()
        {
            F3DPoolManager.Pools["GeneratedPool"].Despawn(transform);
        }

        public void Despawn()
        {
            // The flag makes repeated calls, such as OnDisable after an explicit Despawn, schedule
            // only one return to the pool.
            if(!despawn)
            {
                // Detaching with worldPositionStays true leaves the effect where it is while its
                // particles stop.
                transform.SetParent(null, true);
                despawn = true;
                F3DTime.time.AddTimer(1, 1, OnDespawn);
                ps.Stop();
                if (heat)
                    heat.Stop();
            }
        }

        void Update()
        {
            if(!DamagerViewId.isMine)
            {
                return;
            }

            Ray ray = new Ray(transform.position, transform.forward);
            Vector3 endPoint = ray.GetPoint(_fxController.FireRange);

            for (int i = 0; i < _targets.Length; ++i)
            {
                _targets[i] = null;
            }

            int colliderCount = Physics.OverlapCapsuleNonAlloc(transform.position, endPoint, _fxController.FireRadius, _hits, (int)_carsLayerMask);

            int hitCarsCount = 0;

            for (int i = 0; i < colliderCount; i++)
            {
                var hit = _hits[i];
                for (int j = 0; j < CarScript.PlayersList.Count; j++)
                {
                    var possTarget = CarScript.PlayersList[j];

                    if (possTarget.Team == _fxController.OwnerCar.Team) continue;
                    if (!possTarget.damageable.isAlive) continue;
                    // Cars already chosen are skipped, so a car with several colliders in the
                    // capsule is damaged once.
                    if (hitCarsCount >= 1 && possTarget == _targets[0]) continue;
                    if (hitCarsCount >= 2 && possTarget == _targets[1]) continue;
                    if (hitCarsCount >= 3 && possTarget == _targets[2]) continue;

                    // Colliders are matched to cars by root transform.
                    if (hit.transform.root == possTarget.transform.root)
                    {
                        _targets[hitCarsCount] = possTarget;
                        hitCarsCount++;
                        break;
                    }
                }

                if (hitCarsCount == 3)
                {
                    break;
                }
            }

            if(hitCarsCount > 0)
            {
                for (int i = 0; i < hitCarsCount; ++i)
                {
                    var targetCar = _targets[i];
                    // Direct damage is scaled by deltaTime, so Damage is per second. The DOT rate
                    // is Damage times FireDmgPercentPerSec rounded, e.g. 50 × 0.1 = 5 per second
                    // for FireDmgTime, and it is reapplied every frame the car stays in the flame.
                    TryToApplyDamage(DamagerViewId.viewID, targetCar, _def.Damage * Time.deltaTime * _fxController.DamageKoeff);
                    TryToApplyDOT(DamagerViewId.viewID, targetCar, Mathf.RoundToInt(_def.Damage * _fxController.FireDmgPercentPerSec), _fxController.FireDmgTime);
                }
            }
        }

        private void TryToApplyDamage(int viewId, CarScript target, float damage)
        {
            target.damageable.ApplyDamage(viewId, damage, false);
        }

        private void TryToApplyDOT(int viewId, CarScript target, float dmgPerSec, float dmgTime)
        {
            target.damageable.ApplyDOT(viewId, dmgPerSec, dmgTime);
        }

        private void OnDrawGizmos()
        {
            Ray ray = new Ray(transform.position, transform.forward);
            Vector3 endPoint = ray.GetPoint(_fxController.FireRange);

            Gizmos.DrawLine(transform.position, endPoint);
            Gizmos.DrawWireSphere(transform.position, _fxController.FireRadius);
        }

        /// <summary>
        /// Apply def for this beam
        /// </summary>
        public void ApplyWeaponDef(WeaponUpgradeDef weaponDef)
        {
            this._def = weaponDef;
        }

        public PhotonView DamagerViewId { get; set; }

        /// <summary>
        /// Empty, because damage is driven by Update while the effect is active rather than per
        /// shot.
        /// </summary>
        public void OnShoot()
        {
            
        }

        public void SetTurret(F3DPlayerTurretController2 turret)
        {
            
        }

        public void SetF3DFxController(F3DFXController fxController)
        {
            _fxController = fxController;
        }
    }
}
