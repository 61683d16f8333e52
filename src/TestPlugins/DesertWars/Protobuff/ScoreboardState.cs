using System.Collections.Generic;
using MessagePack;

namespace TestPlugins.DesertWars.Protobuff
{
    // The game server's scoreboard: every unit's figures and the two teams' scores.
    [MessagePackObject]
    public class ScoreboardState
    {
        [Key(0)] public List<ScoreboardPlayerState> Players = new List<ScoreboardPlayerState>();
        [Key(1)] public int AlphaScore;
        [Key(2)] public int BetaScore;
    }
}
