using System.Collections.Generic;
using MessagePack;

namespace TestPlugins.DesertWars.Protobuff
{
    // One unit's line of the scoreboard; Items holds the view ids of the items it carries.
    [MessagePackObject]
    public class ScoreboardPlayerState
    {
        [Key(0)] public int UnitId;
        [Key(1)] public Team Team;
        [Key(2)] public int Kills;
        [Key(3)] public int Deaths;
        [Key(4)] public List<int> Items = new List<int>();
    }
}
