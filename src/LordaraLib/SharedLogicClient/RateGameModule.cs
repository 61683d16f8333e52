using System;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;

namespace LordaraLib.SharedLogicClient
{
    // The offer to rate the game: made once the player has started five matches, again five matches after each
    // "later", and never after "never".
    public class RateGameModule : SharedLogicModule<RateGameModule.ModuleState>
    {
        private const int MatchesBetweenOffers = 5;

        [Serializable]
        public class ModuleState
        {
            public bool Never;
            // The matches started when the player last chose "later".
            public int LaterAtMatches;
        }

        private readonly GameStatisticsModule _statistics;

        public RateGameModule(Definitions defs, ModuleState state, GameStatisticsModule statistics) : base(defs, state)
        {
            _statistics = statistics;
        }

        public bool IsOfferToRateGame()
        {
            return !State.Never && _statistics.GetStartedMatches() >= State.LaterAtMatches + MatchesBetweenOffers;
        }

        public void RateGameLater()
        {
            State.LaterAtMatches = _statistics.GetStartedMatches();
        }

        public void NeverRateGame()
        {
            State.Never = true;
        }
    }
}
