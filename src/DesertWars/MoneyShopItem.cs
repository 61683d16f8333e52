/*
 * Shows a money pack in the shop and handles its purchase or its free claim. Setting Def rebuilds
 * the amount label, which then calls UpdatePrice. The last underscore part of the pack id decides
 * between two cases. A paid item is bought through the purchaser. A free item is claimed once a
 * day and then again through a rewarded ad. For a free item, two countdown coroutines run on the
 * shared update provider, are tracked in _dailyCooldown and _adsCooldown, and rewrite the Price
 * label and the _blocker overlay until each cooldown ends. UpdateView reads _moneyType and the
 * injected services, which Awake sets.
 */
using System;
using System.Collections;
using System.Text;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public class MoneyShopItem : PremiumShopItemBase
    {
        /// <summary>
        /// AdsCooldownCoroutine fills these countdown formats: this one takes hours, minutes and
        /// seconds, the next only minutes and seconds, as in 1h 5m 3s against 4m 10s.
        /// </summary>
        public string timeFormatNoTextHours = "<color=#009EC8FF>{0}</color><size=90%>h <color=#009EC8FF>{1}</color><size=90%>m</size> <color=#009EC8FF>{2}</color><size=90%>s</size>";
        public string timeFormatNoText = "<color=#009EC8FF>{0}</color><size=90%>m</size> <color=#009EC8FF>{1}</color><size=90%>s</size>";
      
        /// <summary>
        /// Only the countdown coroutines use this builder, and each label clears it to length zero
        /// first, so a tick each second needs no new builder.
        /// </summary>
        private readonly StringBuilder _stringBuilder = new StringBuilder();
        /// <summary>
        /// One cached wait of one scaled second, yielded on every countdown tick; because it is
        /// scaled, it slows or stops with Time.timeScale.
        /// </summary>
        private readonly WaitForSeconds _timerUpdateStep = new WaitForSeconds(1f);

        /// <summary>
        /// Write-only: it stores the pack and calls UpdateView, which ends by calling UpdatePrice,
        /// so one assignment rebuilds the name, icon and price.
        /// </summary>
        public BankCardsDef Def
        {
            set
            {
                _def = value;
                UpdateView();
            }
        }

        /// <summary>
        /// base.Awake injects the services and subscribes UpdatePrice to product loading. The
        /// premium cooldown type is then fixed before UpdateView, ShowRewardMessage or the cooldown
        /// checks read it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _moneyType = FreeStuffModule.CooldownTypes.Premium;
            ContainerHolder.Container.BuildUp(this);
        }

        protected override void UpdatePrice()
        {
            // Returns early until both a pack and a Price label exist. It runs from UpdateView and
            // again whenever the purchaser reports loaded products.
            if (_def == null || Price == null)
            {
                return;
            }

            // The button is looked up here rather than in Awake, so _btn stays null until the
            // first call that gets past the guard.
            _btn = GetComponent<Button>();

            IsFree = IsItemFree();
            if (IsFree)
            {
                SetupFreeItem();
            }
            else
            {
                SetupPaidItem();
            }
        }

        /// <summary>
        /// The id is split on underscores and only the last part counts, compared case-sensitively.
        /// "gems_100_free" gives "free" and true, "gems_100" gives "100" and false, and an id with
        /// no underscore is compared whole.
        /// </summary>
        protected virtual bool IsItemFree()
        {
            var strings = _def.Id.Split('_');
            var typeText = strings[strings.Length - 1];
            return typeText.Equals("free");
        }

        protected virtual void SetupPaidItem()
        {
            ContainerHolder.Container.BuildUp(this);
            // The price string is split on spaces and its first two parts are shown. "4.99 USD"
            // shows the coloured amount followed by "USD"; a string with no space shows N/A.
            var strings = _purchaser.GetPriceString(_def.Id, 1).Split(' ');

            Price.text = strings.Length < 2
                ? "N/A"
                : string.Format("<color=#74E3E8FF>{0}</color> {1}", strings[0],strings[1]);
            // UpdatePrice runs again on every product load, so the listener is taken off before it
            // is added: one tap buys once.
            _btn.onClick.RemoveListener(OnClickBuy);
            _btn.onClick.AddListener(OnClickBuy);
            // A paid item has no cooldown, so its overlay is hidden.
            _blocker.SetActiveFast(false);
        }

        private void SetupFreeItem()
        {
            ContainerHolder.Container.BuildUp(this);
            // CheckCooldowns sets the first label and the blocker state. The button always goes to
            // OnClickFree, which picks the daily or the ad reward at tap time.
            CheckCooldowns();
            _btn.onClick.RemoveListener(OnClickFree);
            _btn.onClick.AddListener(OnClickFree);
        }
        
        /// <summary>
        /// Runs on a locale change and relabels only text that is not a running countdown: the free
        /// label when the daily reward is open, the ad label when only the ad is open. When both
        /// are on cooldown, the ad countdown owns Price and nothing is written here.
        /// </summary>
        protected override void UpdateFreeLabels()
        {
            if (!IsFree)
            {
                return;
            }

            if (!_freeStuffModule.IsOnDailyCooldown(_moneyType, _sharedTime.Now))
            {
                Price.text = string.Format("<color=#74E3E8FF>{0}</color>", Localization.Get("free"));
                return;
            }

            if (!_freeStuffModule.IsOnAdsCooldown(_moneyType, _sharedTime.Now))
            {
                Price.text = string.Format("<color=#74E3E8FF>{0}</color> <sprite=\"freeStaff\" name=\"TV-Icon\">",
                    Localization.Get("WhatchAd"));
            }
        }

        /// <summary>
        /// Three outcomes. Daily reward open: free label, item unblocked. Daily used but ad open:
        /// the daily countdown starts, the ad label shows and the item stays unblocked. Both used:
        /// both countdowns start and the item is blocked until a countdown ends.
        /// </summary>
        private void CheckCooldowns()
        {
            if (!_freeStuffModule.IsOnDailyCooldown(_moneyType, _sharedTime.Now))
            {
                Price.text = string.Format("<color=#74E3E8FF>{0}</color>", Localization.Get("free"));
                _blocker.SetActiveFast(false);
                return;
            }

            _dailyCooldown = RestartOnProvider(_dailyCooldown, DailyCooldownCoroutine());

            if (!_freeStuffModule.IsOnAdsCooldown(_moneyType, _sharedTime.Now))
            {
                Price.text = string.Format("<color=#74E3E8FF>{0}</color> <sprite=\"freeStaff\" name=\"TV-Icon\">",
                    Localization.Get("WhatchAd"));
                _blocker.SetActiveFast(false);
                return;
            }

            _adsCooldown = RestartOnProvider(_adsCooldown, AdsCooldownCoroutine());
            _blocker.SetActiveFast(true);
        }

        private void ShowRewardMessage()
        {
            var message = _gui.Show<QuestRewardPopupScreen>(GuiScreenType.QuestRewardPopupScreen, false);

            // Premium pays out "real" money; any other type pays out "ingame".
            var moneyType = _moneyType != FreeStuffModule.CooldownTypes.Premium ? "ingame" : "real";

            // The popup shows base plus bonus: Amount 100 and FreeAmount 20 report 120.
            message.SetRewards(moneyType, _def.Amount + _def.FreeAmount);
        }

        protected override void UpdateView()
        {
            if (_def == null)
            {
                return;
            }

            // StringCache.builder is shared, so it is emptied before this label is built.
            StringCache.builder.Length = 0;

            // The sprite name follows the cooldown type: money_hard for Premium, money_soft
            // otherwise.
            var typeString = _moneyType != FreeStuffModule.CooldownTypes.Premium ? "money_soft" : "money_hard";
            // A bonus gets its own indented second line: Amount 100 with FreeAmount 20 renders the
            // sprite and 100, then +20 below it.
            if (_def.FreeAmount > 0)
            {
                StringCache.builder.ConcatFormat("<sprite name={0}>{1}\n<indent=50%><voffset=-0.5mem><size=40><color=#FCCA4AFF><b>+{2}", typeString, _def.Amount, _def.FreeAmount);
            }
            else
            {
                StringCache.builder.ConcatFormat("<sprite name={0}>{1}", typeString, _def.Amount);
            }
            
            Name.SetText(StringCache.builder);
            Icon.sprite = _spritesDatabase.GetSprite(_def.Icon);
            // The price also depends on the new pack, so it is refreshed last.
            UpdatePrice();
        }
        
        /// <summary>
        /// Starts the store purchase and logs the click with the screen the shop was opened from
        /// and the player's session count. The guard drops taps on a non-clickable tile or one
        /// without a Price label.
        /// </summary>
        public override void OnClickBuy()
        {
            if (!_clickable || Price == null)
            {
                return;
            }
            
            _purchaser.BuyProductID(_def.Id);
            GameStatistics.OnShopItemClick(_def.Id, PremiumShopScreen.CameFrom, _gameStatisticsModule.GetTotalSessions());
        }
        
        /// <summary>
        /// The daily reward is tried first, and the click moves on to the rewarded ad only when the
        /// daily reward is already used. Each try checks its own cooldown, so a tap while both are
        /// used does nothing.
        /// </summary>
        public void OnClickFree()
        {
            if (!_clickable)
            {
                return;
            }
            
            if(TryReceiveDailyReward())
                return;

            TryReceiveAdsReward();
        }

        private bool TryReceiveDailyReward()
        {
            if (_freeStuffModule.IsOnDailyCooldown(_moneyType, _sharedTime.Now))
            {
                // The ad path below runs on the same click; the item is blocked once the ad's
                // reward is given.
                return false;
            }

            // The cooldown type picks the hard or the soft daily command; the pack id is passed
            // along.
            if (_moneyType == FreeStuffModule.CooldownTypes.Premium)
            {
                SharedLogicCommand.FreeStuffModule.GiveDailyHardToPlayer(_def.Id);
            }
            else
            {
                SharedLogicCommand.FreeStuffModule.GiveDailySoftToPlayer(_def.Id);
            }
            
            // Labels and the blocker are recomputed for the claimed state before the popup opens.
            CheckCooldowns();
            ShowRewardMessage();

            // RestartOnProvider stops any daily countdown CheckCooldowns started, so only one
            // daily countdown keeps running.
            _dailyCooldown = RestartOnProvider(_dailyCooldown, DailyCooldownCoroutine());
            return true;
        }

        /// <summary>
        /// Returns true as soon as the ad is requested, not when it is watched. The reward, the
        /// cooldown and the popup follow only when AdsManager invokes the callback.
        /// </summary>
        private bool TryReceiveAdsReward()
        {
            if (_freeStuffModule.IsOnAdsCooldown(_moneyType, _sharedTime.Now))
            {
                return false;
            }
            _ads.ShowAd(()=>
            {
                if (_moneyType == FreeStuffModule.CooldownTypes.Premium)
                {
                    SharedLogicCommand.FreeStuffModule.GiveAdsHardToPlayer(_def.Id);
                }
                else
                {
                    SharedLogicCommand.FreeStuffModule.GiveAdsSoftToPlayer(_def.Id);
                }
                ReceiveAdsItem();
            }, "rewardedVideo");
            return true;
        }

        /// <summary>
        /// Runs after a rewarded ad pays out. The ad countdown starts and the item stays blocked
        /// until it ends; then the popup opens and the view is logged under the top screen's name.
        /// </summary>
        private void ReceiveAdsItem()
        {
            _adsCooldown = RestartOnProvider(_adsCooldown, AdsCooldownCoroutine());
            _blocker.SetActiveFast(true);
            ShowRewardMessage();
            
            GameStatistics.OnVideoWatched(_gui.TopScreen.name, "FreeMoney", _def.Id);
        }

        /// <summary>
        /// Each second this reads the remaining ad wait and rewrites Price, using the hour format
        /// when Hours is above zero. If the wait is already zero on entry, the loop is skipped and
        /// the closing label is written at once.
        /// </summary>
        private IEnumerator AdsCooldownCoroutine()
        {
            _timeLeft = _freeStuffModule.RemainingToOpenTime(_moneyType, _sharedTime.Now);
            while (_timeLeft.TotalSeconds > 0)
            {
                _timeLeft = _freeStuffModule.RemainingToOpenTime(_moneyType, _sharedTime.Now);
                _stringBuilder.Length = 0;

                if (_timeLeft.Hours > 0)
                {
                    _stringBuilder.ConcatFormat(timeFormatNoTextHours, _timeLeft.Hours, _timeLeft.Minutes, _timeLeft.Seconds);
                }
                else
                {
                    _stringBuilder.ConcatFormat(timeFormatNoText, _timeLeft.Minutes, _timeLeft.Seconds);
                }

                Price.SetText(_stringBuilder);

                yield return _timerUpdateStep;
            }

            _stringBuilder.Length = 0;
            // Ad cooldown is over, so the item can be claimed again: the ad label while the daily
            // reward is still used up, otherwise the free label.
            if (_freeStuffModule.IsOnDailyCooldown(_moneyType, _sharedTime.Now))
            {
                _stringBuilder.ConcatFormat("<color=#74E3E8FF>{0}</color> <sprite=\"freeStaff\" name=\"TV-Icon\">", Localization.Get("WhatchAd"));
            }
            else
            {
                _stringBuilder.ConcatFormat("<color=#74E3E8FF>{0}</color>", Localization.Get("free"));
            }

            Price.SetText(_stringBuilder);
            _blocker.SetActiveFast(false);
        }

        /// <summary>
        /// Waits until the player's day ends, then reopens the daily reward.
        /// </summary>
        private IEnumerator DailyCooldownCoroutine()
        {
            // TimeUntilDayEnds is read as ticks, at 10,000,000 per second, so 36,000,000,000 ticks
            // wait one hour. WaitForSecondsRealtime keeps counting even when Time.timeScale is
            // zero.
            _timeLeft = TimeSpan.FromTicks(_playerIdentity.TimeUntilDayEnds);
            yield return new WaitForSecondsRealtime((float) _timeLeft.TotalSeconds);

            _stringBuilder.Length = 0;
            _stringBuilder.ConcatFormat("<color=#74E3E8FF>{0}</color>", Localization.Get("free"));
            Price.SetText(_stringBuilder);
            _blocker.SetActiveFast(false);

            // Also stops any ad countdown started by this component, so it does not write over
            // the free label.
            StopOnProvider(_adsCooldown);
        }

        protected override void OnDestroy()
        {
            // The countdowns started through _updateProvider are stopped by base.OnDestroy.
            base.OnDestroy();
            // StopAllCoroutines covers only coroutines started on this component itself, not those
            // on the update provider.
            StopAllCoroutines();
        }
    }
}
