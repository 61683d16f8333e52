namespace TestPlugins.DesertWars.Protobuff
{
    // The side a unit fights on; Alpha is the player's side in the single-player battles.
    public enum Team
    {
        None,
        Alpha,
        Beta
    }
}
