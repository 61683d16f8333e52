/*
 * Drives one quest row: its text, progress bar, reward preview, cooldown countdown and the buttons
 * to play, to claim, or to claim double after a rewarded ad. Init injects dependencies on first
 * use and looks up the quest definition. It then recounts progress from the module's state copy,
 * stores the state it was given and renders the description and reward. Update redraws the
 * cooldown every frame from QuestState.Timestamp. The plain claim button only opens
 * QuestRewardPopupScreen, which claims when it closes; the ad path claims doubled before opening
 * the popup. All text is built in the shared StringCache.builder, so each use resets its length
 * first.
 */
using System;
using System.Collections.Generic;
using S;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogic;

namespace DesertWars
{
    public partial class QuestPageItem : MonoBehaviour
    {
        [Inject] private DesertWarsQuestsModule _questModule;
        [Inject] private Definitions _definitions;
        [Inject] private LocalizationData _localizationData;
        [Inject] private SharedTime _sharedTime;
        [Inject] private SpritesDatabase _spritesDatabase;
        [Inject] private TutorialModule _tutorialModule;
        [Inject] private LocalE2CLevelController _levelInitializer;
        [Inject] private Gui _gui;
        [Inject] private CarsModule _carsModule;
        [Inject] private WeaponsModule _weaponsModule;
        [Inject] private AdsManager _ads;

        [SerializeField] private GameObject _cooldownLocker;
        [SerializeField] private TextMeshProUGUI _cooldownText;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TextMeshProUGUI _progress;
        [SerializeField] private TextMeshProUGUI _rewardTitle;
        [SerializeField] private TextMeshProUGUI _rewardAmount;
        [SerializeField] private Button _getRevenueButton;
        [SerializeField] private Button _getRevenueX2Button;
        [SerializeField] private Button _playButton;
        [SerializeField] private GameObject _hasRevenueMark;
        [SerializeField] private Image _rewardIcon;
        [SerializeField] private Image _slider;
        [SerializeField] private Color _inProgress;
        [SerializeField] private Color _completed;

        /// <summary>
        /// Read through to the definitions on each access, so both follow whatever _definitions
        /// currently holds.
        /// </summary>
        private Dictionary<string, QuestDef> _questDefsDict => _definitions.QuestDefDict;
        private Dictionary<string, ChestsRewardDef> _chestsRewardDefsDict => _definitions.ChestsRewardDefDict;

        public QuestState QuestState { get; set; }
        public QuestDef QuestDef { get; set; }

        private void Awake()
        {
            // Runs before any Init, so QuestState is still null here and both reward buttons start
            // hidden.
            SubscribeQuestGetRevenueButton();
        }

        private void Update()
        {
            var cooldown = GetCooldown();
            if (_cooldownLocker != null)
            {
                // The locker shows while time remains and hides once the cooldown reaches zero or
                // goes negative.
                _cooldownLocker.SetActive(cooldown.Ticks > 0);
            }

            StringCache.builder.Length = 0;
            // The text is rebuilt every frame, even when no cooldown is running. Example: 3725 s
            // left shows 1:02:05.
            StringCache.builder.ConcatFormat(_localizationData.Get("QuestCooldown"),
                $"\n<size=50>{$"{cooldown.Hours:D1}:{cooldown.Minutes:D2}:{cooldown.Seconds:D2}"}</size>");
            if (_cooldownText != null)
            {
                _cooldownText.SetText(StringCache.builder);
            }
        }
        
        public TimeSpan GetCooldown()
        {
            // CooldownTime is read as seconds through the days, hours, minutes, seconds
            // constructor. The elapsed time is the tick difference between now and
            // QuestState.Timestamp. Example: CooldownTime 3600 with 600 s elapsed leaves 50 min,
            // and once the cooldown has passed the result is negative.
            var cooldownTime = new TimeSpan(0, 0, 0, QuestDef.CooldownTime);
            return cooldownTime - new TimeSpan(_sharedTime.Now.Ticks - QuestState.Timestamp);
        }

        public void Init(QuestState state)
        {
            if (_questModule == null)
            {
                // Injects on the first Init, because Awake does not build this component up.
                ContainerHolder.Container.BuildUp(this);
            }

            // Throws if the state's Id has no definition. QuestDef must be set before
            // UpdateProgress, which reads QuestDef.Id and Amount.
            QuestDef = _questDefsDict[state.Id];
            // Calling here for recount state
            UpdateProgress();
            // Replaces the copy that UpdateProgress fetched with the state passed in, and the
            // description and reward below use that state.
            QuestState = state;

            _name.SetText(QuestScreen.GetLocalizedQuestDescription(QuestDef, QuestState, _localizationData));
            SetupRevenue(QuestDef);

            var showMark = RevenueReady && !RevenueUsed && _questModule.IsQuestInCooldown(_sharedTime.Now, QuestDef.Id);
            _hasRevenueMark.gameObject.SetActive(false);
        }

