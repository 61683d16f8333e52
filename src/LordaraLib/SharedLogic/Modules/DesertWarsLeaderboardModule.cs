using System;
using System.Linq;
using S;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's honor points and the league they put the player in; moving up a league queues a NextLeague
    // notification about the league left.
    public class DesertWarsLeaderboardModule : SharedLogicModule<DesertWarsLeaderboardModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public int HonorPoints;
        }

        private readonly NotificationModule _notifications;

        public DesertWarsLeaderboardModule(Definitions defs, ModuleState state, NotificationModule notifications) : base(defs, state)
        {
            _notifications = notifications;
        }

        public ModuleEvent OnHonorPointsChanged { get; } = new ModuleEvent();

        public int HonorPoints => State.HonorPoints;

        // The highest league whose minimum the honor points reach.
        public LeaderboardLeagueDef League => Defs.LeaderboardLeagueDefs.Last(def => def.MinHonorPoints <= State.HonorPoints);

        public float GetMinHonorPointsForLeague(LeaderboardLeagueDef league)
        {
            return league.MinHonorPoints;
        }

        public float GetMaxHonorPointForLeague(LeaderboardLeagueDef league)
        {
            return league.MaxHonorPoints;
        }

        // The league after the given one; the top league has none after it and gives itself.
        public LeaderboardLeagueDef GetNextLeague(LeaderboardLeagueDef league)
        {
            var leagues = Defs.LeaderboardLeagueDefs;
            return leagues[Math.Min(leagues.IndexOf(league) + 1, leagues.Count - 1)];
        }

        internal void AddHonorPoints(int points)
        {
            var league = League;
            State.HonorPoints += points;
            OnHonorPointsChanged.Invoke();
            if (League != league)
            {
                _notifications.AddNotification(new NotificationContainer { Type = NotificationType.NextLeague, ContentId = league.Id });
            }
        }
    }
}
