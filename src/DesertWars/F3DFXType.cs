namespace DesertWars
{
    // The weapon effect kinds: the Forge3D effects and the WeaponDef.WeaponType ids.
    public enum F3DFXType
    {
        Sniper,
        RailGun,
        PlasmaBeam,
        LaserTazer,
        Discharge,
        Cloud,
        Vulcan,
        ShotGun,
        SoloGun,
        Seeker,
        PlasmaGun,
        LaserImpulse,
        LightningGun,
        PlasmaBeamHeavy,
        FlameRed
    }
}
