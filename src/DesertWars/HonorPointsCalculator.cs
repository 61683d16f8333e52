using LordaraLib.SharedLogic.Modules;
using UnityEngine;

namespace DesertWars
{
    // The top bar's league: the localized name and the icon of the league the player's honor points reach.
    public class HonorPointsCalculator
    {
        private readonly DesertWarsLeaderboardModule _leaderboard;
        private readonly LocalizationData _localization;
        private readonly SpritesDatabase _sprites;

        public HonorPointsCalculator(DesertWarsLeaderboardModule leaderboard, LocalizationData localization, SpritesDatabase sprites)
        {
            _leaderboard = leaderboard;
            _localization = localization;
            _sprites = sprites;
        }

        public string GetLocalizedLeagueName()
        {
            return _localization.Get(_leaderboard.League.Name);
        }

        // A league's icon is the sprite named by the league's id.
        public Sprite GetLeagueIcon()
        {
            return _sprites.GetSprite(_leaderboard.League.Id);
        }
    }
}
