/*
 * Shows the match scoreboard as two teams of three rows each, and routes its buttons either to the
 * main menu or back to the HUD. Awake creates the rows from a hidden prefab and subscribes
 * UpdateView to ScoreboardStateHolder. UpdateView redraws every row from the holder's player-team
 * and enemy-team arrays. OnDestroy removes that handler and the button listeners. Redraws are
 * skipped while the screen is hidden, so OnEnable redraws each time the screen reopens.
 */
using Photon;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class MatchStatisticScreen : PunBehaviour
    {
        [Inject] private ScoreboardStateHolder _scoreboardStateHolder;
        [Inject] private TutorialModule _tutorialModule;
        [Inject] private Gui _gui;

        [SerializeField] private MatchPlayerStatistic _playerStatsPrefab;
        [SerializeField] private MatchStatisticTeam _greenTeam;
        [SerializeField] private MatchStatisticTeam _redTeam;
        [SerializeField] private Button _menuButton;
        [SerializeField] private Button _continueButton;
        [SerializeField] private GameObject _screenContainer;

        // The game mode has ended the match (GameModeBase.GameEnded): it started, then the battle was left.
        private bool _matchFinished => GameModePicker.GameModeController != null && !GameModePicker.GameModeController.PreparingToStart && !GameModePicker.GameModeController.MatchStarted;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            // The template is deactivated first so that each clone also starts inactive. A clone's
            // Awake then runs at its SetActive(true), after Init and parenting.
            _playerStatsPrefab.gameObject.SetActive(false);
            _scoreboardStateHolder.OnUpdateState += UpdateView;
            InitTeam(_greenTeam, isPlayerTeam: true);
            InitTeam(_redTeam, isPlayerTeam: false);
            if (_menuButton != null)
            {
                _menuButton.onClick.AddListener(GotoMainMenu);
            }
            if (_continueButton != null)
            {
                _continueButton.onClick.AddListener(GoBack);
            }
        }

        private void InitTeam(MatchStatisticTeam team, bool isPlayerTeam)
        {
            // Three rows per team. UpdateView and UpdateTeamView index exactly 0 to 2, so both
            // team state arrays must hold at least three entries.
            for (int i = 0; i < 3; i++)
            {
                MatchPlayerStatistic matchPlayerStatistic = Instantiate(_playerStatsPrefab);
                team.Members.Add(matchPlayerStatistic);
                matchPlayerStatistic.Init(isPlayerTeam);
                // Passing worldPositionStays false keeps the prefab's local layout under the team
                // container.
                matchPlayerStatistic.transform.SetParent(team.Container, worldPositionStays: false);
                matchPlayerStatistic.gameObject.SetActive(true);
            }
        }

        private void OnDestroy()
        {
            _scoreboardStateHolder.OnUpdateState -= UpdateView;
            if (_menuButton != null)
            {
                _menuButton.onClick.RemoveAllListeners();
            }
            if (_continueButton != null)
            {
                _continueButton.onClick.RemoveAllListeners();
            }
        }

        private void OnEnable()
        {
            UpdateView();
            if (_menuButton != null)
            {
                // The main menu button appears only once the tutorial reports the first battle
                // finished.
                _menuButton.gameObject.SetActiveFast(_tutorialModule.FirstBattleFinished);
            }
        }

        private void UpdateView()
        {
            // Updates that arrive while the container or this object is hidden are dropped;
            // OnEnable catches up later.
            if (_screenContainer == null || _screenContainer.activeSelf)
            {
                if (gameObject.activeSelf)
                {
                    // With no state yet, all six rows wait and the first green row previews the
                    // local player.
                    if (_scoreboardStateHolder.State == null)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            _greenTeam.Members[i].Waiting();
                            _redTeam.Members[i].Waiting();
                        }
                        _greenTeam.Members[0].ShowPlayer();
                    }
                    else
                    {
                        UpdateTeamView(_greenTeam, _scoreboardStateHolder.PlayerTeamStates);
                        UpdateTeamView(_redTeam, _scoreboardStateHolder.EnemyTeamStates);
                    }
                }
            }
        }

        private void UpdateTeamView(MatchStatisticTeam team, ScoreboardPlayerState[] playerStates)
        {
            for (int i = 0; i < 3; i++)
            {
                ScoreboardPlayerState scoreboardPlayerState = playerStates[i];
                // A null slot is an empty place in the team and shows the waiting state.
                if (scoreboardPlayerState != null)
                {
                    team.Members[i].ShowPlayer(playerStates[i]);
                }
                else
                {
                    team.Members[i].Waiting();
                }
            }
        }

        private void GoBack()
        {
            _gui.GoBack();
            _gui.Show<HUD>(GuiScreenType.Hud, false);
        }

        private void GotoMainMenu()
        {
            // A finished match exits to the menu straight away; otherwise the exit goes through a
            // confirmation dialog.
            if (_matchFinished)
            {
                BackButtonHandler.ExitToMainMenuNow();
            }
            else
            {
                BackButtonHandler.ExitToMenuDialog();
            }
        }
    }
}
