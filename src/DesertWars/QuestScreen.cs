/*
 * Runs a four-tab quest panel (daily rewards, combat missions, career goals, achievements) and
 * provides static helpers that build localized quest text and send the player to the screen where
 * a quest can be progressed. Awake injects dependencies, fills the action map, creates controls
 * and wakes each tab. OnEnable refreshes the notification badges, subscribes to module events and
 * picks the opening tab. OnDisable removes those same subscriptions. Index 0 to 3 means the same
 * tab in the tabs list, the badge buttons and the Show methods, so all three must keep this order.
 */
using System.Collections.Generic;
using System.Text;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using UnityDI;
using UnityEngine.Events;

namespace DesertWars
{

    public partial class QuestScreen : TabPanel
    {
        [Inject] private DesertWarsQuestsModule _questModule;
        [Inject] private AchievementModule _achievementModule;
        [Inject] private DesertWarsDailyRewardModule _dailyRewardsModule;
        [Inject] private SharedTime _sharedTime;
        [Inject] private LocalE2CLevelController _levelInitializer;

        public void Awake()
        {
            // Fills the [Inject] fields. Unity runs Awake before OnEnable, so the modules are set
            // before OnEnable reads them.
            ContainerHolder.Container.BuildUp(this);

            // The action map is filled before CreateControls is called, with string keys paired to
            // the four Show methods.
            _actions = new Dictionary<string, UnityAction>()
            {
                {"DailyBonus", ShowDailyRewards},
                {"CombatMissions", ShowCombatMissions},
                {"CareerGoals", ShowCareerGoals},
                {"Achievements_button", ShowAchievements}
            };

            CreateControls();

            // Each tab's Awake is called here explicitly, after the controls exist.
            foreach (var tab in tabs)
            {
                tab.Awake();
            }
        }

        private void OnEnable()
        {
            // Sets the badges once right away, so they are correct before any module event
            // arrives.
            CheckNews();

            // The same CheckNews refresh handles quest, achievement and reward events. The chest
            // and reward events can use the two-argument overload below.
            _questModule.OnListChanged.Subscribe(CheckNews);
            _achievementModule.OnNeedUpdateAchievementsNotification.Subscribe(CheckNews);
            _dailyRewardsModule.OnClaimChest.Subscribe(CheckNews);
            _dailyRewardsModule.OnClaimReward.Subscribe(CheckNews);

            // Automatic show
            if (_dailyRewardsModule.IsShowDailyRewardsPage(_sharedTime.Now))
            {
                // Tells shared logic that the daily rewards page was shown, then switches to that
                // tab. Priority order is: a due daily rewards page, then completed career quests
                // or steps, then a claimable achievement, then completed combat missions, then
                // daily rewards out of cooldown.
                SharedLogicCommand.DesertWarsDailyRewardModule.ShowDailyRewards();
                ShowDailyRewards();
            }
            else if (_questModule.AnyCompletedCareerQuests || _questModule.AnyCompleteSteps)
            {
                ShowCareerGoals();
            }
            else if (_achievementModule.AnyRewardAvailable)
            {
                ShowAchievements();
            }
            else if (_questModule.AnyCompletedQuests)
            {
                ShowCombatMissions();
            }
            else if (!_dailyRewardsModule.IsInCooldown(_sharedTime.Now))
            {
                ShowDailyRewards();
            }
            else
            {
                // This is the fallback. For example, if nothing can be claimed and daily rewards
                // are in cooldown, career goals opens.
                ShowCareerGoals();
            }
        }

        private void OnDisable()
        {
            // Mirrors the four subscriptions in OnEnable. Every enable adds them again, so each
            // one must be removed here.
            _questModule.OnListChanged.Unsubscribe(CheckNews);
            _achievementModule.OnNeedUpdateAchievementsNotification.Unsubscribe(CheckNews);
            _dailyRewardsModule.OnClaimChest.Unsubscribe(CheckNews);
            _dailyRewardsModule.OnClaimReward.Unsubscribe(CheckNews);
        }

        private void CheckNews()
        {
            // Each badge uses the same condition that OnEnable uses to choose that tab
            // automatically.
            _buttons[0].ShowNotification(!_dailyRewardsModule.IsInCooldown(_sharedTime.Now));
            _buttons[1].ShowNotification(_questModule.AnyCompletedQuests);
            _buttons[2].ShowNotification(_questModule.AnyCompletedCareerQuests || _questModule.AnyCompleteSteps);
            _buttons[3].ShowNotification(_achievementModule.AnyRewardAvailable);
        }

