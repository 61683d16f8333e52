/*
 * Shows one day of the daily reward list. UpdateItem(day, def) resolves services on first use,
 * labels the day, and draws either a chest or a plain reward. It then sets the claimed, pending or
 * claimable look by comparing the day with the module's CurrentDay and cooldown. Update refreshes
 * the cooldown countdown on the current day at most once per second. Claim hands off to the parent
 * DailyRewardsPage found in Awake, records statistics and switches the row to the claimed look
 * locally. The parameterless UpdateItem redraws with the stored day and definition.
 */
using System.Linq;
using System.Text;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class DailyRewardsItem : MonoBehaviour
    {
        [SerializeField] private Button _claimButton;
        [SerializeField] private TextMeshProUGUI _dayName;
        [SerializeField] private TextMeshProUGUI _dayStatus;
        [SerializeField] private TextMeshProUGUI _rewardName;
        [SerializeField] private TextMeshProUGUI _rewardAmount;
        [SerializeField] private TextMeshProUGUI _specialRewardName;
        [SerializeField] private CanvasGroup _specialRewardContainer;
        [SerializeField] private GameObject _claimed;
        [SerializeField] private GameObject _rewardsContainer;
        [SerializeField] private Image _cardRarity;
        [SerializeField] private Image _cardFrameRarity;
        [SerializeField] private Image _tokenImage;
        [SerializeField] private Color _transparent;
        /// <summary>
        /// Played while the current day can be claimed, and stopped on every redraw and on claim.
        /// </summary>
        [SerializeField] private ParticleSystem[] _particles;

        private DesertWarsDailyRewardModule _dailyRewardModule;
        private Definitions _definitions;
        private SpritesDatabase _spritesDatabase;
        private SharedTime _sharedTime;
        private LocalizationData _localizationData;
        private Rarity _rarity;
        private Gui _gui;
        private DesertWarsChestModule _chestModule;
        private AchievementModule _achievementsModule;
        private GameStatisticsModule _gameStatisticsModule;
        private DailyRewardsPage _page;
        /// <summary>
        /// Stored so that the parameterless UpdateItem can redraw, and so that Claim can report the
        /// day.
        /// </summary>
        private int _day;
        private DailyRewardsDef _def;
        private bool _isCurrentDay;
        private bool _isDelorianUnlocked;
        private ChestDef _chestDef;
        private string _rewardId;
        private ChestsRewardDef _rewardDef;
        private bool _isLastDay;
        /// <summary>
        /// Starts at -1, which never equals a clock second (0 to 59), so the first Update during
        /// cooldown always writes the timer.
        /// </summary>
        private int _seconds = -1;
        /// <summary>
        /// A separate buffer for the per-second timer text, kept apart from StringCache.builder.
        /// </summary>
        private readonly StringBuilder _stringBuilder = new StringBuilder();

        private void Awake()
        {
            _page = GetComponentInParent<DailyRewardsPage>();
            _claimButton.onClick.AddListener(Claim);
        }

        private void OnDestroy()
        {
            _claimButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Does nothing until UpdateItem(day, def) has run once.
        /// </summary>
        public void UpdateItem()
        {
            if (_def != null) {
                UpdateItem(_day, _def);
            }
        }
        
        public void UpdateItem(int day, DailyRewardsDef def)
        {
            // A null _dailyRewardModule marks that no service has been resolved yet. All of them
            // are resolved together on the first call.
            if (_dailyRewardModule == null) {
                _dailyRewardModule = ContainerHolder.Container.Resolve<DesertWarsDailyRewardModule>();
                _definitions = ContainerHolder.Container.Resolve<Definitions>();
                _spritesDatabase = ContainerHolder.Container.Resolve<SpritesDatabase>();
                _sharedTime = ContainerHolder.Container.Resolve<SharedTime>();
                _localizationData = ContainerHolder.Container.Resolve<LocalizationData>();
                _rarity = ContainerHolder.Container.Resolve<Rarity>();
                _gui = ContainerHolder.Container.Resolve<Gui>();
                _chestModule = ContainerHolder.Container.Resolve<DesertWarsChestModule>();
                _achievementsModule = ContainerHolder.Container.Resolve<AchievementModule>();
                _gameStatisticsModule = ContainerHolder.Container.Resolve<GameStatisticsModule>();
            }
            
            _day = day;
            _def = def;

            int currentDay = _dailyRewardModule.CurrentDay;
            _isCurrentDay = (day == currentDay);
            // Maps the running day index onto a 1 to 7 label. Day 0 gives 1, day 9 gives 3 and day
            // 13 gives 7.
            int uiDay = day % 7 + 1;

            StringCache.builder.Length = 0;
            _dayName.SetText(StringCache.builder.ConcatFormat(_localizationData.Get("daily_dayname"), uiDay));
            
            // True only in week 0 on day 2. It must be set before SetReward below, which reads it
            // for the special reward name.
            _isDelorianUnlocked = (_dailyRewardModule.CurrentWeek == 0) && (day == 2);

            if (_specialRewardContainer != null)
            {
                // The special container shows only on that day while it is still ahead of the
                // current day.
                _specialRewardContainer.alpha =  _isDelorianUnlocked && day > currentDay ? 1 : 0;
            }

            // A non-empty ChestTag takes precedence, and RewardId is then not read. Otherwise
            // RewardId must be a key of ChestsRewardDefDict, or the indexer throws.
            if (!string.IsNullOrEmpty(def.ChestTag))
            {
                _chestDef = _chestModule.GetChestByTag(def.ChestTag);
                _rewardId = _chestDef.Id;
                SetReward(_chestDef);
            }
            else
            {
                _rewardDef = _definitions.ChestsRewardDefDict[def.RewardId];
                _rewardId = _rewardDef.Id;
                SetReward(_rewardDef);
            }

            // Because uiDay is 1 to 7 for non-negative days, only uiDay 7 qualifies, for example
            // day 6 or day 13.
            _isLastDay = (uiDay > 0) && (uiDay % 7) == 0;

            // Resets to the pending look: no status, no button, unclaimed, rewards visible and
            // particles stopped. Past days then switch to the claimed look.
            StringCache.builder.Length = 0;
            _dayStatus.SetText(StringCache.builder.Append(string.Empty));
            _claimButton.SetActive(false);
            _claimed.SetActive(false);
            _rewardsContainer.SetActive(true);

            HideParticles();

            if (day < currentDay)
            {
                _claimed.SetActive(true);
                _rewardsContainer.SetActive(false);
            }
            
            // The current day gets the button and particles only when out of cooldown. During
            // cooldown it keeps the pending look and Update writes the timer.
            if (day == currentDay)
            {
                bool isInCooldown = _dailyRewardModule.IsInCooldown(_sharedTime.Now);
                if (!isInCooldown)
                {
                    _claimButton.SetActive(true);
                    StringCache.builder.Length = 0;
                    _dayStatus.SetText(StringCache.builder.Append(_localizationData.Get("Claim")));
                    ShowParticles();
                }
            }
        }

        /// <summary>
        /// Same layout as the career quest reward, except that token names are localised by item
        /// Id. The special reward name is set only for token rewards, and it is blank unless
        /// _isDelorianUnlocked is true.
        /// </summary>
        private void SetReward(ChestsRewardDef rewardDef)
        {
            StringCache.builder.Length = 0;
            _cardRarity.color = _transparent;
            _cardFrameRarity.color = _transparent;

            switch (rewardDef.ItemType)
            {
                case "real":
                    _rewardName.SetText(StringCache.builder.Append(_localizationData.Get("bank_real")));
                
                    StringCache.builder.Length = 0;
                    _rewardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", rewardDef.Amount));
                    _tokenImage.sprite = _spritesDatabase.GetSprite("money_hard");
                    _tokenImage.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
                    break;
                case "ingame":
                    _rewardName.SetText(StringCache.builder.Append(_localizationData.Get("bank_inapp")));
                
                    StringCache.builder.Length = 0;
                    _rewardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", rewardDef.Amount));
                    _tokenImage.sprite = _spritesDatabase.GetSprite("money_soft");
                    _tokenImage.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
                    break;
                case "chestMoney":
                    _rewardName.SetText(StringCache.builder.Append(_localizationData.Get("ChestPoints")));
                    
                    StringCache.builder.Length = 0;
                    _rewardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", rewardDef.Amount));
                    _tokenImage.sprite = _spritesDatabase.GetSprite("money_chest");
                    _tokenImage.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
                    break;
                case "tokens":
                    BaseItem item = _definitions.CarDefs.FirstOrDefault(c => c.Id == rewardDef.ItemId);

                    if (item == null)
                    {
                        item = _definitions.WeaponDefs.FirstOrDefault(w => w.Id == rewardDef.ItemId );
                    }

                    StringCache.builder.Append(_localizationData.Get(item.Id));
                    _rewardName.SetText(StringCache.builder);

                    StringCache.builder.Length = 0;
                    _rewardAmount.SetText(StringCache.builder.ConcatFormat("x{0}", rewardDef.Amount));
        
                    _tokenImage.sprite = _spritesDatabase.GetSprite(item.Icon);
                    _cardRarity.color = _rarity.GetRarity(item.Rarity).ColorWithAlpha;
                    _cardFrameRarity.color = _rarity.GetRarity(item.Rarity).Color;
                    _tokenImage.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);

                    if (_specialRewardName != null)
                    {
                        StringCache.builder.Length = 0;
                        _specialRewardName.SetText(StringCache.builder.Append(_isDelorianUnlocked == false ? string.Empty : _localizationData.Get(item.Id)));
                    }
                    break;
            }
        }

        /// <summary>
        /// The chest sprite name is built from the rarity, so a ChestRarity of 3 gives "chest_03".
        /// The amount is always shown as x1.
        /// </summary>
        private void SetReward(ChestDef chestDef)
        {
            StringCache.builder.Length = 0;
            StringCache.builder.Append(_localizationData.Get(chestDef.Name));
            _rewardName.SetText(StringCache.builder);
            
            _tokenImage.sprite = _spritesDatabase.GetSprite("chest_0" + chestDef.ChestRarity);
            _tokenImage.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            _cardRarity.color = _rarity.GetRarity(chestDef.ChestRarity).ColorWithAlpha;
            _cardFrameRarity.color = _rarity.GetRarity(chestDef.ChestRarity).Color;
            
            StringCache.builder.Length = 0;
            _rewardAmount.SetText(StringCache.builder.ConcatFormat("x{0}", 1));
        }
        
        /// <summary>
        /// Non-current days clear the status every frame. On the current day the timer is rewritten
        /// only when the clock second changes during cooldown. After cooldown ends, the last timer
        /// text stays until UpdateItem redraws the row.
        /// </summary>
        private void Update()
        {
            if (_isCurrentDay == false)
            {
                StringCache.builder.Length = 0;
                _dayStatus.SetText(StringCache.builder.Append(string.Empty));
            }
            else
            {
                if (_seconds != _sharedTime.Now.Second && _dailyRewardModule.IsInCooldown(_sharedTime.Now))
                {
                    _seconds = _sharedTime.Now.Second;
                    _stringBuilder.Length = 0;
                    // The localised "daily_timer" template receives the formatted cooldown as its
                    // {0} argument.
                    _stringBuilder.ConcatFormat(_localizationData.Get("daily_timer"), StringCache.FormatTime(_dailyRewardModule.cooldown, _localizationData).ToString());
                    _dayStatus.SetText(_stringBuilder);
                }
            }
        }

        /// <summary>
        /// Claiming itself is left to the page's OnRewardsClaimed. This row only switches to the
        /// claimed look, and clearing _isCurrentDay makes Update blank the status from then on.
        /// </summary>
        private void Claim()
        {
            _page.OnRewardsClaimed();
            GameStatistics.OnDailyrewardClaimed(_achievementsModule.DaysFromFirstLogin, _day, _rewardId, _gameStatisticsModule.GetTotalSessions());
            _claimButton.SetActive(false);
            _rewardsContainer.SetActive(false);
            _claimed.SetActive(true);
            _isCurrentDay = false;
            HideParticles();
        }

        public void ShowParticles()
        {
            for (int i = 0; i < _particles.Length; i++)
            {
                _particles[i].Play();
            }
        }
        
        public void HideParticles()
        {
            for (int i = 0; i < _particles.Length; i++)
            {
                // Passing true also stops child systems. StopEmittingAndClear removes live
                // particles at once instead of letting them fade out.
                _particles[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }
}
