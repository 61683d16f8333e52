/*
 * Values count up from zero in declaration order, so NONE is 0, the enum's default value.
 */
namespace DesertWars
{
    // The battle events the feed shows.
    public enum EventType
    {
        NONE,
        KILL,
        MULTIKILL,
        SPLASHKILL,
        LONGRANGEKILL,
        ASSIST,
        RAM,
        RAMKILL,
        CUBEKILL,
        PICKUP_DAMAGE,
        PICKUP_HEAL,
        PICKUP_BARRIER,
        FLIGHT_DAMAGE,
        FLIGHT_LONG,
        CARRYING_CUBES
    }
}