        public void SetupCooldownUI()
        {
            StringCache.builder.Length = 0;
            _name.SetText(StringCache.builder);
            _progress.SetText(StringCache.builder);
            _getRevenueButton.gameObject.SetActive(false);
            _getRevenueX2Button.gameObject.SetActive(false);
            _hasRevenueMark.gameObject.SetActive(false);
        }

        public bool Selected { get => false; set { } }

        protected virtual void SetupRevenue(QuestDef questDef)
        {
            // Without a reward definition, the title, icon and amount keep whatever they showed
            // before.
            if (!_chestsRewardDefsDict.ContainsKey(questDef.RevenueId))
            {
                Debug.LogError($"Failed to get revenue ID { questDef.RevenueId } for quest { questDef.Id }");
                return;
            }
            var rewardDef = _chestsRewardDefsDict[questDef.RevenueId];
            StringCache.builder.Length = 0;
            // Item types other than these three leave the title and icon unchanged, but the amount
            // below is still written.
            switch (rewardDef.ItemType)
            {
                case "real":
                    _rewardTitle.SetText(StringCache.builder.Append(_localizationData.Get("bank_real")));
                    _rewardIcon.sprite = _spritesDatabase.GetSprite("money_hard");
                    break;
                case "ingame":
                    _rewardTitle.SetText(StringCache.builder.Append(_localizationData.Get("bank_inapp")));
                    _rewardIcon.sprite = _spritesDatabase.GetSprite("money_soft");
                    break;
                case "chestMoney":
                    _rewardTitle.SetText(StringCache.builder.Append(_localizationData.Get("ChestPoints")));
                    _rewardIcon.sprite = _spritesDatabase.GetSprite("money_chest");
                    break;
            }

            StringCache.builder.Length = 0;
            // Example: Amount 50 shows +50.
            StringCache.builder.ConcatFormat("+{0}", rewardDef.Amount);
            _rewardAmount.SetText(StringCache.builder);
        }

        private void UpdateProgress()
        {

            if (_questModule == null)
            {
                return;
            }

            // Works on a copy from the module, so the row's state changes only on the next
            // refresh. A null copy leaves the row as it is.
            QuestState = _questModule.GetQuestStateCopy(QuestDef.Id);

            if (QuestState == null)
            {
                return;
            }

            // A finished quest swaps the play button for the claim buttons. The claim buttons are
            // set again further down from RevenueReady and RevenueUsed, so an already used reward
            // ends up hidden.
            if (QuestState.Completed >= QuestDef.Amount)
            {
                if (_getRevenueButton != null)
                {
                    _getRevenueButton.gameObject.SetActive(true);
                }

                if (_getRevenueX2Button != null)
                {
                    _getRevenueX2Button.gameObject.SetActive(true);
                }
                _playButton.SetActive(false);
            }
            else
            {
                _playButton.SetActive(true);
            }


            StringCache.builder.Length = 0;
            // ReachLevel shows pass or fail only: 1/1 with a full bar once Completed reaches
            // Amount, otherwise 0/1 with an empty bar.
            if (QuestDef.QuestType == "ReachLevel")
            {
                StringCache.builder.Append(QuestState.Completed >= QuestDef.Amount ? "1/1" : "0/1");
                _slider.fillAmount = QuestState.Completed >= QuestDef.Amount ? 1 : 0;
            }
            else
            {
                StringCache.builder.ConcatFormat("{0}/{1}", QuestState.Completed, QuestDef.Amount);
                // Example: Completed 3 of Amount 5 shows 3/5 with the bar at 0.6. The float cast
                // keeps the ratio fractional.
                _slider.fillAmount = (float) QuestState.Completed / QuestDef.Amount;
            }

            _progress.SetText(StringCache.builder);

            if (_getRevenueButton != null)
            {
                _getRevenueButton.gameObject.SetActive(RevenueReady && !RevenueUsed);
            }
            else
            {
                Debug.LogError("Congratulations! You've reproduced a rare/legendary bug. Send a message to Alex Morgan");
            }
            
            if (_getRevenueX2Button != null)
            {
                _getRevenueX2Button.gameObject.SetActive(RevenueReady && !RevenueUsed);
            }
            else
            {
                Debug.LogError("Congratulations! You've reproduced a rare/legendary bug. Send a message to Alex Morgan");
            }
            
            // Colours change only after some progress has been made. At zero the texts keep their
            // current colours.
            if (QuestState.Completed > 0)
            {
                var isCompleted = QuestState.Completed >= QuestDef.Amount;
                _name.color = !isCompleted ? _inProgress : _completed;
                _progress.color = !isCompleted ? _inProgress : _completed;
            }
        }

