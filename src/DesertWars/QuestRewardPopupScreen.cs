/*
 * Popup that shows one quest or daily reward, or a list of rewards, and makes the claim when it
 * closes. SetReward fills the first entry of _rewards for money and the second for car or weapon
 * tokens. The SetRewards overloads first hide every entry and the double button.
 * SetBattleQuestRewards also stores the quest and offers the double button for a single reward.
 * Closing hides the popup, claims the stored quest's reward if the module still allows it, and
 * runs the stored completion action once. The double button hides the popup and, after a rewarded
 * ad, claims doubled and opens a popup showing the doubled amount.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using LordaraLib.SharedLogic.Modules;

namespace DesertWars
{
    public partial class QuestRewardPopupScreen : MonoBehaviour
    {
        [SerializeField] private Button _closeOnTapAnywhere;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _button;
        [SerializeField] private Button _doubleButton;
        // [0] a money reward, [1] a car's or weapon's tokens.
        [SerializeField] private GameObject[] _rewards;
        [SerializeField] private TMPro.TextMeshProUGUI _singleText;
        [SerializeField] private TMPro.TextMeshProUGUI _doubleText;
        [SerializeField] private TMPro.TextMeshProUGUI _amount;
        [SerializeField] private Image _itemIcon;
        [SerializeField] private Image _itemRarity;
        [SerializeField] private Image _itemRarityBg;
        [SerializeField] private TMPro.TextMeshProUGUI _itemCount;
        [SerializeField] private TMPro.TextMeshProUGUI _itemTitle;

        [Inject] private LocalizationData _localizationData;
        [Inject] private DefinitionsContainer _definitions;
        [Inject] private SpritesDatabase _spritesDatabase;
        [Inject] private Rarity _rarity;
        [Inject] private Gui _gui;
        [Inject] private DesertWarsQuestsModule _questModule;
        [Inject] private AdsManager _ads;

        private readonly System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder();
        private Action _onCompleteAction;

        QuestDef QuestDef { get; set; }

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            // Includes inactive children, so every button, even one shown later, plays the click
            // sound. These listeners stay for the object's whole life.
            var allButtons = gameObject.GetComponentsInChildren<Button>(true);
            foreach (var button in allButtons)
            {
                button.onClick.AddListener(() =>
                {
                    MasterAudio.PlaySound("UiClick");
                });
            }
        }

        private void OnEnable()
        {
            // Listeners are added on enable and removed on disable, leaving Awake's click sound. A
            // reused popup therefore never collects duplicate handlers.
            _closeOnTapAnywhere.onClick.AddListener(CloseOnTapAnywhere);
            _closeButton.onClick.AddListener(CloseOnTapAnywhere);
            _button.onClick.AddListener(CloseOnTapAnywhere);
            _doubleButton.onClick.AddListener(WatchAds);
        }

        private void OnDisable()
        {
            _closeOnTapAnywhere.onClick.RemoveListener(CloseOnTapAnywhere);
            _closeButton.onClick.RemoveListener(CloseOnTapAnywhere);
            _button.onClick.RemoveListener(CloseOnTapAnywhere);
            _doubleButton.onClick.RemoveListener(WatchAds);
        }

        /// <summary>
        /// Shows one reward with a collect label and no double offer. onComplete runs once when the
        /// popup is closed, and the daily rewards page passes an action that releases its
        /// week-change wait.
        /// </summary>
        public void SetRewards(ChestsRewardDef rewardDef, int amount, Action onComplete = null)
        {
            for (var i = 0; i < _rewards.Length; i++)
            {
                _rewards[i].SetActive(false);
            }
            SetReward(rewardDef);
            _doubleButton.gameObject.SetActive(false);

            _stringBuilder.Length = 0;
            _stringBuilder.Append(_localizationData.Get("QuestCollect"));
            _singleText.SetText(_stringBuilder);
            _onCompleteAction = onComplete;
        }

        public void SetRewards(string rewardType, int amount)
        {
            for (var i = 0; i < _rewards.Length; i++)
            {
                _rewards[i].SetActive(false);
            }
            // Wraps the type and amount in a new definition so SetReward can render them like any
            // other reward.
            var def = new ChestsRewardDef();
            def.ItemType = rewardType;
            def.Amount = amount;
            SetReward(def);
            _doubleButton.gameObject.SetActive(false);

            _stringBuilder.Length = 0;
            _stringBuilder.Append(_localizationData.Get("QuestCollect"));
            _singleText.SetText(_stringBuilder);
        }

        public void SetRewards(List<ChestsRewardDef> rewards)
        {
            for (var i = 0; i < _rewards.Length; i++)
            {
                _rewards[i].SetActive(false);
            }
            _doubleButton.gameObject.SetActive(false);

            // Shows at most as many rewards as there are entries. Each reward goes to the entry
            // for its kind, so two money rewards share entry 0 and the second one's amount stays
            // on screen.
            for (var i = 0; i < rewards.Count && i < _rewards.Length; i++)
            {
                var def = rewards[i];
                SetReward(def);
            }
        }

        public void SetRewards(List<ChestsRewardDef> rewards, Action onComplete)
        {
            for (var i = 0; i < _rewards.Length; i++)
            {
                _rewards[i].SetActive(false);
            }

            // The list overload hides the entries again and fills them. The action is stored
            // afterwards.
            SetRewards(rewards);
            _onCompleteAction = onComplete;
        }

        public void SetBattleQuestRewards(string questId, bool doubleReward = false)
        {
            // Resolves the container if injection has not filled it yet.
            if (_definitions == null)
            {
                _definitions = ContainerHolder.Container.Resolve<DefinitionsContainer>();
            }

            for (var i = 0; i < _rewards.Length; i++)
            {
                _rewards[i].SetActive(false);
            }
            // The double offer appears only for the single reward. A popup that already shows the
            // doubled reward hides it.
            _doubleButton.gameObject.SetActive(!doubleReward);

            // Stores the quest so that closing claims it. An unknown quest id or revenue id
            // throws.
            QuestDef = _definitions.Defs.QuestDefDict[questId];
            var rewardDef = _definitions.Defs.ChestsRewardDefDict[QuestDef.RevenueId];
            SetReward(rewardDef, doubleReward);

            if (!doubleReward && _doubleText != null)
            {
                _stringBuilder.Length = 0;
                // Example: a soft-money reward of 100 adds a small WatchAds header, then the
                // money_soft sprite and 200. Token rewards get only the header.
                _stringBuilder.ConcatFormat("<size={0}> {1}:</size>\n", 25, _localizationData.Get("WatchAds"));

                switch (rewardDef.ItemType)
                {
                    case "real":
                        _stringBuilder.ConcatFormat("<sprite name=money_hard> {0}", rewardDef.Amount * 2);
                        break;
                    case "ingame":
                        _stringBuilder.ConcatFormat("<sprite name=money_soft> {0}", rewardDef.Amount * 2);
                        break;
                    case "chestMoney":
                        _stringBuilder.ConcatFormat("<sprite name=money_chest> {0}", rewardDef.Amount * 2);
                        break;
                }
                _doubleText.SetText(_stringBuilder);
            }
        }

        private void SetReward(ChestsRewardDef rewardDef, bool doubleReward = false)
        {
            _stringBuilder.Length = 0;
            switch (rewardDef.ItemType)
            {
                case "real":
                    _rewards[0].SetActive(true);
                    // Doubling applies only to the three money types, and the sprite is drawn at
                    // size 50. Example: Amount 100 with doubleReward shows 200.
                    _stringBuilder.ConcatFormat("<voffset=-0.08em>{0}</voffset> <size={1}><sprite name=money_hard></size>", doubleReward
                        ? rewardDef.Amount * 2
                        : rewardDef.Amount, 50);
                    _amount.SetText(_stringBuilder);
                    break;
                case "ingame":
                    _rewards[0].SetActive(true);
                    _stringBuilder.ConcatFormat("<voffset=-0.08em>{0}</voffset> <size={1}><sprite name=money_soft></size>", doubleReward
                        ? rewardDef.Amount * 2
                        : rewardDef.Amount, 50);
                    _amount.SetText(_stringBuilder);
                    break;
                case "chestMoney":
                    _rewards[0].SetActive(true);
                    _stringBuilder.ConcatFormat("<voffset=-0.08em>{0}</voffset> <size={1}><sprite name=money_chest></size>", doubleReward
                        ? rewardDef.Amount * 2
                        : rewardDef.Amount, 50);
                    _amount.SetText(_stringBuilder);
                    break;
                case "tokens":
                    _rewards[1].SetActive(true);
                    BaseItem def = null;
                    // An id that is not a car is looked up as a weapon, and that lookup throws if
                    // the id is neither. The token count is never doubled.
                    if (_definitions.Defs.CarDefDict.ContainsKey(rewardDef.ItemId))
                    {
                        def = _definitions.Defs.CarDefDict[rewardDef.ItemId];
                    }
                    else
                    {
                        def = _definitions.Defs.WeaponDefDict[rewardDef.ItemId];
                    }
                    
                    _itemIcon.sprite = _spritesDatabase.GetSprite(def.Icon);
                    _itemRarity.color = _rarity.GetRarity(def.Rarity).ColorWithAlpha;
                    _itemRarityBg.color = _rarity.GetRarity(def.Rarity).ColorWithAlpha;

                    // The builder was reset at the top, so here it holds only the count.
                    _stringBuilder.ConcatFormat("x{0}", rewardDef.Amount);
                    _itemCount.SetText(_stringBuilder);

                    _stringBuilder.Length = 0;
                    _stringBuilder.Append(_localizationData.Get(rewardDef.ItemId));
                    _itemTitle.SetText(_stringBuilder);
                    break;
            }
        }

        private void CloseOnTapAnywhere()
        {
            // Hides first, so the claim and the completion action run with the popup already
            // hidden.
            _gui.Hide(gameObject);

            // Claims only when a quest is stored and the module still allows the claim. The
            // SetRewards overloads do not store a quest.
            if (QuestDef != null && _questModule.CanClaimQuestReward(QuestDef.Id))
            {
                SharedLogicCommand.DesertWarsQuestsModule.ClaimQuestReward(QuestDef.Id);  
            }

            if (_onCompleteAction != null)
            {
                _onCompleteAction();
                // Cleared after the call, so the action runs at most once for each setup.
                _onCompleteAction = null;
            }
        }

        private void WatchAds()
        {
            _gui.Hide(gameObject);

            // ShowRewardMessage runs only as the ad's callback.
            _ads.ShowAd(ShowRewardMessage, "rewardedVideo");
        }

        private void ShowRewardMessage()
        {
            var rewardDef = _definitions.Defs.ChestsRewardDefDict[QuestDef.RevenueId];

            // Claims the doubled reward, records the watched video, and then opens a popup set to
            // the doubled amount with no double offer.
            SharedLogicCommand.DesertWarsQuestsModule.ClaimQuestReward(QuestDef.Id, true);

            var id = QuestDef.Id;
            GameStatistics.OnVideoWatched(_gui.TopScreen.name, "DoubleReward", id);
            var screen = _gui.Show<QuestRewardPopupScreen>(GuiScreenType.DialogCenter);
            screen.SetBattleQuestRewards(id, true);
            _doubleButton.gameObject.SetActive(false);
        }
    }
}
