/*
 * Keeps scheduled push notifications in step with game state. Start injects dependencies,
 * initialises the tracker, queues an inactivity reminder and subscribes handlers to module events,
 * and OnDestroy unsubscribes them. Each handler turns a cooldown or finish time into a delay in
 * seconds, usually padded by 5, and schedules a notification under a def id, often after removing
 * pending ones with the same id.
 */
using System;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class PushNotificationsDispatcher : MonoBehaviour
    {
        [Inject] private NotificationsTracker _notificationsTracker;
        [Inject] private UpgradesModule _upgradesModule;
        [Inject] private ChestSlotsModule _chestSlotsModule;
        [Inject] private FreeStuffModule _freeStuffModule;
        [Inject] private DesertWarsQuestsModule _questModule;
        [Inject] private KingChestModule _kingChestModule;
        [Inject] private SharedTime _sharedTime;

        private void Start()
        {
            // Fills the [Inject] fields from the container; every later line in Start relies on
            // them, so this must come first.
            ContainerHolder.Container.BuildUp(this);
            _notificationsTracker.Init();

            // A delay of 86400 seconds, one day, scheduled each time this component starts.
            _notificationsTracker.ScheduleNotification("pn_plr_not_active", 1  * 24 * 60 * 60);

            _upgradesModule.OnUpgradeStarted.Subscribe(OnUpgradeStarted);
            _upgradesModule.OnUpgradeFinished.Subscribe(OnUpgradeFinished);

            _chestSlotsModule.OnSlotsChanged.Subscribe(OnChestsSlotsChanged);
            _chestSlotsModule.OnChestOpened.Subscribe(OnChestOpened);

            _freeStuffModule.OnAdsStuffClaimed.Subscribe(OnAdsStuffClaimed);

            _questModule.QuestCooldownStarted.Subscribe(OnQuestCooldownStarted);
            _kingChestModule.OnKingChestCooldownStarted.Subscribe(OnKingChestCooldownStarted);
        }

        private void OnKingChestCooldownStarted(long cooldownFinish)
        {
            const string defId = "pn_king_chest_star_collection_available";
            // Clearing first leaves a single pending star-collection reminder even if the cooldown
            // restarts.
            _notificationsTracker.RemoveAllWithDefId(defId);
            // The delay comes from the module's remaining time, not from the cooldownFinish
            // argument.
            var cooldown = _kingChestModule.RemainedTimeToAllowStarCollection(_sharedTime.Now);
            _notificationsTracker.ScheduleNotification(defId, (long) cooldown.TotalSeconds);
        }

        void OnChestOpened()
        {
            const string defId = "pn_chest_price_reset";
            _notificationsTracker.RemoveAllWithDefId(defId);
            var resetTime = _chestSlotsModule.RemainTime(_sharedTime.Now);
            // The cast drops the fraction, so 59.8 s of remaining time schedules at 59.
            _notificationsTracker.ScheduleNotification(defId, (long) resetTime.TotalSeconds);
        }

        private void OnQuestCooldownStarted(int cooldown)
        {
            // Cooldowns under one minute get no reminder; 60 itself still schedules one at 65
            // seconds.
            if (cooldown < 60)
            {
                return;
            }

            const string defId = "pn_new_quest_available";
            _notificationsTracker.ScheduleNotification(defId, cooldown + 5);
        }

        private void OnDestroy()
        {
            // Each module is checked on its own, so a field left null skips only its own
            // unsubscribes.
            if (_upgradesModule != null)
            {
                _upgradesModule.OnUpgradeFinished.Unsubscribe(OnUpgradeFinished);
                _upgradesModule.OnUpgradeStarted.Unsubscribe(OnUpgradeStarted);
            }

            if (_chestSlotsModule != null)
            {
                _chestSlotsModule.OnSlotsChanged.Unsubscribe(OnChestsSlotsChanged);
                _chestSlotsModule.OnChestOpened.Unsubscribe(OnChestOpened);
            }

            if (_questModule != null)
            {
                _questModule.QuestCooldownStarted.Unsubscribe(OnQuestCooldownStarted);
            }

            if (_freeStuffModule != null)
            {
                _freeStuffModule.OnAdsStuffClaimed.Unsubscribe(OnAdsStuffClaimed);
            }

            if (_kingChestModule != null)
            {
                _kingChestModule.OnKingChestCooldownStarted.Unsubscribe(OnKingChestCooldownStarted);
            }
        }

        private void OnUpgradeStarted(UpgradeInfo info)
        {
            // Car upgrades map to one id and every other def type to the weapon id; the delay is
            // the upgrade duration plus 5 seconds.
            var defId = info.Def is CarUpgradeDef ? "pn_car_upgrade_finished" : "pn_weapon_upgrade_finished";
            _notificationsTracker.ScheduleNotification(defId, info.Def.Duration + 5);
        }

        private void OnUpgradeFinished(UpgradeInfo info)
        {
            var defId = info.Def is CarUpgradeDef ? "pn_car_upgrade_finished" : "pn_weapon_upgrade_finished";
            // Clears by id, so pending reminders go per car or weapon kind, not per single
            // upgrade.
            _notificationsTracker.RemoveAllWithDefId(defId);
        }

        private void OnChestsSlotsChanged()
        {
            var chests = _chestSlotsModule.GetChestSlotsInfo();
            var now = _sharedTime.Now.Ticks;
            for (int i = 0; i < chests.Count; i++)
            {
                // Only a slot that holds a chest, is opening and ends in the future counts; the
                // first such slot in list order wins.
                if (!chests[i].HasChest || !chests[i].IsOpening || !(chests[i].OpenEndTimeStamp > now))
                {
                    continue;
                }

                // Ticks become whole seconds by integer division, e.g. an end 300,000,000 ticks
                // ahead gives 30, scheduled at 35.
                var cooldown = (chests[i].OpenEndTimeStamp - _sharedTime.Now.Ticks) / TimeSpan.TicksPerSecond;

                // The earlier reminder goes first, so each change leaves only one pending.
                _notificationsTracker.RemoveAllWithDefId("pn_container_opened");
                _notificationsTracker.ScheduleNotification("pn_container_opened", cooldown + 5);
                return;
            }

            // Reached when no slot is still opening, so a stale reminder is cleared.
            _notificationsTracker.RemoveAllWithDefId("pn_container_opened");
        }

        private void OnAdsStuffClaimed(FreeStuffModule.CooldownTypes cooldownType)
        {
            // Each known type pads its cooldown by 5 seconds and truncates the sum to an int.
            switch (cooldownType)
            {
                case FreeStuffModule.CooldownTypes.Chest:
                    float chestCooldown = _freeStuffModule.GetCooldownInSeconds(cooldownType);
                    _notificationsTracker.ScheduleNotification("pn_ads_chest_available", (int) (chestCooldown + 5));
                    break;
                case FreeStuffModule.CooldownTypes.Premium:
                    float hcCooldown = _freeStuffModule.GetCooldownInSeconds(cooldownType);
                    _notificationsTracker.ScheduleNotification("pn_ads_hc_available", (int) (hcCooldown + 5));
                    break;
                case FreeStuffModule.CooldownTypes.Soft:
                    float scCooldown = _freeStuffModule.GetCooldownInSeconds(cooldownType);
                    _notificationsTracker.ScheduleNotification("pn_ads_sc_available", (int) (scCooldown + 5));
                    break;
                default:
                    // Unknown types only log; no notification is scheduled.
                    Debug.LogError("There is no push notification on claim " + cooldownType);
                    break;
            }
        }
    }
}
