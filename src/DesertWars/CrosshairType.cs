/*
 * Crosshair kinds; each value equals its position, counting from zero.
 */
namespace DesertWars
{
    public enum CrosshairType
    {
        SIMPLE_CROSSHAIR,
        LOCKING_SQUARE,
        MELEE,
        SNIPER,
        BEAM,
        Point
    }
}
