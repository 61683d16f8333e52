namespace DesertWars
{
    // The team deathmatch's object: a room holds MaxPlayers players, half on each team.
    public class TeamDeathmatchGameMode : GameModeBase
    {
        public const int MaxPlayers = 6;
        // The share of its maximum health that a health or barrier pickup gives a car.
        public const float PickableHeal = 0.25f;
    }
}
