/*
 * Counts sessions, started matches and finished matches in the profile state; callers report each
 * match start and end, and the getters read the totals back.
 */
using System;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's counts of game sessions, finished matches and started matches. Loading the profile starts a session.
    public class GameStatisticsModule : SharedLogicModule<GameStatisticsModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public int TotalSessions;
            public int TotalMatches;
            public int StartedMatches;
        }

        public GameStatisticsModule(Definitions defs, ModuleState state) : base(defs, state)
        {
            // Counted on every construction, so building the module twice in one launch counts two
            // sessions.
            State.TotalSessions++;
        }

        public int GetTotalSessions()
        {
            return State.TotalSessions;
        }

        public int GetTotalMatches()
        {
            return State.TotalMatches;
        }

        public int GetStartedMatches()
        {
            return State.StartedMatches;
        }

        public void AddFinishedGame()
        {
            // Started and finished matches are counted apart, so StartedMatches minus TotalMatches
            // gives matches begun but not finished when both calls are always made.
            State.TotalMatches++;
        }

        public void AddStartedGames()
        {
            State.StartedMatches++;
        }
    }
}
