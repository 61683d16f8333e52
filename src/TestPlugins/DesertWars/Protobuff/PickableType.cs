namespace TestPlugins.DesertWars.Protobuff
{
    // What a pickup gives: the health pack, the extra damage and barrier boosts, a mine, the grab points' boxes, ammo.
    public enum PickableType
    {
        PickableHealth,
        ExtraDamage,
        BarrierHeal,
        MINE,
        BlueBox,
        RedBox,
        Ammo
    }
}
