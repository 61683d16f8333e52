using LordaraLib.SharedLogic.Modules;

namespace AlteDex
{
    // A shot effect that the firing weapon sets up: whose damage it deals, the turret and weapon it comes from, and the upgrade's numbers.
    public interface WeaponDefDependent
    {
        PhotonView DamagerViewId { get; set; }
        void OnShoot();
        void SetTurret(F3DPlayerTurretController2 turret);
        void SetF3DFxController(F3DFXController fxController);
        void ApplyWeaponDef(WeaponUpgradeDef weaponDef);
    }
}
