namespace DesertWars
{
    // What an effect on a car is: its skills' charges and boosts, pickups, and what other cars or the car's state do to it.
    public enum EffectType
    {
        AddBarrierPoints,
        Fire,
        Repair,
        ChargedExtraDamage,
        ChargedExtraRamDamage,
        PickUpExtraDamage,
        Slowdown,
        Invincibility,
        Invisible,
        Slow,
        Focus,
        Rage,
        IncreaseSpeed,
        DamageDot,
        FastStart,
        Shield,
        ExtraDamage,
        ExtraRamDamage
    }
}
