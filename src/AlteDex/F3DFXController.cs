using System.Collections.Generic;
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using UnityEngine;

namespace AlteDex
{
    // A car's weapon: its definition and upgrade, ammo and reload, what it aims at, and its fire: the shots it spawns and the hits they make.
    public class F3DFXController : MonoBehaviour
    {
        public F3DWeaponView _view;
        public F3DPlayerTurretController2 TurretController;
        // The shot effects of each weapon type; each car carrying the type adds a copy of them to the effect pool.
        [SerializeField] private List<F3DWeaponPreset> _shots = new List<F3DWeaponPreset>();
        // A bot sees targets within these horizontal and vertical angles off its car's forward.
        [SerializeField] private Vector2 _weaponAngles = new Vector2(30f, 20f);
        [SerializeField] private Transform _sniperImpact;
        [SerializeField] private Transform _railgunImpact;
        // Seconds a one-shot effect or an impact shows before it goes back to the pool.
        [SerializeField] private float _effectLifetime = 1f;

        // A plasma beam's damage factor grows from min to max over this many seconds on one target, and its tint with it.
        public float PlasmaBeamTimeToMaxDamage = 3f;
        public float PlasmaBeamMinDamageKoeff = 1f;
        public float PlasmaBeamMaxDamageKoeff = 3f;
        public Color PlasmaBeamColorOfMinDamage = Color.white;
        public Color PlasmaBeamColorOfMaxDamage = Color.red;
        // A flame reaches FireRange ahead, FireRadius wide, and sets each car it touches burning: this share of the damage a second, for FireDmgTime seconds.
        public float FireRange = 10f;
        public float FireRadius = 1.5f;
        public float FireDmgPercentPerSec = 0.25f;
        public float FireDmgTime = 3f;
        // A laser tazer holds on to its car this long after the turret loses it.
        public float MaxTimeWithoutTarget = 1f;

        public event System.Action WeaponShot;

        public CarScript OwnerCar;
        public CarScript targetCar;
        public WeaponUpgradeDef WeaponUpgradeDef;
        public int ammo;
        public float reloadTimer;
        public float DamageKoeff = 1f;
        public bool IsShooting;
        public bool IsBot;

        private WeaponDef _weaponDef;
        private int _currentSocket;
        private float _nextShotTime;
        // A beam or flame that stays on the socket while the weapon fires, and its beam if it is one.
        private Transform _continuousShot;
        private F3DBeam _beam;
        private WeaponDefDependent[] _shotParts;

        // A new definition puts its weapon model on the view.
        public WeaponDef WeaponDef
        {
            get => _weaponDef;
            set
            {
                _weaponDef = value;
                _view.SetCurrentWeapon(value.WeaponType);
            }
        }

        public float MaxDistanceToShoot => WeaponUpgradeDef.MaxDistance;

        public Transform CurrentSocket => _view.TurretSocket[_currentSocket].transform;

        public float GetCurrentWeaponMaxDistance()
        {
            return MaxDistanceToShoot;
        }

        public float GetHitChance(float distance)
        {
            return _view.HitChance.GetHitChance(distance);
        }

        public Vector2 GetWeaponAngles()
        {
            return _weaponAngles;
        }

        private static F3DPoolManager Pool => F3DPoolManager.Pools["GeneratedPool"];

        private bool ClipEmpty => WeaponUpgradeDef.Ammo > 0 && ammo <= 0;

        // An empty clip refills after the reload time; a full one fires a shot each shooting period while the weapon shoots.
        private void Update()
        {
            if (ClipEmpty)
            {
                reloadTimer += Time.deltaTime;
                if (reloadTimer >= WeaponUpgradeDef.ReloadTime)
                {
                    ammo = WeaponUpgradeDef.Ammo;
                    reloadTimer = 0f;
                }
            }

            if (!IsShooting || ClipEmpty)
            {
                StopContinuousShot();
                return;
            }

            if (Time.time >= _nextShotTime)
            {
                Shoot();
                _nextShotTime = Time.time + WeaponUpgradeDef.ShootingPeriod;
            }
        }

        private void Shoot()
        {
            if (_continuousShot == null)
                SpawnShot();
            foreach (var part in _shotParts)
                part.OnShoot();
            // A firearm's shot is only its flash: the bullet hits the target car by the weapon's chance at its distance.
            if (_shotParts.Length == 0 && OwnerCar.photonView.isMine && targetCar != null)
            {
                var hitBoxPosition = targetCar.damageable.hitBox.transform.position;
                if (Random.value < GetHitChance(Vector3.Distance(CurrentSocket.position, hitBoxPosition)))
                    F3DProjectile.TryToApplyDamage(OwnerCar.photonView.viewID, CurrentSocket, targetCar.gameObject, WeaponUpgradeDef.PhysImpulse, hitBoxPosition, WeaponUpgradeDef.Damage * DamageKoeff);
            }

            if (WeaponUpgradeDef.Ammo > 0)
                ammo--;
            WeaponShot?.Invoke();
            _currentSocket = (_currentSocket + 1) % _view.TurretSocket.Length;
        }

        private void SpawnShot()
        {
            var socket = CurrentSocket;
            var prefab = _shots.First(shot => shot.Type == WeaponDef.WeaponType).Prefab.transform;
            var shot = Pool.Spawn(prefab, socket.position, socket.rotation);
            _shotParts = shot.GetComponentsInChildren<WeaponDefDependent>();
            foreach (var part in _shotParts)
            {
                part.DamagerViewId = OwnerCar.photonView;
                part.SetTurret(TurretController);
                part.SetF3DFxController(this);
                part.ApplyWeaponDef(WeaponUpgradeDef);
            }

            var beam = shot.GetComponentInChildren<F3DBeam>();
            if (beam != null && !beam.OneShot || shot.GetComponentInChildren<F3DFlameThrower>() != null)
            {
                shot.SetParent(socket);
                _continuousShot = shot;
                _beam = beam;
            }
            else
            {
                DespawnLater(shot);
            }
        }

        private void StopContinuousShot()
        {
            if (_continuousShot == null)
                return;
            // A flame lets its fire die down before it goes back to the pool.
            var flame = _continuousShot.GetComponentInChildren<F3DFlameThrower>();
            if (flame != null)
                flame.Despawn();
            else
                Pool.Despawn(_continuousShot);
            _continuousShot = null;
            _beam = null;
        }

        private void DespawnLater(Transform effect)
        {
            F3DTime.time.AddTimer(_effectLifetime, 1, () => Pool.Despawn(effect));
        }

        public void SniperImpact(Vector3 position)
        {
            DespawnLater(Pool.Spawn(_sniperImpact, position, Quaternion.identity));
        }

        public void RailgunImpact(Vector3 position)
        {
            DespawnLater(Pool.Spawn(_railgunImpact, position, Quaternion.identity));
        }

        // Only a laser tazer's beam continues its shot on the last target.
        public bool IsShootingContinuing()
        {
            return _beam != null && _beam.IsShootContinuing();
        }

        public void IncrementPooledObjects(F3DFXType type)
        {
            foreach (var shot in _shots)
            {
                if (shot.Type == type)
                {
                    Pool.IncrementItemsCount(shot.Prefab.transform);
                }
            }
        }

        public void ResetAfterDeath()
        {
            ammo = WeaponUpgradeDef.Ammo;
            reloadTimer = 0f;
            IsShooting = false;
        }
    }
}
