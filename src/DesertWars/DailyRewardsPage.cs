/*
 * Shows a week of daily rewards and plays the week-change animation once the reward flow has
 * finished. Days are redrawn from the definitions that match the module's current week. The
 * module's next-day, next-week and chest events reach the page only while it is enabled. A chest
 * claim goes through the chest animator and then the quest screen. A pending week change waits in
 * a coroutine until _rewardsPopupClosed is set, either by the chest animator's callback or by the
 * reward popup's close action. StopAnimations cancels that wait and resets the animator.
 */
using System.Collections;
using System.Collections.Generic;
using LordaraLib.UI;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.SharedLogic;
using UnityDI;
using UnityEngine;
using System.Linq;

namespace DesertWars
{
    public partial class DailyRewardsPage : MonoBehaviour, ITabPage
    {
        [SerializeField] private Behaviour _layout;
        [SerializeField] private Animator _animator;
        [SerializeField] private QuestScreen _questScreen;
        [SerializeField] private DailyRewardsItem[] _days;

        private Definitions _definitions;
        private DesertWarsDailyRewardModule _dailyRewardsModule;
        private ChestAnimator _chestAnimator;
        private Gui _gui;
        /// <summary>
        /// Set by a next-week event and cleared when the week-change animation starts or is
        /// cancelled. While it is set, OnRewardsClaimed does not redraw the days.
        /// </summary>
        private bool _weekHasChanged;
        /// <summary>
        /// Handle of the waiting week-change coroutine, kept so the coroutine can be restarted or
        /// stopped. Nothing resets it to null once it is set.
        /// </summary>
        private Coroutine _nextWeekAnim;
        private bool _rewardsPopupClosed;
        private bool _isActive;

        private void Awake()
        {
            ResolveDependencies();
        }

        private void ResolveDependencies()
        {
            _definitions = ContainerHolder.Container.Resolve<Definitions>();
            _dailyRewardsModule = ContainerHolder.Container.Resolve<DesertWarsDailyRewardModule>();
            _chestAnimator = ContainerHolder.Container.Resolve<ChestAnimator>();
            _gui = ContainerHolder.Container.Resolve<Gui>();
        }

        private void OnEnable()
        {
            // Subscribed here and removed in OnDisable, so the events reach the page only while it
            // is enabled and never twice.
            _dailyRewardsModule.OnNextDay.Subscribe(DoUpdateDays);
            _dailyRewardsModule.OnNextWeek.Subscribe(UpdateWeek);
            _dailyRewardsModule.OnClaimChest.Subscribe(OnChestReceived);
        }

        private void OnDisable()
        {
            _dailyRewardsModule.OnNextDay.Unsubscribe(DoUpdateDays);
            _dailyRewardsModule.OnNextWeek.Unsubscribe(UpdateWeek);
            _dailyRewardsModule.OnClaimChest.Unsubscribe(OnChestReceived);
            
            // Turns the layout back on whenever the page is disabled, so the layout is active on
            // the next show even if something switched it off.
            _layout.enabled = true;
        }

        private void UpdateWeek()
        {
            _weekHasChanged = true;

            _nextWeekAnim = StartCoroutine(DoChangeWeek());
        }

        private IEnumerator DoChangeWeek()
        {
            // Clears the flag first, so only a close that happens after this point releases the
            // wait. The loop checks the flag once per frame.
            _rewardsPopupClosed = false;
            while (!_rewardsPopupClosed)
            {
                yield return null;
            }

            _animator.SetBool("IsWeekChange", true);
            _rewardsPopupClosed = false;
            _weekHasChanged = false;
            
        }

        public void UpdateWeekAnimationEnded()
        {
            _animator.SetBool("IsWeekChange", false);
            _animator.Play("Idle");
        }

        private void OnChestReceived()
        {
            // Unhooks itself, so each chest shown through the animator leads to one callback.
            _chestAnimator.OnRewardsClaimed -= OnChestReceived;
            _rewardsPopupClosed = true;

            _questScreen.ShowDailyRewards();
            
            // The restarted coroutine runs up to its first yield at once and clears the flag set
            // just above. It therefore waits for a later close before playing the animation.
            if (_weekHasChanged)
            {
                if (_nextWeekAnim != null)
                {
                    StopCoroutine(_nextWeekAnim);
                }  
                _nextWeekAnim = StartCoroutine(DoChangeWeek());                

            }

        }

        public void DoUpdateDays()
        {
            // Resolves on demand in case this runs before Awake has resolved the dependencies.
            if (_definitions == null)
            {
                ResolveDependencies();
            }
            
            for (var i = 0; i < _days.Length; i++)
            {
                // FirstOrDefault gives null when no definition matches, and the slot receives that
                // null. Example: with CurrentWeek 2, slot 3 gets the definition with WeekIndex 2
                // and DayOfWeek 3.
                var def = _definitions.DailyRewardsDefs.FirstOrDefault(x => x.WeekIndex == _dailyRewardsModule.CurrentWeek
                                                                            && x.DayOfWeek == i);

                _days[i].UpdateItem(i, def);
            }
        }

        private void OnChestReceived(ChestDef chestDef, List<ChestsRewardDef> rewards)
        {
            // Handles the module's chest event. It hooks the animator's claimed callback (the
            // parameterless overload) before showing the chest.
            _chestAnimator.OnRewardsClaimed += OnChestReceived;
            _chestAnimator.ShowChest((ChestType)chestDef.ChestRarity, chestDef, rewards);
        }

        public void OnRewardsClaimed()
        {
            // When the result is null no popup opens, so nothing here sets _rewardsPopupClosed.
            var rewards = SharedLogicCommand.DesertWarsDailyRewardModule.ClaimRewards();

            // Open window Reward
            if (rewards != null)
            {
                var screen = _gui.Show<QuestRewardPopupScreen>(GuiScreenType.DialogCenter);
                screen.SetRewards(rewards, rewards.Amount, () =>
                {
                    _rewardsPopupClosed = true;
                });
            }

            // During a week change the days are left as they are. StopAnimations redraws them if
            // the change is cancelled.
            if (!_weekHasChanged)
            {
                DoUpdateDays();
            }
        }

        public void SetActive(bool isActive)
        {
            _isActive = isActive;

            if (isActive)
            {
                DoUpdateDays();
            }
            else
            {
                // Hiding only stops the particles. The days are redrawn when the page becomes
                // active again.
                for (var i = 0; i < _days.Length; i++)
                {
                    _days[i].HideParticles();
                }
            }
        }

        public void StopAnimations()
        {
            // Returns early only if no week change has ever started, because the handle is kept
            // after the coroutine ends.
            if (_nextWeekAnim == null)
            {
                return;
            }  

            StopCoroutine(_nextWeekAnim);
            // The pending week change is dropped with its animation; the days are redrawn below.
            _weekHasChanged = false;
            _animator.SetBool("IsWeekChange", false);
            _animator.Play("Idle");
            
            if (!_layout.enabled)
            {
                _layout.enabled = true;
            }
            DoUpdateDays();
        }
    }
}
