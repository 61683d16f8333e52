using TestPlugins.DesertWars.Protobuff;

// The team the game server gave a player, in its "team" property; None until it has given one.
public static class TeamExtensions
{
    public const string TeamProperty = "team";

    public static Team GetTeam(this PhotonPlayer player)
    {
        var team = player.CustomProperties[TeamProperty];
        return team == null ? Team.None : (Team)System.Convert.ToInt32(team);
    }
}
