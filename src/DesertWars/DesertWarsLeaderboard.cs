using UnityEngine;

namespace DesertWars
{
    // The leaderboard screen, opened from the main menu and the player's top bar.
    public class DesertWarsLeaderboard : MonoBehaviour
    {
    }
}
