using System;
using System.Collections;
using DarkTonic.MasterAudio;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // A game mode's object in the battle scene, which GameModePicker turns on when its mode is picked. While it prepares the
    // cars wait; the player's first respawn joins the match (a new battle for the results), and leaving the battle ends it.
    // The game server's messages lead the player through the match's phases.
    public class GameModeBase : MonoBehaviour
    {
        [SerializeField] private GameMode _mode;
        // Whether a destroyed car drops the items it carries.
        [SerializeField] private bool _isDropItemsAllowed;
        // Whether a dead car stays dead, so the player's death ends the match for him.
        [SerializeField] private bool _isResetDisabled;
        // Where the camera overlooks the level before the match.
        [SerializeField] private Transform _overviewCameraPosition;

        public GameMode Mode => _mode;
        public bool IsDropItemsAllowed => _isDropItemsAllowed;
        public bool IsResetDisabled => _isResetDisabled;
        public Transform overviewCameraPosition => _overviewCameraPosition;
        public bool PreparingToStart { get; private set; }
        public bool MatchStarted { get; private set; }

        public event Action GameEnded = delegate { };

        [Inject] private Gui _gui;
        [Inject] private HUD _hud;
        [Inject] private LocalizationData _loc;
        [Inject] private PhotonServerInterface _server;
        [Inject] private ScoreboardStateHolder _scoreboard;
        [Inject] private BattleResultsCollector _results;
        [Inject] private MenuInitializer _menu;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
        }

        private void OnEnable()
        {
            PreparingToStart = true;
            MatchStarted = false;
            _server.OnServerMessage += OnServerMessage;
        }

        private void OnDisable()
        {
            _server.OnServerMessage -= OnServerMessage;
        }

        // The wait for opponents on the respawn screen with the match's statistics, and its cut; the start countdown, which
        // releases a waiting player when it runs out; the AFK warning; the match's end for a player in it.
        private void OnServerMessage(DesertWarsServerMessage message)
        {
            if (message.WaitForOpponents > 0)
            {
                var respawnScreen = _gui.Show<RespawnScreen>(GuiScreenType.Blocking);
                respawnScreen.Setup(_loc.Get("WaitingForPlayers"), _loc.Get("Getready"), message.WaitForOpponents, OnWaitOver, showStatisticsScreen: true);
                respawnScreen.StartWaitingForOpponents(message.WaitForOpponents);
            }
            if (message.DecreaseWaiting > 0)
            {
                _gui.Get<RespawnScreen>().DecreaseWaitingTimer(message.DecreaseWaiting);
            }
            if (message.StartCountdown > 0)
            {
                _hud.StopWarmingTimer();
                var respawnScreen = _gui.Get<RespawnScreen>();
                if (respawnScreen != null && respawnScreen.gameObject.activeSelf)
                {
                    respawnScreen.Setup(_loc.Get("WaitingForPlayers"), _loc.Get("Getready"), message.StartCountdown, OnWaitOver);
                    respawnScreen.BeginStartingMatchCountdown(message.StartCountdown);
                }
            }
            if (message.AfkWarning == true)
            {
                _hud.ShowAFKWarning();
            }
            else if (message.AfkWarning == false)
            {
                _hud.HideAFKWarning();
            }
            if (message.MatchEnd && MatchStarted)
            {
                StartCoroutine(MatchEndSequence());
            }
        }

        // As a respawn ends: the screen goes and the player joins the match.
        private void OnWaitOver()
        {
            _gui.Hide<RespawnScreen>();
            OnPlayerRespawn();
        }

        // The player's stars from the last scoreboard and the result registered; the victory or defeat screen until its
        // animation ends, then the menu with the results.
        private IEnumerator MatchEndSequence()
        {
            var unit = CarScript.Player.UnitId;
            _results.SetMostKills(_scoreboard.IsMostFrags(unit));
            _results.SetMostPickups(_scoreboard.IsMostPickups(unit));
            _results.CheckForMVP();
            var won = _scoreboard.IsPlayerTeamWon();
            _results.OnBattleEnd(won);
            _results.RegisterBattleResult(_results.BattleResult);
            OnLeaveBattle("MatchEnd");
            if (won)
            {
                MasterAudio.PlaySound("Victory");
            }
            Component screen = won ? (Component)_gui.Show<VictoryScreen>(GuiScreenType.Dialog) : _gui.Show<DefeatScreen>(GuiScreenType.Dialog);
            var animator = screen.GetComponent<Animator>();
            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.99)
            {
                yield return null;
            }
            _gui.Hide(screen.gameObject, false);
            _menu.GotoMainMenu(true);
        }

        public bool IsMovingAllowed()
        {
            return !PreparingToStart;
        }

        // The player's car respawns now, and the match starts for him if it has not.
        public void OnPlayerRespawn()
        {
            if (!MatchStarted)
            {
                ContainerHolder.Container.Resolve<BattleResultsCollector>().OnNewBattleStarted();
            }
            PreparingToStart = false;
            MatchStarted = true;
            CarScript.Player.ResetRespawnTimer();
        }

        public void OnPlayerDeath()
        {
            if (_isResetDisabled)
            {
                OnLeaveBattle("Death");
            }
        }

        public void OnLeaveBattle(string reason)
        {
            Debug.Log("Left the battle: " + reason);
            MatchStarted = false;
            GameEnded();
        }
    }
}
