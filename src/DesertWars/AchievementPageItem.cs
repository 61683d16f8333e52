/*
 * Displays one achievement at its current level: a grade-tinted icon, description, progress
 * against the goal, the next reward, and either a claim button or a progress label.
 * AchievementsPage fills it through ApplyDefinition, and afterwards progress events from the
 * achievement module update only the progress part for the matching achievement type. Claiming
 * sends the module's claim command and shows the returned rewards in a popup. Completed and
 * RewardAvailable are exposed so the page can sort its items.
 */
using System.Linq;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using LordaraLib.SharedLogicClient;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class AchievementPageItem : MonoBehaviour
    {
        [SerializeField] private Button _getRevenueButton;
        [SerializeField] private TextMeshProUGUI _completedLabel;
        [SerializeField] private TextMeshProUGUI _overallPointsValue;
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private TextMeshProUGUI _revenueButtonText;
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private TextMeshProUGUI _progress;
        [SerializeField] private Image _slider;
        [SerializeField] private Image _mainIcon;
        [SerializeField] private Image _mainIconBackground;
        [SerializeField] private TextMeshProUGUI _rewardTitle;
        [SerializeField] private TextMeshProUGUI _rewardAmount;
        [SerializeField] private Image _rewardIcon;
        [SerializeField] private Image _rewardRarity;
        [SerializeField] private Image _rewardFrameRarity;
        [SerializeField] private GameObject _completedContainer;
        [SerializeField] private GameObject _inProgressContainer;
        [SerializeField] private Color _bronze;
        [SerializeField] private Color _bronzeBack;
        [SerializeField] private Color _silver;
        [SerializeField] private Color _silverBack;
        [SerializeField] private Color _gold;
        [SerializeField] private Color _goldBack;
        [SerializeField] private Color _rewardTextColorRegular;
        [SerializeField] private Color _rewardTextolorCompleted;
        [SerializeField] private Color _transparent;

        [Inject] private AchievementModule _achievementModule;
        [Inject] private LocalizationData _localizationData;
        [Inject] private Gui _gui;
        [Inject] private Definitions _definitions;
        [Inject] private SpritesDatabase _spritesDatabase;
        [Inject] private Rarity _rarity;

        private ChestsRewardDef _reward;

        private void Awake()
        {
            // Fills the [Inject] fields from the shared container before Start uses them.
            ContainerHolder.Container.BuildUp(this);
        }

        private void Start()
        {
	        _achievementModule.OnProgressUpdated.Subscribe(OnProgressUpdated);
	        // The lambda reads Definition at click time, so the claim uses whatever definition was
	        // applied last.
	        _getRevenueButton.onClick.AddListener(() => ClaimRevenue(Definition.Type));
            _completedLabel.text = _localizationData.Get("Achievement_unlocked");
        }

        private void OnDestroy()
        {
	        _achievementModule.OnProgressUpdated.Unsubscribe(OnProgressUpdated);
		}

		private void ClaimRevenue(string type)
		{
			// The command is keyed by achievement type and returns the reward list that the popup
			// displays.
			var rewardList = SharedLogicCommand.AchievementModule.ClaimReward(type);
			var popup = _gui.Show<QuestRewardPopupScreen>();
			popup.SetRewards(rewardList);
		}

        public AchievementDef Definition { get; private set; }
        public bool Completed { get; private set; }
        public bool RewardAvailable { get; private set; }

        public void ApplyDefinition(AchievementDef currentLvl)
        {
            gameObject.SetActive(true);

            Definition = currentLvl;

            // State is looked up by the definition's type, not by its level.
            var state = _achievementModule.Achievements[currentLvl.Type];

            _overallPointsValue.text = currentLvl.ProgressPoints.ToString();
            _levelText.text = currentLvl.Level.ToString();
            _revenueButtonText.text = _localizationData.Get("Claim");
            
            UpdateDescription(currentLvl);
            UpdateIconColors(currentLvl.Grade);

            // For an achievement with all rewards collected, progress and reward views are left
            // untouched, as the in-progress container is hidden.
            Completed = state.AllRewardsCollected;

            if (!Completed)
            {
                UpdateProgress(state.CurrentProgress);
                _reward = _definitions.ChestsRewardDefDict[Definition.RewardId];
                SetReward(_reward);
            }
            // Set after UpdateProgress, so the module's own availability check replaces the goal
            // comparison made there.
            RewardAvailable = state.IsRewardAvailable();
            ShowRewardAvailable(RewardAvailable);
            ShowAchievementCompleted(Completed);
        }

        private void UpdateIconColors(int grade)
        {
            // Grades 0, 1 and 2 map to bronze, silver and gold; any other grade logs an error and
            // leaves both tints white.
            Color iconColor = Color.white;
            Color backColor = Color.white;

            switch (grade)
            {
                case 0:
                    iconColor = _bronze;
                    backColor = _bronzeBack;
                    break;
                case 1:
                    iconColor = _silver;
                    backColor = _silverBack;
                    break;
                case 2:
                    iconColor = _gold;
                    backColor = _goldBack;
                    break;
                default:
                    Debug.LogError("Unknown achievement definition grade");
					break;
            }

            _mainIcon.color = iconColor;
            _mainIconBackground.color = backColor;
        }

        private void UpdateProgress(int amount)
        {
            // Progress past the goal is clamped: with amount 7 and Goal 5 the label reads 5/5 in
            // the completed colour and the bar is full.
            bool achievementCompleted = amount >= Definition.Goal;

            int amountClamped = !achievementCompleted ? amount : Definition.Goal;
            StringCache.builder.Length = 0;
            var textColor = ColorUtility.ToHtmlStringRGB(!achievementCompleted ? _rewardTextColorRegular : _rewardTextolorCompleted);
            // Doubled braces keep {0} and {1} as placeholders for ConcatFormat, while the
            // rich-text color tag tints only the current count.
            var colorFormat = $"<color=#{textColor}>{{0}}</color>/{{1}}";
            
            if (Definition.IsCountable)
            {
                _progress.SetText(StringCache.builder.ConcatFormat(colorFormat, amountClamped, Definition.Goal));
                // For example, 3 of 5 gives a fill of 0.6.
                _slider.fillAmount = Mathf.Clamp01((float)amountClamped / Definition.Goal);
            }
            else
            {
                // Non-countable achievements show a simple 0/1 or 1/1 done flag.
                var progress = !achievementCompleted ? 0 : 1;
                _progress.SetText(StringCache.builder.ConcatFormat(colorFormat, progress, 1));
                _slider.fillAmount = progress;
            }

            // When called from a progress event, this goal comparison alone decides whether the
            // claim button replaces the progress label.
            RewardAvailable = achievementCompleted;
            ShowRewardAvailable(RewardAvailable);
        }

        private void SetReward(ChestsRewardDef reward)
        {
            StringCache.builder.Length = 0;

            // Rarity tints are reset to the transparent colour first, so only token rewards show a
            // rarity frame.
            Color simple = _transparent;
            _rewardRarity.color = simple;
            _rewardFrameRarity.color = simple;

            switch (reward.ItemType)
            {

                case "ingame":
                    _rewardTitle.SetText(StringCache.builder.Append(_localizationData.Get("bank_inapp")));
                    StringCache.builder.Length = 0;
                    _rewardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", reward.Amount));
                    _rewardIcon.sprite = _spritesDatabase.GetSprite("money_soft");
                    // Currency icons are sized 60 by 60, while token item icons get 100 by 100.
                    _rewardIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(60f, 60f);
                    break;

                case "real":
                    _rewardTitle.SetText(StringCache.builder.Append(_localizationData.Get("bank_real")));
                    StringCache.builder.Length = 0;
                    _rewardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", reward.Amount));
                    _rewardIcon.sprite = _spritesDatabase.GetSprite("money_hard");
                    _rewardIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(60f, 60f);
                    break;

                case "chestMoney":
                    _rewardTitle.SetText(StringCache.builder.Append(_localizationData.Get("ChestPoints")));
                    StringCache.builder.Length = 0;
                    _rewardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", reward.Amount));
                    _rewardIcon.sprite = _spritesDatabase.GetSprite("money_chest");
                    _rewardIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(60f, 60f);
                    break;

                case "tokens":
                    StringCache.builder.Length = 0;
                    _rewardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", reward.Amount));

                    // Token rewards name an item id, looked up among cars and then weapons; the
                    // item supplies icon and rarity, and the id itself is the localization key for
                    // the title.
                    var item = (BaseItem) _definitions.CarDefs.FirstOrDefault(c => c.Id == reward.ItemId) ?? _definitions.WeaponDefs.FirstOrDefault(w => w.Id == reward.ItemId);
                    _rewardIcon.sprite = _spritesDatabase.GetSprite(item.Icon);
                    _rewardRarity.color = _rarity.GetRarity(item.Rarity).ColorWithAlpha;
                    _rewardFrameRarity.color = _rarity.GetRarity(item.Rarity).ColorWithAlpha;
                    _rewardIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);

                    StringCache.builder.Length = 0;
                    _rewardTitle.SetText(StringCache.builder.Append(_localizationData.Get(reward.ItemId)));
                    break;

                // Unknown reward types leave the reward title, amount and icon as they were.
                default:
                    break;
            }

        }

        private void ShowRewardAvailable(bool state)
        {
            // Claim button and progress label are mutually exclusive.
            _getRevenueButton.gameObject.SetActive(state);
            _progress.gameObject.SetActive(!state);
        }

        private void UpdateDescription(AchievementDef currentLvl)
        {
            StringCache.builder.Length = 0;
            // The localized description is a format string whose {0} receives the goal, so a text
            // such as "Win {0} battles" with Goal 10 reads "Win 10 battles".
            _description.SetText(StringCache.builder.ConcatFormat(_localizationData.Get(currentLvl.Description), currentLvl.Goal));
        }

        private void OnProgressUpdated(string type, int newAmount)
        {
            // Every item receives every progress event, so it filters by type; Definition stays
            // null until ApplyDefinition has run.
            if (Definition != null && Definition.Type == type)
            {
                UpdateProgress(newAmount);
            }
        }

        private void ShowAchievementCompleted(bool state)
        {
            _completedContainer.SetActive(state);
            _inProgressContainer.SetActive(!state);
        }
    }
}
