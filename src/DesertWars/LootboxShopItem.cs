/*
 * Shows one chest offer in the premium shop, either as a paid chest or as a free one. Assigning
 * Def runs UpdateView, which fills the name and description and then calls UpdatePrice with the
 * stored index. A paid chest gets an icon and a hard-currency price, and buying goes through a
 * confirm dialog and then the shared-logic purchase. A free chest offers the daily chest first and
 * the ad chest second. Countdown coroutines on the update provider share _timeLeft,
 * _stringBuilder, the Price label and _blocker, and their handles are kept in _dailyCooldown and
 * _adsCooldown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using TMPro;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class LootboxShopItem : PremiumShopItemBase
    {
        /// <summary>
        /// These dependencies are set by ContainerHolder.Container.BuildUp in Awake and are
        /// unusable before it runs.
        /// </summary>
        [Dependency] private LocalizationData _loc;
        [Dependency] private ChestAnimator _chestAnimator;
        [Dependency] private LootboxProbability _lootboxProbability;

        [SerializeField] private TMP_Text Description;
        /// <summary>
        /// When set, UpdatePrice takes the daily/ad flow and never sets the icon or the
        /// hard-currency price.
        /// </summary>
        [SerializeField] private bool _isFree;

        /// <summary>
        /// The format takes hours, minutes and seconds in that order. Because the field is public,
        /// Unity serializes it, so a value saved on the object replaces the constructor default.
        /// </summary>
        public string timeFormatNoTextHours;
        public string timeFormatNoText;

        /// <summary>
        /// This builder is used only by the countdown coroutines, which keeps their text apart from
        /// the shared StringCache.builder used elsewhere.
        /// </summary>
        private readonly StringBuilder _stringBuilder;
        /// <summary>
        /// A single WaitForSeconds instance is reused on every countdown tick instead of allocating
        /// a new one each second.
        /// </summary>
        private readonly WaitForSeconds _timerUpdateStep;

        /// <summary>
        /// The `new` modifier hides the base field, so base-class code that reads its own _def
        /// never sees the chest assigned here.
        /// </summary>
        private new ChestDef _def;
        /// <summary>
        /// Holds the last index passed to UpdatePrice, so UpdateView can reuse it when Def changes
        /// later. It is 0 until then.
        /// </summary>
        private int _index;

        public LootboxShopItem()
        {
            _stringBuilder = new StringBuilder();
            _timerUpdateStep = new WaitForSeconds(1f);
            timeFormatNoTextHours = "<color=#009EC8FF>{0}</color><size=90%>h <color=#009EC8FF>{1}</color><size=90%>m</size> <color=#009EC8FF>{2}</color><size=90%>s</size>";
            timeFormatNoText = "<color=#009EC8FF>{0}</color><size=90%>m</size> <color=#009EC8FF>{1}</color><size=90%>s</size>";
        }

        /// <summary>
        /// The property is write-only. If UpdatePrice(3) runs before Def is assigned, it returns
        /// early on the null _def but keeps 3, and the setter then shows the price for index 3.
        /// </summary>
        public ChestDef Def
        {
            set
            {
                _def = value;
                UpdateView();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // BuildUp must come first because _playerIdentity is injected.
            ContainerHolder.Container.BuildUp(this);
            _timeLeft = TimeSpan.FromTicks(_playerIdentity.TimeUntilDayEnds);
        }

        protected override void UpdateView()
        {
            if (_def == null)
            {
                return;
            }

            // StringCache.builder is shared, so it is cleared before each use.
            StringCache.builder.Length = 0;
            StringCache.builder.Append(_loc.Get(_def.Name));
            Name.SetText(StringCache.builder);

            StringCache.builder.Length = 0;
            // The description is looked up under the name key with "_description" appended.
            StringCache.builder.Append(_loc.Get(_def.Name + "_description"));
            Description.SetText(StringCache.builder);

            UpdatePrice(_index);
        }

        public void UpdatePrice(int index)
        {
            // The index is stored before the null checks so that it survives an early return.
            _index = index;

            if (_def == null || Price == null)
            {
                return;
            }

            if (_isFree)
            {
                IsFree = true;
                // Free chests keep their current icon, and CheckCooldowns decides both the label
                // and the blocker.
                CheckCooldowns();
                return;
            }
            
            // The sprite name is the prefix followed by the decimal index: 2 gives "chest_02" and
            // 10 gives "chest_010".
            Icon.sprite = _spritesDatabase.GetSprite("chest_0" + index);

            IsFree = false;
            StringCache.builder.Length = 0;
            Price.text = StringCache.builder.ConcatFormat("<color=#74E3E8FF>{0}</color> <sprite name=\"money_hard\">", _def.ImmediatelyOpenCost).ToString();
            _blocker.SetActiveFast(false);


        }
        
        /// <summary>
        /// Statistics are logged on every click that passes the guards, even if the dialog is later
        /// cancelled. The purchase runs only inside the confirm callback.
        /// </summary>
        public void OnClickBuy()
        {
            if (!_clickable)
                return;
            if (Price == null)
                return;
            GameStatistics.OnShopItemClick(_def.Id, PremiumShopScreen.CameFrom, _gameStatisticsModule.GetTotalSessions());
            _dialogUtils.ConfirmIngamePurchase(_loc.Get(_def.Name), Price.text, () =>
            {
                var list = SharedLogicCommand.DesertWarsChestModule.BuyChestByTag(_def.Tag);
                // A null list means the purchase was not made, so no chest animation plays.
                if (list == null)
                    return;
                // The chest rarity number is cast directly to ChestType.
                _chestAnimator.ShowChest((ChestType)_def.ChestRarity, _def, list);
            });
        }

        public void OnClickInfo()
        {
            _lootboxProbability.ShowInfo(_def.Tag, _def.Name);
        }


        #region FREE

            /// <summary>
            /// The daily chest is tried first and the ad path runs only if it is not granted. The
            /// return value of TryReceiveAdsReward is ignored here.
            /// </summary>
            public void OnClickFree()
            {
                if (!_clickable)
                    return;
                
                if (TryReceiveDailyReward())
                    return;
                
                TryReceiveAdsReward();
            }

            /// <summary>
            /// The label is changed only while one of the two chests is available. When both are on
            /// cooldown, the running countdown keeps control of the text.
            /// </summary>
            protected override void UpdateFreeLabels()
            {
                if (!IsFree)
                    return;

                if (!_freeStuffModule.IsOnDailyCooldown(FreeStuffModule.CooldownTypes.Chest,_sharedTime.Now))
                {
                        StringCache.builder.Length = 0;
                        Price.SetText(StringCache.builder.ConcatFormat("<color=#74E3E8FF>{0}</color>", _loc.Get("free")));
                }
                else if (!_freeStuffModule.IsOnAdsCooldown(FreeStuffModule.CooldownTypes.Chest,_sharedTime.Now))
                {
                        StringCache.builder.Length = 0;
                        Price.SetText(StringCache.builder.ConcatFormat("<color=#74E3E8FF>{0}</color> <sprite=\"freeStaff\" name=\"TV-Icon\">", _loc.Get("WhatchAd")));      
                }
            }

            /// <summary>
            /// With the daily chest available, the label reads free and the blocker is lowered.
            /// Otherwise the daily countdown restarts and the ad state decides the rest: if the ad
            /// is available, the label shows the ad prompt and the blocker is lowered; if not, the
            /// ad countdown restarts and the blocker is raised.
            /// </summary>
            void CheckCooldowns()
            {
                if (!_freeStuffModule.IsOnDailyCooldown(FreeStuffModule.CooldownTypes.Chest,_sharedTime.Now))
                {
                    StringCache.builder.Length = 0;
                    Price.SetText(StringCache.builder.ConcatFormat("<color=#74E3E8FF>{0}</color>", _loc.Get("free")));
                    _blocker.SetActiveFast(false);
                }
                else
                {
                    // RestartOnProvider takes the previous handle, and its result replaces the
                    // stored one.
                    _dailyCooldown = RestartOnProvider(_dailyCooldown, DailyCooldownCoroutine());
                
                    if (!_freeStuffModule.IsOnAdsCooldown(FreeStuffModule.CooldownTypes.Chest,_sharedTime.Now))
                    {
                        StringCache.builder.Length = 0;
                        Price.SetText(StringCache.builder.ConcatFormat("<color=#74E3E8FF>{0}</color> <sprite=\"freeStaff\" name=\"TV-Icon\">", _loc.Get("WhatchAd")));
                        _blocker.SetActiveFast(false);
                    }
                    else
                    {
                        _adsCooldown = RestartOnProvider(_adsCooldown, AdsCooldownCoroutine());
                        _blocker.SetActiveFast(true);
                    } 
                }
            }
        
            private bool TryReceiveAdsReward()
            {
                if (_freeStuffModule.IsOnAdsCooldown(FreeStuffModule.CooldownTypes.Chest,_sharedTime.Now))
                {
                    _blocker.SetActiveFast(true);
                    return false;
                }

                // ReceiveAdsChest runs as the callback of the ad.
                _ads.ShowAd(ReceiveAdsChest, "rewardedVideo");
                return true;
            }

            void ReceiveAdsChest()
            {
                // A null list means no chest was given, so the cooldown and blocker stay as they
                // were.
                List<ChestsRewardDef> list = SharedLogicCommand.FreeStuffModule.GiveAdsChestToPlayer(_def.Tag);
                if (list == null)
                    return;
                
                _chestAnimator.ShowChest(ChestType.Ad, _def, list);
                _adsCooldown = RestartOnProvider(_adsCooldown, AdsCooldownCoroutine());
                _blocker.SetActiveFast(true);
                GameStatistics.OnVideoWatched("PremiumShopScreen","FreeChest", _def.Tag);
            }

            private bool TryReceiveDailyReward()
            {
                // The grant is attempted without a cooldown check first, so a null result is what
                // marks the daily chest as unavailable.
                List<ChestsRewardDef> list = SharedLogicCommand.FreeStuffModule.GiveDailyChestToPlayer(_def.Tag);
                // On failure the blocker is left to the ad path, which raises it only when the ad
                // is used up too or once its chest is given.
                if (list == null)
                    return false;
                
                _blocker.SetActiveFast(true);
                _chestAnimator.ShowChest(ChestType.Ad, _def, list);
                // CheckCooldowns can lower the blocker raised above again when a chest is still
                // available.
                CheckCooldowns();
                _dailyCooldown = RestartOnProvider(_dailyCooldown, DailyCooldownCoroutine());
                return true;
            }

            /// <summary>
            /// Remaining time is read again each second, with the format picked by Hours. For 1h 5m
            /// 3s it prints 1, 5, 3 in the hour format; for 0h 4m 10s it prints 4, 10.
            /// </summary>
            private IEnumerator AdsCooldownCoroutine()
            {
                var type = FreeStuffModule.CooldownTypes.Chest;

                _timeLeft = _freeStuffModule.RemainingToOpenTime(type,_sharedTime.Now);

                // The first check uses the value read just above, so if no time is left the label
                // is set at once without a countdown.
                while (_timeLeft.TotalSeconds > 0)
                {
                    _timeLeft = _freeStuffModule.RemainingToOpenTime(type,_sharedTime.Now);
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

                    // WaitForSeconds uses scaled time, so ticks follow Time.timeScale.
                    yield return _timerUpdateStep;
                }

                _stringBuilder.Length = 0;
                // Once the ad cooldown ends, the chest can be taken again: the ad prompt if the
                // daily chest is still on cooldown, otherwise the free label.
                if (_freeStuffModule.IsOnDailyCooldown(FreeStuffModule.CooldownTypes.Chest,_sharedTime.Now))
                {
                    _stringBuilder.ConcatFormat("<color=#74E3E8FF>{0}</color> <sprite=\"freeStaff\" name=\"TV-Icon\">", _loc.Get("WhatchAd"));
                }
                else
                {
                    _stringBuilder.ConcatFormat("<color=#74E3E8FF>{0}</color>", _loc.Get("free"));
                }
                Price.SetText(_stringBuilder);
                _blocker.SetActiveFast(false);
            }

            /// <summary>
            /// There is no visible countdown here, only a single wait until the day ends.
            /// </summary>
            private IEnumerator DailyCooldownCoroutine()
            {
                _timeLeft = TimeSpan.FromTicks(_playerIdentity.TimeUntilDayEnds);
                // WaitForSecondsRealtime ignores timeScale. For example, three hours left gives a
                // wait of 10800 seconds.
                yield return new WaitForSecondsRealtime((float) _timeLeft.TotalSeconds);

                _stringBuilder.Length = 0;
                _stringBuilder.ConcatFormat("<color=#74E3E8FF>{0}</color>", _loc.Get("free"));
                Price.SetText(_stringBuilder);
                _blocker.SetActiveFast(false);
                // This stops a running ad countdown, so it does not write over the free label.
                StopOnProvider(_adsCooldown);
            }
            
            protected override void OnDestroy()
            {
                // base.OnDestroy stops the countdowns running on the update provider.
                base.OnDestroy();
                // StopAllCoroutines stops only coroutines started on this component itself.
                StopAllCoroutines();
            }

            #endregion
    }
}
