/*
 * The effects a skill can have: bonus damage, extra ram damage or added armor.
 */
namespace LordaraLib.SharedLogic.Modules
{
    public enum SkillType
    {
        BonusDamageOnCooldown,
        ExtraRamDamage,
        AddArmor
    }
}
