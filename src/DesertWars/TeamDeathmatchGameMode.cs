namespace DesertWars
{
    // The team deathmatch's object: a room holds MaxPlayers players, half on each team.
    public class TeamDeathmatchGameMode : GameModeBase
    {
        public const int MaxPlayers = 6;
    }
}
