/*
 * Extends the reward tile into a full card that also counts the player's total of the rewarded
 * resource up from its value before the reward. SetReward reads the current total, and for tokens
 * the next upgrade's token price, then derives beforeAmount by subtracting the reward. It sets the
 * headers and calls the base UpdateReward. Update runs every frame and interpolates between
 * beforeAmount and currentAmount by progressBarValue, rewriting the money text, the slider text
 * and value, and the upgrade marker.
 */
using System;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace DesertWars
{
    internal partial class ChestRewardItemFull : ChestRewardItem
    {
        /// <summary>
        /// Raised by OnAnimationFinished; nothing happens when there are no subscribers.
        /// </summary>
        public event Action RewardShown;

        /// <summary>
        /// Interpolation factor read in Update: 0 shows beforeAmount and 1 shows currentAmount.
        /// </summary>
        [SerializeField] private float progressBarValue = 0;

        public int ItemRarity { get; private set; }

        [SerializeField] private TextMeshProUGUI _headerText = null;
        [SerializeField] private TextMeshProUGUI _cardTypeText = null;

        [SerializeField] private Color _defaultColor = Color.white;
        [SerializeField] private Color _upgradeColor = Color.green;

        [SerializeField] private Slider _slider = null;
        [SerializeField] private TextMeshProUGUI _sliderText = null;

        [SerializeField] private GameObject _partsBlock = null;
        [SerializeField] private TextMeshProUGUI _moneyAmount = null;

        [SerializeField] private Image _unlockIcon = null;
        [SerializeField] private Image _upgradeIcon = null;

        /// <summary>
        /// Divisor for the slider; SetReward sets it to the next upgrade's token price for tokens,
        /// or to Int32.MaxValue for currency.
        /// </summary>
        public int tokensNeeded;

        private int beforeAmount;

        /// <summary>
        /// Total from the money module; SetReward treats it as already including the reward.
        /// </summary>
        private int currentAmount;

        /// <summary>
        /// Sprite name for the money text; it stays empty until a currency branch of SetReward sets
        /// it, and Update writes the money text only when it is non-empty.
        /// </summary>
        private string resourceType;

        /// <summary>
        /// Starting values, kept until SetReward overwrites them.
        /// </summary>
        public ChestRewardItemFull()
        {
            tokensNeeded = 55;
            beforeAmount = 15;
            currentAmount = 15;
            resourceType = string.Empty;
        }

        protected override void Awake()
        {
            base.Awake();
            // Runs after base setup, which IsInitialized guards, and injects this instance again.
            ContainerHolder.Container.BuildUp(this);
        }

        private void OnAnimationFinished()
        {
            RewardShown?.Invoke();
        }

        public void SetReward(ChestsRewardDef def)
        {
            // Called directly so the injected services and the animator are in place before the
            // code below reads them.
            Awake();

            string header = string.Empty;
            string childHeader = string.Empty;
            bool upgradeAvailable = false;

            if (def.ItemType == "tokens")
            {
                int nextLevel = 1;
                _partsBlock.SetActiveFast(true);
                childHeader = _localizationData.Get("parts");
                {
                    currentAmount = _moneyModule.Tokens(def.ItemId);
                    // An id found in neither dictionary leaves header empty and keeps the previous
                    // ItemRarity and tokensNeeded.
                    if (_definitions.CarDefDict.ContainsKey(def.ItemId))
                    {
                        ItemRarity = _definitions.CarDefDict[def.ItemId].Rarity;
                        var rarity = _rarity.GetRarity(ItemRarity);
                        header = string.Format("<color=#{0}>{1}", rarity.GetHexColor(), _localizationData.Get(_definitions.CarDefDict[def.ItemId].Name));

                        var next = _carsModule.GetNextOrLastUpgrade(def.ItemId);
                        // nextLevel is one past the upgrade's Level; an upgrade whose Level is 0
                        // gives nextLevel 1, which later counts as an unlock rather than an
                        // upgrade.
                        nextLevel = next.Level + 1;
                        tokensNeeded = next.TokenPrice;
                    }
                    else if (_definitions.WeaponDefDict.ContainsKey(def.ItemId))
                    {
                        ItemRarity = _definitions.WeaponDefDict[def.ItemId].Rarity;
                        var rarity = _rarity.GetRarity(ItemRarity);
                        header = string.Format("<color=#{0}>{1}", rarity.GetHexColor(), _localizationData.Get(def.ItemId));

                        var next = _weaponsModule.GetNextOrLastUpgrade(def.ItemId);
                        nextLevel = next.Level + 1;
                        tokensNeeded = next.TokenPrice;
                    }

                    _slider.gameObject.SetActive(true);
                    if (_moneyAmount != null)
                    {
                        _moneyAmount.gameObject.SetActiveFast(false);
                    }

                    // For example, 60 tokens owned against a price of 55 makes upgradeAvailable
                    // true, so the fill turns _upgradeColor and either the unlock icon or the
                    // upgrade icon is enabled.
                    upgradeAvailable = currentAmount >= tokensNeeded;
                    _slider.fillRect.GetComponent<Image>().color = upgradeAvailable ? _upgradeColor : _defaultColor;
                    if (upgradeAvailable)
                    {
                        bool isUnlock = nextLevel == 1;
                        _unlockIcon.enabled = isUnlock;
                        _upgradeIcon.enabled = !isUnlock;
                    }
                }
            }
            else
            {
                _partsBlock.SetActiveFast(false);
                _slider.gameObject.SetActive(false);
                if (_moneyAmount != null)
                {
                    _moneyAmount.gameObject.SetActiveFast(true);
                }

                childHeader = _localizationData.Get("resource");
                // Keeps the slider ratio in Update close to zero, so the upgrade marker stays
                // hidden for currency.
                tokensNeeded = Int32.MaxValue;
                if (def.ItemType == "ingame")
                {
                    header = _localizationData.Get("bank_inapp");
                    currentAmount = _moneyModule.Ingame;
                    resourceType = "money_soft";
                }
                else if (def.ItemType == "real")
                {
                    header = _localizationData.Get("bank_real");
                    currentAmount = _moneyModule.Real;
                    resourceType = "money_hard";
                }
            }

            // For example, currentAmount 40 with a reward of 25 gives beforeAmount 15, so Update
            // counts from 15 up to 40.
            beforeAmount = currentAmount - def.Amount;
            _headerText.SetText(header);

            if (_cardTypeText != null)
            {
                _cardTypeText.SetText(childHeader);
            }

            // upgradeAvailable is false for currency, so the upgrade marker starts hidden for those.
            UpdateReward(def, upgradeAvailable);
        }

        protected void Update()
        {
            if (_moneyAmount != null && !string.IsNullOrEmpty(resourceType))
            {
                // StringCache.builder is shared, so it is cleared before each string is built.
                StringCache.builder.Length = 0;
                StringCache.builder.ConcatFormat("<size=40><sprite name={0}></size> {1}", resourceType,
                    beforeAmount + Mathf.RoundToInt((currentAmount - beforeAmount) * progressBarValue));
                _moneyAmount.SetText(StringCache.builder);
            }

            StringCache.builder.Length = 0;
            // With beforeAmount 15, currentAmount 40 and progressBarValue 0.4, the count is 15 +
            // RoundToInt(10) = 25, shown as "25/55" when tokensNeeded is 55.
            StringCache.builder.ConcatFormat("{0}/{1}",
                beforeAmount + Mathf.RoundToInt((currentAmount - beforeAmount) * progressBarValue), tokensNeeded);
            _sliderText.SetText(StringCache.builder);

            // Uses the unrounded value, so 25 of 55 gives about 0.45; Clamp01 caps the value at 1
            // once the count passes the price.
            _slider.value = Mathf.Clamp01((beforeAmount + (currentAmount - beforeAmount) * progressBarValue) / tokensNeeded);
            // Replaces the marker state set by UpdateReward every frame: the marker appears once
            // the animated count reaches tokensNeeded, for example at 55 of 55.
            _upgrade.SetActiveFast((beforeAmount + (currentAmount - beforeAmount) * progressBarValue) / tokensNeeded >= 1.0f);
        }
    }
}
