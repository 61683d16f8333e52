/*
 * Drives the weapon turret on one networked car: each frame it picks the point to aim at, turns
 * the turret toward it and decides whether the weapon fires. The owning client takes its target
 * from the TargetSelector and sends the firing flag and the target's view id through
 * OnPhotonSerializeView. Remote copies apply the received values in UpdateParams and only aim,
 * turning the turret with SetNewTargetInstant instead of SetNewTarget. When there is no target
 * object, the aim point comes from a forward raycast.
 */
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// Контроллер башни оружия для игрока и его ботов
    /// Слушает апдейты с прицела
    /// Проверят возможность стрельбы с уже владеемого оружия
    /// Управляет башней
    /// Отправляет сообщение о выстрелах на оружие
    /// </summary>
    public partial class F3DPlayerTurretController2 : MonoBehaviour
    {
        public TargetSelector TargetSelector { get; set; }
        public WeaponUpgradeDef weapon;
        // Seconds since the turret last had a target.
        public float TimeWithouTarget;

        [SerializeField] private Transform _target;
        [SerializeField] private PhotonView _photonView;
        [SerializeField] private F3DFXController fxController;
        [SerializeField] private F3DTurret turret;
        [SerializeField] private CarScript _carScript;

        /// <summary>
        /// One static buffer is shared by every turret, so the raycast allocates nothing; hits
        /// beyond the tenth are dropped.
        /// </summary>
        private static RaycastHit[] raycastHits = new RaycastHit[10];
        private int _layerMask;
        private bool _isShooting;
        private int _newTargetId;
        private int _targetViewId;
        private Transform _targetObject;

        public Transform TargetAim
        {
            get
            {
                return _target;
            }
        }

        private void Start()
        {
            ContainerHolder.Container.BuildUp(this);
            // Only colliders on the "Car" layer can stop the fallback aiming ray.
            _layerMask = LayerMask.GetMask("Car");
        }

        private void Update()
        {
            // A remote copy first applies the last received network state, so the aiming below
            // uses the current target.
            if (!_photonView.isMine)
            {
                UpdateParams();
            }

            UpdateTarget();
            CheckForTurn();
            CheckForFire();
        }

        /// <summary>
        /// Re-aims at once, without waiting for the next Update.
        /// </summary>
        public void ResetWeapon()
        {
            _target.localPosition = Vector3.zero;
            CheckForTurn();
        }

        private void UpdateParams()
        {
            fxController.IsShooting = _isShooting;

            // The target is looked up again only when the received id changes. If no car has that
            // id, _targetObject stays null and aiming falls back to the raycast.
            if (_newTargetId != _targetViewId)
            {
                _targetObject = null;
                _targetViewId = _newTargetId;

                var targetCar = CarScript.GetByViewId(_targetViewId);

                if (targetCar != null)
                {
                    _targetObject = targetCar.GetComponent<Damageable>().hitBox.transform;
                }
            }
        }

        private void UpdateTarget()
        {
            if (!_photonView.isMine)
            {
                return;
            }

            if (!TargetSelector || TargetSelector.targetCar == null)
            {
                TimeWithouTarget += Time.deltaTime;

                // While a shot is still continuing, the last target is kept so the burst stays
                // aimed at it.
                if (!fxController.IsShootingContinuing())
                {
                    _targetViewId = 0;
                    _targetObject = null;
                }

                return;
            }

            TimeWithouTarget = 0f;

            var carScript = TargetSelector.targetCar;
            _targetViewId = carScript.photonView.viewID;
            _targetObject = carScript.damageable.hitBox.transform;
        }

        private void CheckForFire()
        {
            if (!_photonView.isMine)
            {
                return;
            }

            // A game mode that forbids movement also stops firing, even a shot that is still
            // continuing.
            if (GameModePicker.instance && GameModePicker.instance.GameModeObject
                && !GameModePicker.instance.GameModeObject.IsMovingAllowed())
            {
                fxController.IsShooting = false;
                return;
            }

            // && binds tighter than ||, so a continuing shot keeps IsShooting true even when every
            // other check fails. The distance must lie strictly inside the range: with MinDistance
            // 5 and MaxDistance 100, a distance of 100 does not fire.
            fxController.IsShooting = TargetSelector != null && TargetSelector.targetCar != null && TargetSelector.targetCar.damageable.isAlive && TargetSelector.TargetLocked
                                      && TargetSelector.DistanceToCar[TargetSelector.targetCar] > weapon.MinDistance && TargetSelector.DistanceToCar[TargetSelector.targetCar] < weapon.MaxDistance
                                      && fxController.OwnerCar.damageable.isAlive || fxController.IsShootingContinuing();
        }

        private void CheckForTurn()
        {
            if (_targetObject == null)
            {
                var raycastsCount = Physics.RaycastNonAlloc(transform.position, transform.forward,
                    raycastHits, weapon.MaxDistance, _layerMask, QueryTriggerInteraction.Ignore);

                bool worldHit = false;
                Vector3 point = Vector3.zero;
                float distance = float.MaxValue;

                // Takes the nearest hit that is not this car's own hitbox. With hits at 30 (own
                // hitbox) and 45, the aim point is the one at 45.
                for (int i = 0; i < raycastsCount; i++)
                {
                    if (raycastHits[i].collider == _carScript.damageable.hitBox)
                    {
                        continue;
                    }

                    if (raycastHits[i].distance < distance)
                    {
                        distance = raycastHits[i].distance;
                        point = raycastHits[i].point;
                    }

                    worldHit = true;
                }

                if (worldHit)
                {
                    _target.transform.position = point;
                }
                else
                {
                    // With nothing hit, the aim point is set 50000 units straight ahead.
                    _target.transform.position = transform.position + transform.forward * 50000;
                }
            }
            else
            {
                _target.transform.position = _targetObject.position;
            }

            if (_photonView.isMine)
            {
                turret.SetNewTarget(_target.transform.position);
            }
            else
            {
                turret.SetNewTargetInstant(_target.transform.position);
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Values are read in the same order they are written below: the firing flag first,
            // then the target view id.
            if (stream.isReading)
            {
                _isShooting = (bool) stream.ReceiveNext();
                _newTargetId = (int) stream.ReceiveNext();
            }
            else
            {
                stream.SendNext(fxController.IsShooting);
                stream.SendNext(_targetViewId);
            }
        }
    }
}
