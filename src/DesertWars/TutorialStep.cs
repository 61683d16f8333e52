/*
 * Tutorial stages; each value equals its position, counting from zero.
 */
namespace DesertWars
{
    public enum TutorialStep
    {
        Question,
        CarUpgrade,
        StartBattle,
        ExtraGunAbilityScreen,
        WeaponSelection
    }
}