        private void SubscribeQuestGetRevenueButton()
        {
            if (_getRevenueButton != null)
            {
                _getRevenueButton.onClick.AddListener(GiveRevenue);
                // RevenueUsed is read only when RevenueReady is true, and RevenueReady needs a
                // non-null QuestState.
                _getRevenueButton.gameObject.SetActive(RevenueReady && !RevenueUsed);
            }

            if (_getRevenueX2Button != null)
            {
                _getRevenueX2Button.onClick.AddListener(ShowAdForX2);
                _getRevenueX2Button.gameObject.SetActive(RevenueReady && !RevenueUsed);
            }

            _playButton.onClick.AddListener(Play);
        }

        private void Play()
        {
            // Until the tutorial's shotgun battle is done, Play loads a Team Deathmatch level
            // directly. After that it routes through QuestScreen.GoTo for this quest.
            if (!_tutorialModule.WentToBattleWithShotgun)
            {
                GameModePicker.GameMode = GameMode.TeamDeathmatch;
                _levelInitializer.LoadLevel();
            }
            else
            {
                QuestScreen.GoTo(QuestDef, QuestState, _gui, _carsModule, _weaponsModule, _localizationData);
            }
        }

        private void ShowAdForX2()
        {
            // GiveRevenueX2 runs only as the ad's callback.
            _ads.ShowAd(GiveRevenueX2, "rewardedVideo");
        }

        private void Reroll()
        {
            SharedLogicCommand.DesertWarsQuestsModule.RerollQuest(QuestDef.Id);
        }

        // Ads Callback 
        protected virtual void GiveRevenueX2()
        {
            // Checked again after the ad, because the reward may no longer be claimable when the
            // ad ends. The claim is sent doubled before the popup opens. The popup is told the
            // reward is doubled, so it hides its own double button.
            if (!_questModule.CanClaimQuestReward(QuestDef.Id))
            {
                return;
            }
            var id = QuestDef.Id;
            SharedLogicCommand.DesertWarsQuestsModule.ClaimQuestReward(id, true);
            GameStatistics.OnVideoWatched(_gui.TopScreen.name, "DoubleReward", id);
            var screen = _gui.Show<QuestRewardPopupScreen>(GuiScreenType.DialogCenter);
            screen.SetBattleQuestRewards(id, true);
        }

        protected virtual void GiveRevenue()
        {
            // Only opens the popup. The popup makes the single claim when it is closed.
            var screen = _gui.Show<QuestRewardPopupScreen>(GuiScreenType.DialogCenter);
            screen.SetBattleQuestRewards(QuestDef.Id);
        }

        private void OnDestroy()
        {
            if (_questModule != null)
            {
                _questModule.OnTimeUpdated.Unsubscribe(UpdateProgress);
                _questModule.OnQuestCompletedIncrement.Unsubscribe(OnQuestCompletedIncrement);
            }
            _playButton.onClick.RemoveAllListeners();
        }

        private void OnQuestCompletedIncrement(string id, float counter)
        {
            // Increments for other quests are ignored.
            if (QuestDef.Id == id)
            {
                UpdateProgress();
            }
        }

        /// <summary>
        /// Before Init has set QuestState and QuestDef (Awake runs first), no revenue is ready.
        /// </summary>
        public bool RevenueReady => QuestState != null && QuestState.Completed >= QuestDef.Amount;
        /// <summary>
        /// Reads QuestState without a null check, so callers test RevenueReady first.
        /// </summary>
        public bool RevenueUsed => QuestState.RevenueUsed;

        [ContextMenu("DebugIncrease")]
        public void DebugIncrease()
        {
            // Adds 2 to this quest's progress through the shared logic command. It is reachable
            // from the inspector context menu.
            SharedLogicCommand.DesertWarsQuestsModule.DebugIncrementQuestById(QuestState.Id, 2);
            Debug.Log(QuestState.Id + " Completed " + QuestState.Completed);
        }
    }
}
