/*
 * Keeps the latest scoreboard sent by the server and answers per-unit and per-team questions about
 * it. Each server message that carries a scoreboard replaces the stored one, is split into the
 * local player's team and the other team, and raises OnUpdateState. The per-unit and per-team
 * getters return 0 or Team.None until a scoreboard has arrived. IsMostFrags, IsMostPickups and
 * IsPlayerTeamWon read the stored scoreboard directly, so they need one to have arrived, and the
 * first two also need the unit to be listed.
 */
using System;
using UnityEngine;
using TestPlugins.DesertWars.Protobuff;

namespace DesertWars
{
    public partial class ScoreboardStateHolder : MonoBehaviour
    {
        [SerializeField] private PhotonServerInterface _photonServerInterface;

        private ScoreboardState _scoreboardState;

        // The local player's team and the other, each in the order of the scoreboard.
        public ScoreboardPlayerState[] PlayerTeamStates { get; } = new ScoreboardPlayerState[TeamDeathmatchGameMode.MaxPlayers / 2];
        public ScoreboardPlayerState[] EnemyTeamStates { get; } = new ScoreboardPlayerState[TeamDeathmatchGameMode.MaxPlayers / 2];

        public ScoreboardState State => _scoreboardState;
        /// <summary>
        /// The empty delegate lets the event be raised when nothing has subscribed.
        /// </summary>
        public event Action OnUpdateState = delegate { };

        private void Start()
        {
            _photonServerInterface.OnServerMessage += OnServerMessage;
        }

        private void OnDestroy()
        {
            _photonServerInterface.OnServerMessage -= OnServerMessage;
        }

        private void OnServerMessage(DesertWarsServerMessage message)
        {
            if (message.ScoreboardState != null)
            {
                _scoreboardState = message.ScoreboardState;

                // Clearing every slot first means a team that shrank does not keep players from an
                // earlier scoreboard in its trailing slots.
                for (int i = 0; i < TeamDeathmatchGameMode.MaxPlayers / 2; i++)
                {
                    PlayerTeamStates[i] = null;
                    EnemyTeamStates[i] = null;
                }

                int playerTeamIndex = 0;
                int enemyTeamIndex = 0;

                // Any player whose team differs from the local one goes to the enemy array, and
                // each side may hold at most MaxPlayers / 2 entries. Example: a local Alpha player
                // with players [A: Alpha, B: Beta, C: Alpha] gives PlayerTeamStates [A, C, null…]
                // and EnemyTeamStates [B, null…].
                for (int i = 0; i < State.Players.Count; i++)
                {
                    ScoreboardPlayerState playerState = State.Players[i];

                    if (playerState.Team == PhotonNetwork.player.GetTeam())
                    {
                        PlayerTeamStates[playerTeamIndex] = playerState;
                        playerTeamIndex += 1;
                    }
                    else
                    {
                        EnemyTeamStates[enemyTeamIndex] = playerState;
                        enemyTeamIndex += 1;
                    }
                }

                OnUpdateState();
            }
        }

        public int PlayersCount => _scoreboardState == null ? 0 : _scoreboardState.Players.Count;

        /// <summary>
        /// Returns true when no teammate has strictly more kills. The unit compares against itself
        /// and ties also count as most, so with teammate kills 3, 3 and 1 both players with 3 get
        /// true.
        /// </summary>
        public bool IsMostFrags(int unitId)
        {
            ScoreboardPlayerState state = GetByUnitId(unitId);

            int frags = state.Kills;
            foreach (ScoreboardPlayerState s in _scoreboardState.Players)
            {
                if (state.Team != s.Team)
                    continue;

                if (s.Kills > frags)
                    return false;
            }

            return true;
        }

        public bool IsMostPickups(int unitId)
        {
            ScoreboardPlayerState state = GetByUnitId(unitId);

            int pickups = state.Items.Count;
            // A unit with no items is never the best collector, even when all of its teammates
            // also have none.
            if (pickups == 0)
                return false;

            foreach (ScoreboardPlayerState s in _scoreboardState.Players)
            {
                if (state.Team != s.Team)
                    continue;

                if (s.Items.Count > pickups)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Linear search over the stored players; returns null when the unit id is not listed.
        /// </summary>
        private ScoreboardPlayerState GetByUnitId(int unitId)
        {
            foreach (ScoreboardPlayerState state in _scoreboardState.Players)
            {
                if (state.UnitId == unitId)
                    return state;
            }

            return null;
        }

        public int GetFrags(int unitId)
        {
            if (_scoreboardState == null)
                return 0;
            var state = GetByUnitId(unitId);
            return state == null ? 0 : state.Kills;
        }

        public int GetDeaths(int unitId)
        {
            if (_scoreboardState == null)
                return 0;
            var state = GetByUnitId(unitId);
            return state == null ? 0 : state.Deaths;
        }

        public int GetScore(int unitId)
        {
            if (_scoreboardState == null)
                return 0;
            var state = GetByUnitId(unitId);
            // The score of a single unit is the number of items it holds.
            return state == null ? 0 : state.Items.Count;
        }

        public Team GetTeam(int unitId)
        {
            if (_scoreboardState == null)
                return Team.None;
            var state = GetByUnitId(unitId);
            return state == null ? Team.None : state.Team;
        }

        public int GetTeamFrags(Team team)
        {
            var frags = 0;
            if (_scoreboardState == null)
                return frags;
            foreach (var playerState in _scoreboardState.Players)
            {
                if (playerState.Team == team)
                {
                    frags += playerState.Kills;
                }
            }
            return frags;
        }

        public int GetTeamItemsCount(Team team)
        {
            var score = 0;
            if (_scoreboardState == null)
                return score;
            foreach (var playerState in _scoreboardState.Players)
            {
                if (playerState.Team == team)
                {
                    score += playerState.Items.Count;
                }
            }
            return score;
        }

        /// <summary>
        /// Team Deathmatch scores a team by the sum of its kills, and every other mode by the sum
        /// of its items.
        /// </summary>
        public int GetTeamScore(Team team)
        {
            if (GameModePicker.GameMode == GameMode.TeamDeathmatch)
            {
                return GetTeamFrags(team);
            }
            return GetTeamItemsCount(team);
        }

        public bool IsPlayerTeamWon()
        {
            return PhotonNetwork.player.GetTeam() == GetWinner();
        }

        /// <summary>
        /// The winner comes from the server's AlphaScore and BetaScore, not from GetTeamScore. A
        /// tie gives Team.None, which matches only a local player whose team is None.
        /// </summary>
        private Team GetWinner()
        {
            if (_scoreboardState.AlphaScore > _scoreboardState.BetaScore)
                return Team.Alpha;
            else if (_scoreboardState.BetaScore > _scoreboardState.AlphaScore)
                return Team.Beta;
            else
                return Team.None;
        }
    }
}