        /// <summary>
        /// Drops the chest and reward arguments so event handlers with that signature can share the
        /// same refresh.
        /// </summary>
        private void CheckNews(ChestDef def, List<ChestsRewardDef> rewards)
        {
            CheckNews();
        }

        public void ShowDailyRewards()
        {
            ShowTab(tabs[0]);
        }

        public void ShowCombatMissions()
        {
            ShowTab(tabs[1]);
        }

        public void ShowCareerGoals()
        {
            // Records in the tutorial module that career goals were viewed. This happens both on a
            // button press and on automatic selection.
            SharedLogicCommand.TutorialModule.SetLookedAtCareerGoals();
            ShowTab(tabs[2]);
        }

        public void ShowAchievements()
        {
            ShowTab(tabs[3]);
        }

        public void Play()
        {
            _levelInitializer.LoadLevel();
        }

        /// <summary>
        /// When no builder is passed, the shared StringCache builder is cleared and reused, so the
        /// returned builder is overwritten by the next call that also relies on the cache.
        /// </summary>
        public static StringBuilder GetLocalizedQuestName(QuestDef def, S.QuestState state, LocalizationData loc, StringBuilder stringBuilder = null)
        {
            // Career quests are named by their description text, and the caller's builder is
            // passed along.
            if (def.QuestClass == "Career")
            {
                return GetLocalizedQuestDescription(def, state, loc, stringBuilder);
            }

            if (stringBuilder == null)
            {
                stringBuilder = StringCache.builder;
                stringBuilder.Length = 0;
            }

            // For non-career quests the state must not be null, because its parameter is read
            // without a check.
            if (!string.IsNullOrEmpty(state.AdditionalQuestParameter))
            {
                // The template gets the amount as argument 0 and the localized state parameter as
                // argument 1.
                return stringBuilder.ConcatFormat(loc.Get(def.Name), def.Amount, loc.Get(state.AdditionalQuestParameter));
            }

            return stringBuilder.ConcatFormat(loc.Get(def.Name), def.Amount);
        }

        public static StringBuilder GetLocalizedQuestDescription(QuestDef def, S.QuestState state, LocalizationData loc, StringBuilder stringBuilder = null)
        {
            if (stringBuilder == null)
            {
                stringBuilder = StringCache.builder;
                stringBuilder.Length = 0;
            }

            if (def.QuestType == "DependsOnCar" || def.QuestType == "DependsOnGun")
            {
                // State may be null for car and gun quests. Then only the amount is formatted.
                if (state == null || string.IsNullOrEmpty(state.AdditionalQuestParameter))
                {
                    return stringBuilder.ConcatFormat(loc.Get(def.Description), def.Amount);
                }
                else
                {
                    return stringBuilder.ConcatFormat(loc.Get(def.Description), def.Amount, loc.Get(state.AdditionalQuestParameter));
                }
            }

            if (def.QuestType == "ReachLevel")
            {
                // Shows Amount plus one. For example, an Amount of 4 is displayed as 5.
                return stringBuilder.ConcatFormat(loc.Get(def.Description), def.Amount + 1);
            }

            // All other types fill argument 1 with the localized def.Param.
            return stringBuilder.ConcatFormat(loc.Get(def.Description), def.Amount, loc.Get(def.Param));
        }

