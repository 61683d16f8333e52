using MessagePack;

namespace TestPlugins.DesertWars.Protobuff
{
    // A kill: the killer's and the victim's view ids.
    [MessagePackObject]
    public class RegisterDeath
    {
        [Key(0)] public int KillerId;
        [Key(1)] public int VictimId;
    }
}
