using MessagePack;

namespace TestPlugins.DesertWars.Protobuff
{
    // The game server's message to the clients: the scoreboard and the phases of the match, each set only when it happens.
    [MessagePackObject]
    public class DesertWarsServerMessage
    {
        [Key(0)] public ScoreboardState ScoreboardState;
        // The seconds left to wait for opponents, and the seconds a wait is cut by.
        [Key(1)] public int WaitForOpponents;
        [Key(2)] public int DecreaseWaiting;
        // The seconds of the countdown to the match's start.
        [Key(3)] public int StartCountdown;
        // The player is idle (true) or back (false).
        [Key(4)] public bool? AfkWarning;
        [Key(5)] public bool MatchEnd;
    }
}
