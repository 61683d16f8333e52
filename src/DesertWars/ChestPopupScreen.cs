/*
 * Shows the popup for one chest slot, switching it between a countdown view with opening options
 * and a reward view. ShowChestInfo must be called first: it stores the slot id, slot info and
 * chest definition that Update then reads every frame to refresh the countdown, progress bars and
 * button labels. When the countdown reaches zero, Update opens the chest through a shared-logic
 * command and passes the loot to ShowRewards. ShowRewards sets _gotRewards, which makes Update
 * only manage the carousel edge fades; OnDisable clears it. Slot-change and failed-payment events
 * are subscribed in OnEnable and unsubscribed in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DesertWars;
using DG.Tweening;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class ChestPopupScreen : MonoBehaviour
    {
        /// <summary>
        /// Rich-text templates for countdown labels: the NoText variants hold only the numbers, the
        /// Newline variants put a label in {0} on its own line, and the rest put the label and a
        /// space before the numbers.
        /// </summary>
        private const string timeFormatNoTextDays = "<color=#009EC8FF>{0}</color><size=90%>d</size> <color=#009EC8FF>{1}</color><size=90%>h</size> <color=#009EC8FF>{2}</color><size=90%>m</size> <color=#009EC8FF>{3}</color><size=90%>s</size>";
        private const string timeFormatNoTextHours = "<color=#009EC8FF>{0}</color><size=90%>h</size> <color=#009EC8FF>{1}</color><size=90%>m</size> <color=#009EC8FF>{2}</color><size=90%>s</size>";
        private const string timeFormatNoText = "<color=#009EC8FF>{0}</color><size=90%>m</size> <color=#009EC8FF>{1}</color><size=90%>s</size>";
        private const string timeFormatHoursNewline = "{0}\n<color=#009EC8FF>{1}</color><size=90%>h</size> <color=#009EC8FF>{2}</color><size=90%>m</size> <color=#009EC8FF>{3}</color><size=90%>s</size>";
        private const string timeFormatNewline = "{0}\n<color=#009EC8FF>{1}</color><size=90%>m</size> <color=#009EC8FF>{2}</color><size=90%>s</size>";
        private const string timeFormatHours = "{0} <color=#009EC8FF>{1}</color><size=90%>h</size> <color=#009EC8FF>{2}</color><size=90%>m</size> <color=#009EC8FF>{3}</color><size=90%>s</size>";
        private const string timeFormat = "{0} <color=#009EC8FF>{1}</color><size=90%>m</size> <color=#009EC8FF>{2}</color><size=90%>s</size>";

        [Inject] private ChestSlotsModule _chestSlotsModule;
        [Inject] private DesertWarsChestModule _chestModule;
        [Inject] private SharedTime _sharedTime;
        [Inject] private LocalizationData _localizationData;
        [Inject] private Purchaser _purchaser;
        [Inject] private Gui _gui;
        [Inject] private DialogUtils _dialogUtils;
        [Inject] private AdsManager _ads;
        [Inject] private TutorialModule _tutorialModule;
        [Inject] private CarsModule _carsModule;
        [Inject] private WeaponsModule _weaponsModule;
        [Inject] private DesertWarsNotificationsManager _notificationsManager;
        [Inject] private ChestAnimator _chestAnimator;
        [Inject] private SpritesDatabase _chestAtlas;

        [SerializeField] private TextMeshProUGUI _chestTitle;
        [SerializeField] private TextMeshProUGUI _rewardsText;
        [SerializeField] private Image _chestImage;
        [SerializeField] private Button _openButton;
        [SerializeField] private Button _openNowButton;
        [SerializeField] private Button _reduceTimeButton;
        [SerializeField] private Button _okButton;
        [SerializeField] private Button _premiumTimeButton;
        [SerializeField] private Button _premiumIndicator;
        [SerializeField] private Button _closeOnTapAnywhere;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Transform _hint;
        [SerializeField] private Transform _rewardsContainer;
        [SerializeField] private Transform _rewardsDescriptionContainer;
        [SerializeField] private GameObject _isOpeningContainer;
        [SerializeField] private Carousel _carousel;
        [SerializeField] private Image _leftFade;
        [SerializeField] private Image _rightFade;
        [SerializeField] private TextMeshProUGUI _timeLeft;
        [SerializeField] private TextMeshProUGUI _premiumTime;
        [SerializeField] private TextMeshProUGUI _openButtonTime;
        [SerializeField] private TextMeshProUGUI _openNowButtonCost;
        [SerializeField] private TextMeshProUGUI _reduceTimeButtonTime;
        [SerializeField] private Slider _timeLeftSlider;
        [SerializeField] private Slider _timeLeftPremiumSlider;

        private int _slotId;
        private ChestSlotInfo _slotInfo;
        /// <summary>
        /// Set by ShowChestInfo or ShowRewards; Update reads OpenTimeSeconds from it, so it must be
        /// assigned before the popup starts updating.
        /// </summary>
        private ChestDef chestDef;
        private TimeSpan timeLeft;
        private TimeSpan _premiumTimeLeft;
        private float _sliderValue;
        private bool _gotRewards;
        /// <summary>
        /// One builder is reused for every label, and each use clears it with Length = 0 before
        /// formatting.
        /// </summary>
        private readonly System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder();

        
        /// <summary>
        /// Editor context-menu action that logs whether any slot is currently opening a chest.
        /// </summary>
        [ContextMenu("IsAnyOpeningChests")]
        public void IsAnyOpeningChests()
        {
            UnityEngine.Debug.Log(_chestSlotsModule.IsAnyOpeningChests(_sharedTime.Now));
        }

        public void ShowChestInfo(int slotId)
        {
            _slotId = slotId;
            _slotInfo = _chestSlotsModule.GetSlotInfo(_slotId);
            chestDef = _chestModule.GetChestByTag(_slotInfo.ChestTag);
            _chestTitle.text = _localizationData.Get(chestDef.Name);
            // The sprite name is built from the rarity, e.g. rarity 2 gives "chest_02".
            _chestImage.sprite = _chestAtlas.GetSprite("chest_0" + chestDef.ChestRarity);

            // Remaining time depends on subscription status, so it is re-queried with the current
            // subscription flag rather than taken from the slot info.
            timeLeft = _chestSlotsModule.RemainingToOpenTime(_slotId, _sharedTime.Now, _purchaser.IsAnySubscriptionActive());
            // Start is offered only for a chest that still has time left, is not yet opening,
            // while no other slot is opening.
            _openButton.gameObject.SetActive(timeLeft.Ticks > 0 && !_slotInfo.IsOpening && (!_chestSlotsModule.IsAnyOpeningChests(_sharedTime.Now)));
            // Open-now also appears whenever any chest is opening, including when this one is
            // waiting behind another chest.
            _openNowButton.gameObject.SetActive((timeLeft.Ticks > 0 && _slotInfo.IsOpening) || _chestSlotsModule.IsAnyOpeningChests(_sharedTime.Now));

            if (_chestSlotsModule.IsAnyOpeningChests(_sharedTime.Now))
            {
                // The hint is shown only when another chest is opening and this one is still
                // waiting.
                _hint.gameObject.SetActive(timeLeft.Ticks > 0 && !_slotInfo.IsOpening);
            }
            else
            {
                _hint.gameObject.SetActive(false);
            }
            _reduceTimeButton.gameObject.SetActive(timeLeft.Ticks > 0 && _slotInfo.IsOpening);
            _okButton.gameObject.SetActive(_gotRewards);
            _rewardsContainer.gameObject.SetActive(false);
            _isOpeningContainer.SetActive(true);

            _premiumTimeButton.gameObject.SetActive(false);

            // The premium upsell is shown only for a chest that is opening and has time left, and
            // only to players without a subscription.
            if (timeLeft.Ticks > 0 && _slotInfo.IsOpening)
            {

                _premiumTimeButton.gameObject.SetActive(!_purchaser.IsAnySubscriptionActive());
            }

            // Rewards are shown once the timer has run out, and the description is shown while
            // time remains.
            _rewardsContainer.gameObject.SetActive(timeLeft.Ticks <= 0);
            _rewardsDescriptionContainer.gameObject.SetActive(timeLeft.Ticks > 0);

            _stringBuilder.Length = 0;
            _rewardsText.text = _localizationData.Get(chestDef.Name + "_description");
        }

        public void ShowRewards(string chestTag, List<ChestsRewardDef> rewards)
        {
            chestDef = _chestModule.GetChestByTag(chestTag);
            ShowRewards(chestDef, rewards);
        }

        /// <summary>
        /// Hides this popup through CloseOnTapAnywhere and passes the rarity, definition and loot
        /// to the chest animator for the reward presentation.
        /// </summary>
        public void ShowRewards(ChestDef def, List<ChestsRewardDef> rewards)
        {
            _gotRewards = true;
            chestDef = def;
            CloseOnTapAnywhere();
            _chestAnimator.ShowChest((ChestType)def.ChestRarity, chestDef, rewards);
        }

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            _closeOnTapAnywhere.onClick.AddListener(CloseOnTapAnywhere);
            _closeButton.onClick.AddListener(CloseOnTapAnywhere);
            _okButton.onClick.AddListener(CloseOnTapAnywhere);
            _openButton.onClick.AddListener(OpenChest);
            _openNowButton.onClick.AddListener(InstantOpenChest);
            _reduceTimeButton.onClick.AddListener(ReduceTime);
            // Both premium buttons close the popup, open the premium shop and record this screen
            // as the source.
            _premiumTimeButton.onClick.AddListener(() => {
                CloseOnTapAnywhere();
                _gui.Show<PremiumShopScreen>().ShowPremiumScreen();
                PremiumShopScreen.CameFrom = "ChestPopupScreen";
            });
            _premiumIndicator.onClick.AddListener(() => {
                CloseOnTapAnywhere();
                _gui.Show<PremiumShopScreen>().ShowPremiumScreen();
                PremiumShopScreen.CameFrom = "ChestPopupScreen";
            });
        }

        private void OnEnable()
        {
            // Subscribed on every enable and removed in OnDisable so repeated shows do not stack
            // handlers.
            _chestSlotsModule.OnSlotsChanged.Subscribe(OnSlotChanged);
            _chestSlotsModule.OnFailedToReduceTimeByMoney.Subscribe(GoToPremiumShop);
			_premiumTimeButton.gameObject.SetActive(!_purchaser.IsAnySubscriptionActive());
        }
		
        private void GoToPremiumShop()
        {
            _dialogUtils.GoToPremiumShop();
            PremiumShopScreen.CameFrom = "NotEnoughCrystals";
        }

        private void ReduceTime()
        {
            // The time reduction is issued only from the ad's completion callback, together with a
            // statistics event naming the top screen and chest tag.
            _ads.ShowAd(() =>
            {
                SharedLogicCommand.ChestSlotsModule.ReduceTimeByAd(_slotId);
                GameStatistics.OnVideoWatched(_gui.TopScreen.name, "SpeedUp", _slotInfo.ChestTag);
            }, "rewardedVideo");
        }

        private void InstantOpenChest()
        {
            var rewards = SharedLogicCommand.ChestSlotsModule.TryInstantOpenAndGiveRewardsFromChest(_slotId, _purchaser.IsAnySubscriptionActive());
            // A null result is treated as a failed instant open and sends the player to the
            // premium shop.
            if (rewards != null)
            {
                ShowRewards(_slotInfo.ChestTag, rewards);
            }
            else
            {
                GoToPremiumShop();
            }
        }


        private void OpenChest()
        {
            // Starting a chest while another one is opening is refused with a conflict dialog.
            if (_chestSlotsModule.IsAnyOpeningChests(_sharedTime.Now))
            {
                _dialogUtils.ShowChestConflict();
                return;
            }
            SharedLogicCommand.ChestSlotsModule.StartOpeningChest(_slotId);
        }

        private void OnSlotChanged()
        {
            _slotInfo = _chestSlotsModule.GetSlotInfo(_slotId);
            // The view is redrawn only while the slot still holds a chest.
            if (_slotInfo.HasChest)
            {
                ShowChestInfo(_slotId);
            }
        }

        private void Update()
        {
            if (_gotRewards)
            {
                // Each edge fade shows only when there is content beyond that edge; the 0.01 and
                // 0.99 margins hide a fade once the scrollbar is practically at that end.
                _leftFade.enabled = _carousel.scrollRect.horizontalScrollbar.value > 0.01f;
                _rightFade.enabled = _carousel.scrollRect.horizontalScrollbar.value < 0.99f;
                return;
            }
            _reduceTimeButton.interactable = _ads.IsReady("rewardedVideo") &&
                                             _chestSlotsModule.AdReduceAvailable(_sharedTime.Now);
            timeLeft = _chestSlotsModule.RemainingToOpenTime(_slotId, _sharedTime.Now, _purchaser.IsAnySubscriptionActive());
            // E.g. OpenTimeSeconds 3600 and 1800 s left gives 1800 - 720 = 1080 s, shown as 18m
            // 0s.
            _premiumTimeLeft = TimeSpan.FromSeconds(timeLeft.TotalSeconds - chestDef.OpenTimeSeconds * 0.2f);

            // When the timer runs out while the popup is open, the chest is opened here and the
            // view switches to rewards; the early return skips the countdown labels.
            if (timeLeft.Ticks <= 0)
            {
                var chestLoot = SharedLogicCommand.ChestSlotsModule.TryOpenChest(_slotId, _purchaser.IsAnySubscriptionActive());
                ShowRewards(_slotInfo.ChestTag, chestLoot);
                return;
            }

            _stringBuilder.Length = 0;
            // Picks the template by largest nonzero unit, e.g. 1d 2h 3m 4s uses the days template,
            // while 0d 2h 5m 0s uses the hours template.
            if (timeLeft.Days > 0)
            {
                _stringBuilder.ConcatFormat(timeFormatNoTextDays, timeLeft.Days, timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
            }
            else
            if (timeLeft.Hours > 0)
            {
                _stringBuilder.ConcatFormat(timeFormatNoTextHours, timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
            }
            else
            {
                _stringBuilder.ConcatFormat(timeFormatNoText, timeLeft.Minutes, timeLeft.Seconds);
            }
            _timeLeft.SetText(_stringBuilder);

            float maxOpeningTime = chestDef.OpenTimeSeconds;

            // Subscribers get a shorter total, so the divisor is scaled by the same factor to keep
            // the bar between full and empty.
            if (_purchaser.IsAnySubscriptionActive()) maxOpeningTime *= PremiumModule.ChestOpenTimeFactor;

            // E.g. 1800 s left of a 7200 s total gives 0.25.
            _sliderValue = (float) timeLeft.TotalSeconds / maxOpeningTime;
            _timeLeftSlider.value = _sliderValue;

            if (_purchaser.IsAnySubscriptionActive())
            {
                _timeLeftPremiumSlider.value = _sliderValue;
            } else
            {
                // Without a subscription the premium bar is shifted down by the share of time the
                // factor removes while the chest is opening, and stays fixed at the factor before
                // opening starts.
                _timeLeftPremiumSlider.value = _slotInfo.IsOpening ? (_sliderValue - (1 - PremiumModule.ChestOpenTimeFactor)) : PremiumModule.ChestOpenTimeFactor;
            }


            // The premium label is only refreshed while positive, so it keeps its last text once
            // that time has passed.
            if (_premiumTimeLeft.Ticks > 0)
            {
                _stringBuilder.Length = 0;
                // TotalHours is cast to int, so times over a day are not split into days, e.g. 1d
                // 2h 5m is shown as 26h 5m.
                if (_premiumTimeLeft.TotalHours >= 1)
                {
                    _stringBuilder.ConcatFormat(timeFormatHoursNewline, _localizationData.Get("buy_premium_name"), (int)_premiumTimeLeft.TotalHours, _premiumTimeLeft.Minutes, _premiumTimeLeft.Seconds);
                }
                else
                {
                    _stringBuilder.ConcatFormat(timeFormatNewline, _localizationData.Get("buy_premium_name"),_premiumTimeLeft.Minutes, _premiumTimeLeft.Seconds);
                }
                _premiumTime.SetText(_stringBuilder);
            }


            _stringBuilder.Length = 0;
            // There is no labelled days template, so for days the label and a space are appended
            // by hand before the number-only days template.
            if (timeLeft.Days > 0)
            {
                _stringBuilder.Append(_localizationData.Get("open"));
                _stringBuilder.Append(" ");
                _stringBuilder.ConcatFormat(timeFormatNoTextDays, timeLeft.Days, timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
            }
            else
            if (timeLeft.Hours > 0)
            {
                _stringBuilder.ConcatFormat(timeFormatHours, _localizationData.Get("open"), timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
            }
            else
            {
                _stringBuilder.ConcatFormat(timeFormat, _localizationData.Get("open"), timeLeft.Minutes, timeLeft.Seconds);
            }
            _openButtonTime.SetText(_stringBuilder);

            _stringBuilder.Length = 0;
            // Price is re-queried each frame, since it depends on the current time and
            // subscription status.
            _stringBuilder.ConcatFormat("{0} {1} <sprite name=\"money_hard\">", _localizationData.Get("open_now"), _chestSlotsModule.GetPriceForReducingByMoney(_slotId, _sharedTime.Now, _purchaser.IsAnySubscriptionActive()));
            _openNowButtonCost.SetText(_stringBuilder);

            _stringBuilder.Length = 0;
            // The localized "reduce_by" string supplies {0}, which is filled with a fixed coloured
            // "30".
            _stringBuilder.ConcatFormat(_localizationData.Get("reduce_by"), "<color=#009EC8FF>30</color>");
            _reduceTimeButtonTime.SetText(_stringBuilder);

        }

        private void OnDisable()
        {
            _chestSlotsModule.OnSlotsChanged.Unsubscribe(OnSlotChanged);
            _chestSlotsModule.OnFailedToReduceTimeByMoney.Unsubscribe(GoToPremiumShop);
            // Resets the reward mode so the next ShowChestInfo starts in countdown mode with the
            // OK button hidden.
            _gotRewards = false;
        }


        private void CloseOnTapAnywhere()
        {
            // Unlock checks for cars and weapons run only once the tutorial flag is set, before
            // the popup is hidden.
            if (_tutorialModule.LookedAtCareerGoals)
            {
                UpgradeUtils.CheckItemsForUnlock(_carsModule, _notificationsManager);
                UpgradeUtils.CheckItemsForUnlock(_weaponsModule, _notificationsManager);
            }
            _gui.Hide(gameObject);
        }
    }
}
