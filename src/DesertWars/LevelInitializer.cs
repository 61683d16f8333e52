/*
 * Picks a battle scene and loads it through a task queue: menu screens are hidden, a loading
 * screen is shown, the scene is loaded, garage and menu-background objects are hidden, and after
 * the player spawns the loading screen is hidden. Survival mode always loads one fixed scene. New
 * players cycle through the noob scenes by matches won, and everyone else gets a scene from a
 * three-minute rotation based on the shared clock. ReloadLevel runs the same steps without hiding
 * menu screens.
 */
using System;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.TaskQueueLib;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class LevelInitializer : MonoBehaviour, LocalE2CLevelController
    {
        [Inject] private ExperienceModule _expModule;
        [Inject] private SharedTime _sharedTime;

        private string _currentLevel;
        private TaskQueue taskQueue;

        private void Awake()
        {
            // Awake runs before any LoadLevel call from Start, so _expModule and _sharedTime are
            // filled by then.
            ContainerHolder.Container.BuildUp(this);
        }

        public void LoadLevel()
        {
            if (GameModePicker.GameMode == GameMode.Survival)
            {
                LoadLevel("Desert_Cosmodrome");
                FixUIDisappear.instance.enabled = false;
                return;
            }
            
            if (_expModule.IsNoob)
            {
                // The modulo cycles through the noob scenes by wins; with 3 noob scenes and 4
                // matches won, index 1 loads.
                LoadLevel(SceneNames.NoobScenes[_expModule.MatchesWon % SceneNames.NoobScenes.Length]);
            }
            else
            {
                LoadLevel(GetCurrentSceneName(_sharedTime.Now));
            }

            // FixUIDisappear stays disabled during battle; MenuInitializer enables it again once
            // the return to the menu completes.
            FixUIDisappear.instance.enabled = false;
        }

        /// <summary>
        /// Minutes since a fixed start date are divided by 3, and the result, taken modulo the
        /// scene count, is truncated to an index. For example, 7 minutes gives 2.33, which with 4
        /// scenes stays 2.33 and selects index 2. Equal shared times always give the same scene.
        /// </summary>
        public static string GetCurrentSceneName(DateTime now)
        {
            var startBuildTime = new DateTime(1985, 6, 25);

            var timeSpan = now - startBuildTime;
            var totalMinutes = timeSpan.TotalMinutes;
            var totalMinutesByLevels = totalMinutes / 3;

            var sceneIndex = (int)(totalMinutesByLevels % SceneNames.Scenes.Length);
            return SceneNames.Scenes[sceneIndex];
        }

        public void LoadLevel(string levelName)
        {
            _currentLevel = levelName;
            // Each call builds a new queue and replaces the field's reference.
            taskQueue = new TaskQueue();

            //Hide Menu
            taskQueue.AddTask(new TaskHideScreen<PlayerStatsOverlay>());
            taskQueue.AddTask(new TaskHideScreen<MainMenuScreen>());

            taskQueue.AddTask(new TaskHideScreen<SettingsScreen>());
            taskQueue.AddTask(new TaskHideScreen<SetupCarScreen>());
            taskQueue.AddTask(new TaskHideScreen<QuestScreen>());
            taskQueue.AddTask(new TaskHideScreen<DesertWarsLeaderboard>());
            taskQueue.AddTask(new TaskHideScreen<PremiumShopScreen>());
            taskQueue.AddTask(new TaskHideScreen<LobbyScreen>());
            taskQueue.AddTask(new TaskHideScreen<BattleCratePopup>());
            taskQueue.AddTask(new TaskHideScreen<SuperChestPopupScreen>());
            taskQueue.AddTask(new TaskCloseScreen<ChatScreen>());

            //Show Loading Screen
            taskQueue.AddTask(new TaskShowLoadingScreen(levelName));

            taskQueue.AddTask(new TaskLoadScene(levelName, true));

            taskQueue.AddTask(new TaskSetVisibilityByTag(false, "Garage"));
            taskQueue.AddTask(new TaskSetVisibilityByTag(false, "MenuBg"));

            taskQueue.AddTask(new TaskWaitForPlayerSpawn());

            //Hide Loading Screen
            taskQueue.AddTask(new TaskHideScreen<LoadingScreen>());

            // Completion needs no work here; the last queued task has already hidden the loading
            // screen.
            taskQueue.OnQueueComplete = () =>
            {
            };

            taskQueue.RunQueue();
        }

        /// <summary>
        /// Unlike LoadLevel, this leaves _currentLevel unchanged and keeps menu screens as they
        /// are.
        /// </summary>
        public void ReloadLevel(string levelName)
        {
            taskQueue = new TaskQueue();
                
            //Show Loading Screen
            taskQueue.AddTask(new TaskShowLoadingScreen(levelName));

            taskQueue.AddTask(new TaskLoadScene(levelName, true, true));

            taskQueue.AddTask(new TaskSetVisibilityByTag(false, "Garage"));
            taskQueue.AddTask(new TaskSetVisibilityByTag(false, "MenuBg"));

            taskQueue.AddTask(new TaskWaitForPlayerSpawn());
                
            //Hide Loading Screen
            taskQueue.AddTask(new TaskHideScreen<LoadingScreen>());

            taskQueue.OnQueueComplete = () =>
            {
            };

            taskQueue.RunQueue();
        }
    }
}
