/*
 * Serializable weapon stats carried by an upgrade, added to the fields inherited from UpgradeDef.
 */
using System;

namespace LordaraLib.SharedLogic.Modules
{
    [Serializable]
    public class WeaponUpgradeDef : UpgradeDef
    {
        public float MinDistance;
        public float Damage;
        public float PhysImpulse;
        public int Ammo;
        public float ReloadTime;
        public float ShootingPeriod;
    }
}
