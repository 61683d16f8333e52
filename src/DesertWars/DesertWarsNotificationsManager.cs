/*
 * Queues game notifications in the shared notification module and shows the one the module
 * returns, as a dialog or popup, once the current state allows it. Notifications arrive from car
 * and weapon unlock events and from AddNotification callers. A looping coroutine retries every
 * real-time second, so a notification blocked by the current screen stays queued until a later
 * attempt. Each attempt handles at most one notification, then tells the module to remove it. Adds
 * wait one frame before they are queued and an immediate show is tried.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DesertWars
{
    public partial class DesertWarsNotificationsManager : MonoBehaviour
    {
        [Inject] private CarsModule _carsModule;
        [Inject] private WeaponsModule _weaponsModule;
        [Inject] private NotificationModule _notificationModule;
        [Inject] private TutorialModule _tutorialModule;
        [Inject] private DesertWarsLeaderboardModule _leaderboardLeagueModule;
        [Inject] private LordaraLib.SharedLogic.Definitions _definitions;
        [Inject] private Gui _gui;

        private Dictionary<string, LeaderboardLeagueDef> _leaderboardLeagues => _definitions.LeaderboardLeagueDefDict;
        private Dictionary<string, BattleRevenueDef> _revenueDefDict => _definitions.BattleRevenueDefDict;

        private void Start()
        {
            // Injection must come before the subscriptions, which read _carsModule and
            // _weaponsModule.
            ContainerHolder.Container.BuildUp(this);

            StartCoroutine(CheckNewNotifications());

            _carsModule.OnUnlockStarted.Subscribe(OnItemUnlocked);
            _weaponsModule.OnUnlockStarted.Subscribe(OnItemUnlocked);
        }

        /// <summary>
        /// Unsubscribing stops the modules from calling OnItemUnlocked on a destroyed manager.
        /// </summary>
        private void OnDestroy()
        {
            _carsModule.OnUnlockStarted.Unsubscribe(OnItemUnlocked);
            _weaponsModule.OnUnlockStarted.Unsubscribe(OnItemUnlocked);
        }

        /// <summary>
        /// Only the "ShotGun" unlock may show during the tutorial and bypass the scene, dialog and
        /// screen checks; any other unlock waits for both.
        /// </summary>
        private void OnItemUnlocked(string itemId)
        {
            bool isTutorialItem = itemId == "ShotGun";
            AddNotification(new S.NotificationContainer
            {
                ContentId = itemId,
                Type = NotificationType.ItemUnlocked,
                ShowInTutorial = isTutorialItem,
                SkipScreenValidation = isTutorialItem
            });
        }

        /// <summary>
        /// This loop never ends on its own. WaitForSecondsRealtime ignores timeScale, so polling
        /// continues during a pause, but ShowNotification itself returns while timeScale is not 1.
        /// </summary>
        private IEnumerator CheckNewNotifications()
        {
            while (true)
            {
                yield return new WaitForSecondsRealtime(1f);

                TryShowNotifications();
            }
        }


        /// <summary>
        /// ShowInTutorial and SkipScreenValidation keep their defaults here, so these notifications
        /// wait for the tutorial to end and for an allowed screen.
        /// </summary>
        public void AddNotification(NotificationType notificationType, string contentId = null, int contentAmount = 0)
        {
            AddNotification(new S.NotificationContainer()
            {
                Type = notificationType,
                ContentId = contentId,
                ContentAmount = contentAmount
            });
        }


        public void AddNotification(S.NotificationContainer notification)
        {
            StartCoroutine(AddNotificationRoutine(notification));
        }

        private IEnumerator AddNotificationRoutine(S.NotificationContainer notification)
        {
            // Queuing and the show attempt happen one frame after the call, not during it.
            yield return null;

            SharedLogicCommand.NotificationModule.AddNotification(notification);

            TryShowNotifications();
        }

        private void TryShowNotifications()
        {
            ShowNotification();
        }

        /// <summary>
        /// Checks run in order, and each one ends the attempt while the notification stays queued
        /// for the next poll: the queue must not be empty, the tutorial filter must pass, the
        /// optional screen validation must pass, then the general checks.
        /// </summary>
        private void ShowNotification()
        {
            if (_notificationModule.GetNotificationCount() == 0)
            {
                return;
            }

            var notification = _notificationModule.GetNotification();

            // Until the player has looked at career goals, only notifications marked
            // ShowInTutorial get through.
            bool isTutorial = !_tutorialModule.LookedAtCareerGoals;
            if (isTutorial && !notification.ShowInTutorial)
            {
                return;
            }
            
            Component screen = _gui.TopScreen;
            
            // Screen validation requires the "Main" scene, no visible dialog, and a top screen
            // that is absent or is the main menu, car select or weapon select.
            if (!notification.SkipScreenValidation)
            {
                var scene = SceneManager.GetActiveScene();
                if (scene.name != "Main")
                {
                    return;
                }
                
                if (_gui.AnyVisibleDialog)
                {
                    return;
                }
                
                var allowedScreens = true;
                if (screen != null)
                {
                    var screenType = screen.GetType();
                    allowedScreens = screenType == typeof(MainMenuScreen)
                                     || screenType == typeof(CarSelectScreen)
                                     || screenType == typeof(WeaponSelectScreen);
                }

                if (!allowedScreens)
                {
                    return;
                }
            }
            
            // These checks apply even when validation is skipped: nothing is loading, the top
            // screen is not a victory, defeat or loading screen, and the game is not paused or
            // slowed.
            if (_gui.IsLoading)
            {
                return;
            }

            if (screen != null)
            {
                var screenType = screen.GetType();
                if (screenType == typeof(VictoryScreen)
                    || screenType == typeof(DefeatScreen)
                    || screenType == typeof(LoadingScreen))
                {
                    return;
                }
            }

            if (Time.timeScale != 1)
            {
                return;
            }

            switch (notification.Type)
            {
                case NotificationType.UpgradeCompleted:
                    UpgradeCompletedNotification(notification);
                    break;
                case NotificationType.NextLeague:
                    NextLeagueNotification(notification);
                    break;
                case NotificationType.QuestCompleted:
                    QuestCompletedNotification(notification);
                    break;
                case NotificationType.Levelup:
                    LevelupNotification(notification);
                    break;
                case NotificationType.ItemUnlocked:
                    ItemUnlockedNotification(notification);
                    break;
                case NotificationType.OfferScreen:
                    OfferScreenNotification(notification);
                    break;
                default:
                    Debug.LogError(
                        $"NotificationManager can't process type: {notification.Type}");
                    break;
            }

            // Removal follows every handled type, including an unknown type after its error log
            // and an upgrade notification its handler skipped. If a handler throws, for example on
            // a missing dictionary key, this line is not reached and the notification stays
            // queued.
            SharedLogicCommand.NotificationModule.RemoveNotification();
        }

        /// <summary>
        /// ContentId names the league that was left. The reward screen gets the id of the league
        /// after it, plus the in-game and real amounts from that league's revenue definition.
        /// </summary>
        private void NextLeagueNotification(S.NotificationContainer container)
        {
            var league = _leaderboardLeagues[container.ContentId];
            var leagueRewardScreen = _gui.Show<LeaderboardRewardScreen>(GuiScreenType.Dialog, false);
            var revenueDef = _revenueDefDict[league.RevenueId];
            leagueRewardScreen.Setup(_leaderboardLeagueModule.GetNextLeague(league).Id, revenueDef.Ingame,
                revenueDef.Real);
        }

        /// <summary>
        /// Nothing is shown if an UpgradeScreen is already the top dialog. The id is matched
        /// against both car and weapon upgrades, so a match in both shows two screens, and a match
        /// in neither shows none.
        /// </summary>
        private void UpgradeCompletedNotification(S.NotificationContainer container)
        {
            if (_gui.TopDialog != null && _gui.TopDialog.GetType() == typeof(UpgradeScreen))
            {
                return;
            }

            var carUpgrade = _definitions.CarUpgradeDefs.FirstOrDefault(x => x.Id == container.ContentId);
            if (carUpgrade != null)
            {
                var upgradeScreen = _gui.Show<UpgradeScreen>(GuiScreenType.Dialog, false);
                upgradeScreen.ShowUpgrade(new UpgradeInfo(carUpgrade), _definitions.CarUpgradeDefs);
                upgradeScreen.ShowUpgradeCompleted();
            }

            var weaponUpgrade = _definitions.WeaponUpgradeDefs.FirstOrDefault(x => x.Id == container.ContentId);
            if (weaponUpgrade != null)
            {
                var upgradeScreen = _gui.Show<UpgradeScreen>(GuiScreenType.Dialog, false);
                upgradeScreen.ShowUpgrade(new UpgradeInfo(weaponUpgrade), _definitions.WeaponUpgradeDefs);
                upgradeScreen.ShowUpgradeCompleted();
            }
        }

        /// <summary>
        /// Quests show as a popup, while every other type here shows as a dialog.
        /// </summary>
        private void QuestCompletedNotification(S.NotificationContainer container)
        {
            var questPopup = _gui.Show<QuestPopup>(GuiScreenType.Popup, false);
            questPopup.Show(_definitions.QuestDefDict[container.ContentId]);
        }

        /// <summary>
        /// ContentId keys the experience definition, and ContentAmount is passed to the level-up
        /// screen with it.
        /// </summary>
        private void LevelupNotification(S.NotificationContainer container)
        {
            var exp = _definitions.ExperienceDefDict[container.ContentId];

            var popup = _gui.Show<LevelupScreen>(GuiScreenType.Dialog, false);
            popup.Setup(exp, container.ContentAmount);
        }

        /// <summary>
        /// Car definitions are checked before weapon definitions. An id found in neither still
        /// opens the screen, with an empty name.
        /// </summary>
        private void ItemUnlockedNotification(S.NotificationContainer container)
        {
            var itemName = string.Empty;

            if (_definitions.CarDefDict.ContainsKey(container.ContentId))
            {
                itemName = _definitions.CarDefDict[container.ContentId].Name;
            }
            else if (_definitions.WeaponDefDict.ContainsKey(container.ContentId))
            {
                itemName = _definitions.WeaponDefDict[container.ContentId].Name;
            }

            var unlockedScreen = _gui.Show<ItemUnlockedScreen>(GuiScreenType.Dialog, false);
            unlockedScreen.Setup(itemName);
        }
        
        private void OfferScreenNotification(S.NotificationContainer container)
        {
            var offerScreen = _gui.Show<OfferScreen>(GuiScreenType.Dialog, false);
            offerScreen.ShowOfferForItem(container.ContentId);
        }
    }
}
