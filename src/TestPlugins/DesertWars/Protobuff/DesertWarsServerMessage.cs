using MessagePack;

namespace TestPlugins.DesertWars.Protobuff
{
    // The game server's message to the clients.
    [MessagePackObject]
    public class DesertWarsServerMessage
    {
        [Key(0)] public ScoreboardState ScoreboardState;
    }
}