        /// <summary>
        /// Chooses a destination screen by matching QuestType strings in order. localizationData is
        /// required for ReachLevel. carsModule and state are required for the car and gun types,
        /// because they are dereferenced without checks.
        /// </summary>
        public static void GoTo(QuestDef def, S.QuestState state, Gui gui, CarsModule carsModule = null, WeaponsModule weaponsModule = null, LocalizationData localizationData = null)
        {
            if (def.QuestType == "OpenChest")
            {
                gui.Show<MainMenuScreen>(GuiScreenType.Popup).HighLight(true);
            }
            else if (def.QuestType == "BuyInCardsShop")
            {
                gui.Show<PremiumShopScreen>(GuiScreenType.Popup).ShowTokenShopScreen();
            }
            else if (def.QuestType == "CompleteQuest")
            {
                gui.Show<QuestScreen>(GuiScreenType.Popup).ShowCombatMissions();
            }
            else if (def.QuestType == "ReachLevel")
            {
                GenericMessageBoxDef messageBoxDef = new GenericMessageBoxDef();
                messageBoxDef.Icon = "message_box_info";
                messageBoxDef.Caption = localizationData.Get("Level");
                messageBoxDef.Description = localizationData.Get("levelup_hint");
                messageBoxDef.ButtonALabel = localizationData.Get("common_ok");
                messageBoxDef.ButtonAAction = () => { };

                GenericMessageBoxScreen.Show(messageBoxDef);
            }
            else if (def.QuestType == "BattleMostKills" || def.QuestType == "BattleMVP" || def.QuestType == "BattleKills" || def.QuestType == "BattleVictory"
                || def.QuestType == "BattleVictoryNoDeath" || def.QuestType == "BattleTdmFlawlessVictory" || def.QuestType == "BattleCollectBonus" || def.QuestType == "BattleWinStreak" || def.QuestType == "KillUnderBonus" || def.QuestType == "TryBattle")
            {
                // Battle-type quests open the lobby with team deathmatch highlighted.
                gui.Show<LobbyScreen>(GuiScreenType.Modal).HighLight(GameMode.TeamDeathmatch, true);
            }
            else if (def.QuestType == "BattleCollectCubes" || def.QuestType == "BattleBoxesSmashed" || def.QuestType == "TryCubes")
            {
                // Cube and box quests open the lobby with grab points highlighted.
                gui.Show<LobbyScreen>(GuiScreenType.Modal).HighLight(GameMode.GrabPoints, true);
            }
            else if (def.QuestType == "UpgradeCar" || def.QuestType == "UpgradeAnyCarToLevel" || def.QuestType == "UpgradeAny")
            {
                gui.Show<MainMenuScreen>(GuiScreenType.Popup).DoOpenGarage().DoChangeCar();
            }
            else if (def.QuestType == "UpgradeGun" || def.QuestType == "UpgradeAnyWeaponToLevel")
            {
                gui.Show<MainMenuScreen>(GuiScreenType.Popup).DoOpenGarage().DoChangeMainGun();
            }
            else if (def.QuestType == "DependsOnCar" || def.QuestType == "UnlockCar" || def.QuestType == "TryCar" || def.QuestType == "WinOnCar" || def.QuestType == "RamKillOnCar" || def.QuestType == "UpgradeCarToLevel")
            {
                // Switching car is needed only when the active car matches neither the quest's
                // Param nor the state's parameter.
                bool needToSelectCar = carsModule.ActiveCarId != def.Param && carsModule.ActiveCarId != state.AdditionalQuestParameter;

                if (needToSelectCar)
                {
                    CarSelectScreen selectScreen = gui.Show<MainMenuScreen>(GuiScreenType.Popup).DoOpenGarage().DoChangeCar();

                    // The state's parameter takes precedence over def.Param when choosing which
                    // car to select.
                    if (!string.IsNullOrEmpty(state.AdditionalQuestParameter))
                    {
                        selectScreen.OnSelect(state.AdditionalQuestParameter, true);
                    }
                    else
                    {
                        selectScreen.OnSelect(def.Param, true);
                    }
                }
                else
                {
                    // The right car is already active, so the player is sent to the lobby.
                    gui.Show<LobbyScreen>(GuiScreenType.Modal);
                }
            }
            else if (def.QuestType == "DependsOnGun" || def.QuestType == "UnlockGun" || def.QuestType == "TryGun" || def.QuestType == "KillWithGun" || def.QuestType == "UpgradeWeaponToLevel")
            {
                // The current main weapon is read from carsModule, and the match is tested the
                // same way as for cars.
                bool needToSelectGun = carsModule.CurrentMainWeapon.Id != def.Param && carsModule.CurrentMainWeapon.Id != state.AdditionalQuestParameter;

                if (needToSelectGun)
                {
                    WeaponSelectScreen selectScreen = gui.Show<MainMenuScreen>(GuiScreenType.Popup).DoOpenGarage().DoChangeMainGun();

                    if (!string.IsNullOrEmpty(state.AdditionalQuestParameter))
                    {
                        selectScreen.OnSelect(state.AdditionalQuestParameter, true);
                    }
                    else
                    {
                        selectScreen.OnSelect(def.Param, true);
                    }
                }
                else
                {
                    gui.Show<LobbyScreen>(GuiScreenType.Modal);
                }
            }
            else
            {
                // Any QuestType not listed here opens the lobby.
                gui.Show<LobbyScreen>(GuiScreenType.Modal);
            }
        }
    }
}
