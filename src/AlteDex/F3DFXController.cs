using System.Collections.Generic;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using UnityEngine;

namespace AlteDex
{
    // A car's weapon: its definition and upgrade, ammo and reload, and what it aims at.
    public class F3DFXController : MonoBehaviour
    {
        public OBRELINWeaponView _view;
        public OBRELINPlayerTurretController2 TurretController;
        // The shot effects of each weapon type; each car carrying the type adds a copy of them to the effect pool.
        [SerializeField] private List<OBRELINWeaponPreset> _shots = new List<OBRELINWeaponPreset>();
        // A bot sees targets within these horizontal and vertical angles off its car's forward.
        [SerializeField] private Vector2 _weaponAngles = new Vector2(30f, 20f);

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

        // Only a LaserTazer beam continues a shot on its last target, and beams come with the fire loop (P14).
        public bool IsShootingContiniuing()
        {
            return false;
        }

        public void IncrementPooledObjects(F3DFXType type)
        {
            foreach (var shot in _shots)
            {
                if (shot.Type == type)
                {
                    OBRELINPoolManager.Pools["GeneratedPool"].IncrementItemsCount(shot.Prefab.transform);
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
