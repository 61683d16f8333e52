/*
 * Tells whether an upgrade belongs to a car or a weapon.
 */
namespace LordaraLib.SharedLogic.Modules
{
    public enum UpgradeType
    {
        Car,
        Weapon
    }
}
