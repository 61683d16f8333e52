/*
 * Sets up the menu at start and runs the return from a battle to the main menu. GotoMainMenu
 * builds a task queue: it shows a loading screen, waits briefly, closes the battle screens, runs
 * the Photon disconnect task, unloads the game scene, loads the menu background scene, restores
 * garage objects and menu screens, and can show battle results before hiding the loading screen.
 * _isSwitching rejects further calls until the queue completes, and the completion callback then
 * chooses what to show next.
 */
using LordaraLib.ClientConfig;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.TaskQueueLib;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DesertWars
{
    public partial class MenuInitializer : MonoBehaviour
    {
        [Inject] private TutorialModule _tutorialModule;
        [Inject] private DesertWarsDailyRewardModule _dailyRewardModule;
        [Inject] private SharedTime _sharedTime;
        [Inject] private Gui _gui;
        [Inject] private DesertWarsQuestsModule _questsModule;
        [Inject] private AchievementModule _achievementModule;
        [Inject] private Config _config;
        [Inject] private LocalE2CLevelController _levelInitializer;

        private bool _isSwitching;
        private TaskQueue _taskQueue;

        // The boot: a player who has not finished the tutorial mission begins in it. Otherwise the menu opens as a return from a
        // battle does: the main menu under the player's top bar, then the show cars.
        private void Start()
        {
            if (!_tutorialModule.TutorialMissionFinished && !_config.SkipTutorial)
            {
                GameModePicker.GameMode = GameMode.TutorialMission;
                _levelInitializer.LoadLevel();
                return;
            }
            _gui.Show<MainMenuScreen>(GuiScreenType.Independent);
            _gui.Show<PlayerStatsOverlay>(GuiScreenType.Default);
            Initializer.Instance.LoadMenuCarsAndStuff();
        }

        private void Awake()
        {
            // Awake runs before Start, so the injected fields are ready when Start reads them.
            ContainerHolder.Container.BuildUp(this);
        }

        public void GotoMainMenu(bool showResults = false)
        {
            if (_isSwitching)
            {
                return;
            }

            // If the game is already in "Main", the call returns without setting _isSwitching.
            if (SceneManager.GetActiveScene().name == "Main")
            {
                return;
            }

            _isSwitching = true;
            _taskQueue = new TaskQueue();

            //Show Loading Screen
            _taskQueue.AddTask(new TaskShowLoadingScreen("Garage"));

            // The 0.7-second wait comes after the loading screen is shown and before battle
            // screens and the scene are torn down.
            _taskQueue.AddTask(new TaskWaitForSeconds(0.70000005f));       
            _taskQueue.AddTask(new TaskHideScreen<HUD>());
            _taskQueue.AddTask(new TaskCloseScreen<RespawnScreen>());
            _taskQueue.AddTask(new TaskHideScreen<MatchStatisticScreen>());
            _taskQueue.AddTask(new TaskDisconnectPhoton());
            _taskQueue.AddTask(new TaskUnloadGameScene());
            _taskQueue.AddTask(new TaskLoadScene("main_menu_bg_new", false));
            _taskQueue.AddTask(new TaskSetVisibilityByTag(true, "Garage"));
            _taskQueue.AddTask(new TaskSetVisibilityByTag(true, "MenuBg"));
            _taskQueue.AddTask(new TaskShowScreen<MainMenuScreen>(GuiScreenType.Independent));
            _taskQueue.AddTask(new TaskShowScreen<PlayerStatsOverlay>(GuiScreenType.Default));
            // Battle results are queued before the loading screen is hidden, so they appear as it
            // goes.
            if (showResults)
                _taskQueue.AddTask(new TaskShowBattleResults());
           
            _taskQueue.AddTask(new TaskHideScreen<LoadingScreen>());

            _taskQueue.OnQueueComplete = () =>
            {
                //Check First Battle Finished. 
                _isSwitching = false;
                
                if (!_tutorialModule.FirstBattleFinished)
                {
                    Tutorial.CurrentStep = TutorialStep.StartBattle;
                }

                // Without a garage car, the menu cars are loaded and the callback returns. This
                // skips the quest screen and leaves FixUIDisappear disabled.
                if (SetupCarScreen.GarageCar == null)
                {
                    Initializer.Instance.LoadMenuCarsAndStuff();
                    return;
                }
                else
                {
                    // Once career goals have been viewed, QuestScreen opens on the first tab with
                    // something to collect, in this priority: daily rewards, combat missions,
                    // career goals, achievements. At most one tab opens.
                    if (_tutorialModule.LookedAtCareerGoals)
                    {
                        if (_dailyRewardModule.IsShowDailyRewardsPage(_sharedTime.Now))
                        {
                            _gui.Show<QuestScreen>().ShowDailyRewards();
                        }
                        else if (_questsModule.AnyCompletedQuests)
                        {
                            _gui.Show<QuestScreen>().ShowCombatMissions();
                        }
                        else if (_questsModule.AnyCompletedCareerQuests || _questsModule.AnyCompleteSteps)
                        {
                            _gui.Show<QuestScreen>().ShowCareerGoals();
                        }
                        else if (_achievementModule.AnyRewardAvailable)
                        {
                            _gui.Show<QuestScreen>().ShowAchievements();
                        }
                    }
                }
            
                FixUIDisappear.instance.enabled = true;
            };

            _taskQueue.RunQueue();
        }
    }
}
