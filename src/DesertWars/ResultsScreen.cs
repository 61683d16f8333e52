/*
 * Builds and animates the results panel shown after a battle. Each time it is enabled it reads the
 * stored battle result and the active car, fills in the car, weapon, stat and revenue texts, and
 * starts coroutines that reveal earned stars, reward objects, premium-chest stars and the
 * king-chest counter one after another. Timing comes from shared delay fields: SetActive and
 * Enable push them forward by 0.4 s when started with an active target, so each later reveal waits
 * behind the earlier ones. Update keeps the experience counter and king-chest cooldown text
 * current, premium purchase events refresh the premium layout and grant the bonus, and Close hides
 * the screen and clears the stored result.
 */
using System.Collections;
using System.Globalization;
using DarkTonic.MasterAudio;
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
  public partial class ResultsScreen : MonoBehaviour
  {
    [SerializeField] private GameObject _victoryStar;
    [SerializeField] private GameObject _fragsStar;
    [SerializeField] private GameObject _pickupsStar;
    [SerializeField] private GameObject _mvpStar;
    [SerializeField] private GameObject _crate;
    [SerializeField] private GameObject _premiumDefaultCrateGo;
    [SerializeField] private GameObject _premiumCrateGo;
    [SerializeField] private GameObject _premiumIngameGo;
    [SerializeField] private GameObject _premiumRealGo;
    [SerializeField] private GameObject _ingameRewardGo;
    [SerializeField] private GameObject _premiumChestMoneyGo;
    [SerializeField] private GameObject _premiumAdsCrateGo;
    [SerializeField] private GameObject _chestMoneyGo;
    [SerializeField] private GameObject _isCubeMode;
    [SerializeField] private GameObject _victory;
    [SerializeField] private GameObject _defeat;
    [SerializeField] private GameObject _pickups;
    [SerializeField] private GameObject _mvp;
    [SerializeField] private GameObject _cooldownBlocker;
    [SerializeField] private GameObject _getPremiumButton;
    [SerializeField] private GameObject _maskUnderline;
    [SerializeField] private GameObject _maskUnderline_forPremBlock;
    [SerializeField] private Button _kingChestButton;
    [SerializeField] private Button _receiveButton;
    [SerializeField] private Button _receiveWithPremiumButton;
    [SerializeField] private TMP_Text _carName;
    [SerializeField] private TMP_Text _weaponName;
    [SerializeField] private TMP_Text _upgrade;
    [SerializeField] private TMP_Text _upgradeText;
    [SerializeField] private TMP_Text _deaths;
    [SerializeField] private TMP_Text _kills;
    [SerializeField] private TMP_Text _barrels;
    [SerializeField] private TMP_Text _ingame;
    [SerializeField] private TMP_Text _ingamePremium;
    [SerializeField] private TMP_Text _realPremium;
    [SerializeField] private TMP_Text _chestMoney;
    [SerializeField] private TMP_Text _chestMoneyPremium;
    [SerializeField] private TMP_Text _victoryCount;
    [SerializeField] private TMP_Text _adsBtnText;
    [SerializeField] private TMP_Text _premiumAdsBtnText;
    [SerializeField] private TMP_Text _expTxt;
    [SerializeField] private TMP_Text _earnedExpTxt;
    [SerializeField] private TMP_Text _cooldownText;
    [SerializeField] private TextMeshProUGUI _kingChestCounter;
    [SerializeField] private Image _icon;
    [SerializeField] private Image _kingChestIcon;
    [SerializeField] private Image _lastExpSld;
    [SerializeField] private Image _earnedExpSld;
    [SerializeField] private Image[] _premiumStars;
    [SerializeField] private TweenAnimation _kingStarTween;
    [SerializeField] private TweenAnimation _kingChestTween;
    [SerializeField] private TweenAnimation[] _premiumStarsTweens;
    [SerializeField] private Color _kingChestActiveColor;
    [SerializeField] private CanvasGroup _premiumGroup;
    [SerializeField] private CanvasGroup _noPremiumGroup;
    [SerializeField] private float _transparentCanvasGroupAlpha;
    [SerializeField] private Behaviour _maskBG;
    [SerializeField] private Behaviour _maskBG_forPremBlock;
    [SerializeField] private Behaviour _maskPremium;
    [SerializeField] private Behaviour _maskPremium_forPremBlock;
    [SerializeField] private Slider _kingChestSlider;

    [Inject] private PremiumModule _premiumModule;
    [Inject] private PlayerIdentity _playerIdentity;
    [Inject] private GameStatisticsModule _stats;
    [Inject] private LordaraLib.ClientConfig.Config _config;
    [Inject] private AdsManager _ads;
    [Inject] private BattleResultsModule _battleResultsModule;
    [Inject] private CarsModule _carsModule;
    [Inject] private DefinitionsContainer _definitionsContainer;
    [Inject] private LocalizationData _localizationData;
    [Inject] private Rarity _rarity;
    [Inject] private SpritesDatabase _spritesDatabase;
    [Inject] private SharedTime _sharedTime;
    [Inject] private KingChestModule _kingChestModule;
    [Inject] private ExperienceModule _experienceModule;
    [Inject] private Gui _gui;
    [Inject] private Purchaser _purchaser;

    /// <summary>
    /// Battle result captured in OnEnable; ShowGainedExp reads its Victory flag again.
    /// </summary>
    private S.BattleResult result;
    private readonly System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder();
    /// <summary>
    /// Reveal timeline: each coroutine takes the current value when it is started, and SetActive
    /// and Enable push these forward as they start; _premDelay is also reassigned in OnEnable so
    /// the premium column starts from its own point.
    /// </summary>
    private float _delay;
    private float _premDelay;
    private float _starsDelay;
    /// <summary>
    /// Number shown in the earned-experience text. ShowGainedExp tweens it from the pre-battle
    /// total to the current total, and Update prints it.
    /// </summary>
    private int expAmount;

    /// <summary>
    /// Injects dependencies before anything uses them and hides every reward object, so the
    /// coroutines in OnEnable can reveal them. The cube-mode marker is shown only in GrabPoints.
    /// </summary>
    private void Awake()
    {
      ContainerHolder.Container.BuildUp(this);
      _premiumModule.OnBuyPremium.Subscribe(OnBuyPremium);
      _victoryStar.SetActive(false);
      _fragsStar.SetActive(false);
      _pickupsStar.SetActive(false);
      _mvpStar.SetActive(false);
      _premiumCrateGo.SetActive(false);
      _premiumIngameGo.SetActive(false);
      _premiumRealGo.SetActive(false);
      _ingameRewardGo.SetActive(false);
      _premiumChestMoneyGo.SetActive(false);
      _premiumAdsCrateGo.SetActive(false);
      _chestMoneyGo.SetActive(false);
      _crate.SetActive(false);
      _premiumDefaultCrateGo.SetActive(false);
      _kingChestButton.onClick.AddListener(OnKingChestClick);
      _isCubeMode.SetActiveFast(GameModePicker.GameMode == GameMode.GrabPoints);
    }

    private void OnDestroy()
    {
      _premiumModule.OnBuyPremium.Unsubscribe(OnBuyPremium);
      _kingChestButton.onClick.RemoveListener(OnKingChestClick);
    }

    private void OnEnable()
    {
      // Forced ads only apply to players flagged to see ads who have played at least the
      // configured number of matches.
      if (_playerIdentity.ShouldShowAds && _stats.GetTotalMatches() >= _config.MatchesUntilForcedAds)
      {
        _ads.ShowForcedAdOrIncrementCounter();
      }

      result = _battleResultsModule.Results;

      var car = _carsModule.ActiveCarClone;
      var carDef = _definitionsContainer.Defs.CarDefDict[car.CarId];
      var carUpgradeDef = _definitionsContainer.Defs.CarUpgradeDefDict[car.UpgradeId];
      var weaponDef = _definitionsContainer.Defs.WeaponDefDict[car.MainWeaponId];
      var weaponUpgradeDef = _definitionsContainer.Defs.WeaponUpgradeDefDict[car.MainWeaponUpgradeId];

      _carName.text = _localizationData.Get(carDef.Name);
      _carName.color = _rarity.GetRarity(carDef.Rarity).Color;
      _upgrade.text = (carUpgradeDef.Level + 1).ToString();
      _upgradeText.text = $"{weaponUpgradeDef.Level + 1}";
      _weaponName.text = _localizationData.Get(weaponDef.Name);
      _weaponName.color = _rarity.GetRarity(weaponDef.Rarity).Color;
      _icon.gameObject.SetActiveFast(true);
      _icon.sprite = _spritesDatabase.GetSprite(carDef.Icon);

      _deaths.text = result.Deaths.ToString(CultureInfo.InvariantCulture);
      _kills.text = result.Destroyed.ToString(CultureInfo.InvariantCulture);
      _barrels.text = result.Collected.ToString(CultureInfo.InvariantCulture);
      _ingame.text = _battleResultsModule.GetBattleRevenueIngame().ToStringFast();
      _ingamePremium.text = _battleResultsModule.GetBattleRevenueIngame(true).ToStringFast();
      _realPremium.text = _battleResultsModule.GetBattleRevenueReal().ToStringFast();
      _chestMoney.text = _battleResultsModule.GetBattleChestMoneyReward().ToStringFast();
      _chestMoneyPremium.text = _battleResultsModule.GetBattleChestMoneyReward(true).ToStringFast();

      // The shared builder is cleared before reuse; one build gives both ad buttons the same
      // localized label.
      _stringBuilder.Length = 0;
      _stringBuilder.Append(_localizationData.Get("QuestCollect"));
      _adsBtnText.SetText(_stringBuilder);
      _premiumAdsBtnText.SetText(_stringBuilder);

      _victory.SetActiveFast(result.Victory);
      _defeat.SetActiveFast(!result.Victory);

      // OnDisable removes these listeners, so showing the screen again does not stack Close
      // handlers.
      _receiveButton.onClick.AddListener(Close);
      _receiveWithPremiumButton.onClick.AddListener(Close);

      // Counts this battle's stars, one per flag, from 0 to 4. The module's Stars already include
      // them, so curCount is the count before the battle.
      var starsForChest = 0;
      if (result.Victory)
      {
        starsForChest++;
      }
      if (result.MostKills)
      {
        starsForChest++;
      }
      if (result.MostPickups)
      {
        starsForChest++;
      }
      if (result.MVP)
      {
        starsForChest++;
      }
      var curCount = _kingChestModule.Stars - starsForChest;

      // When the chest is neither cooling down nor full, the counter replays upward one star at a
      // time. Each pass schedules the text for curCount at the current _delay, then Enable pushes
      // _delay forward by 0.4 s. With 2 new stars and _delay at 0, the counter steps up at 0 s and
      // 0.4 s.
      if (!_kingChestModule.IsInCooldown(_sharedTime.Now) && !_kingChestModule.CanOpen())
      {
        for (var i = 0; i < starsForChest; i++)
        {
          curCount++;
          StartCoroutine(SetText(_kingChestCounter, _delay, curCount.ToStringFast()));
          StartCoroutine(Enable(_kingStarTween, _delay, true, true));
        }
      }

      // A full chest shows its total at once instead of counting up.
      if (_kingChestModule.CanOpen())
      {
        _stringBuilder.Length = 0;
        _stringBuilder.ConcatFormat("<color=#74E3E8FF>{0}</color>/{1}", _kingChestModule.Stars, KingChestModule.StarsToOpen);
        _kingChestCounter.SetText(_stringBuilder);
      }

      // Reset so the battle stars start at time zero. Each active star pushes the next one back by
      // 0.4 s; inactive stars don't. For Victory and MostPickups and MVP without MostKills, the
      // delays are 0, 0.4, 0.4 and 0.8, and the chest tween follows at 1.2.
      _delay = 0;
      StartCoroutine(SetActive(_victoryStar, _delay, result.Victory));
      StartCoroutine(SetActive(_fragsStar, _delay, result.MostKills));
      StartCoroutine(SetActive(_pickupsStar, _delay, result.MostPickups));
      StartCoroutine(SetActive(_mvpStar, _delay, result.MVP));
      StartCoroutine(Enable(_kingChestTween, _delay, _kingChestModule.CanOpen()));

      // The normal reward column starts where the star cascade ended. The chest money reveal
      // always advances the timeline; the in-game reward is added only on victory.
      _premDelay = _delay;
      StartCoroutine(SetActive(_chestMoneyGo, _premDelay, true));
      if (result.Victory)
      {
        StartCoroutine(SetActive(_ingameRewardGo, _premDelay, result.Victory));
      }
      var onColor = _rarity.GetRarity(3).Color;

      // Three premium-chest star slots, lit up to starCount.
      var starCount = _battleResultsModule.PremiumChestStars;
      var premDelay = _delay;
      var addedDelay = 0f;
      // All three stars are grayed at once, then each is recolored and pulsed 0.1 s after the
      // previous one. Passing false for incrementDelay keeps them from advancing the shared
      // timeline. The king-chest icon color and the premium crate (shown only at 3 or more stars)
      // follow 0.3 s after the first star.
      for (var i = 0; i < 3; i++)
      {
        _premiumStars[i].color = Color.gray;
        StartCoroutine(SetColor(_premiumStars[i], premDelay, i < starCount, onColor));
        StartCoroutine(Enable(_premiumStarsTweens[i], premDelay, i < starCount, false));
        premDelay += 0.1f;
        addedDelay += 0.1f;
      }
      StartCoroutine(SetColor(_kingChestIcon, premDelay, _kingChestModule.CanOpen(), _kingChestActiveColor));
      StartCoroutine(SetActive(_premiumCrateGo, premDelay, starCount >= 3));

      // The premium column starts 0.15 s after the current _delay, halfway through the
      // premium-star sequence, and its own reveals advance the timeline in turn.
      _premDelay = _delay + addedDelay / 2;
      StartCoroutine(SetActive(_premiumChestMoneyGo, _premDelay, true));
      if (result.Victory)
      {
        StartCoroutine(SetActive(_premiumIngameGo, _premDelay, result.Victory));
        StartCoroutine(SetActive(_premiumRealGo, _premDelay, result.Victory));
      }

      if (_playerIdentity.ShouldShowAds)
      {
        StartCoroutine(SetActive(_premiumAdsCrateGo, _premDelay, true));
      }

      _victoryCount.text = $"{_localizationData.Get("Victory")} {starCount}/3";

      _pickups.SetActive(GameModePicker.GameMode == GameMode.GrabPoints);
      _mvp.SetActive(GameModePicker.GameMode == GameMode.TeamDeathmatch);

      // UpdatePremiumState picks the buttons and masks; ShowGainedExp starts the experience bar
      // animation.
      UpdatePremiumState();

      ShowGainedExp();

      MasterAudio.PlaySound("CreditCalculation");
    }

    /// <summary>
    /// Animates the experience gained this battle. The battle's reward is the victory or defeat
    /// amount from the revenue defs at the current level, and subtracting it from Exp gives the
    /// starting point. Both bars start at the pre-battle fraction. After a 2 s delay, the earned
    /// bar fills to the post-battle fraction while expAmount counts up to Exp, both over 1 s. The
    /// context-menu attribute lets it be rerun from the editor.
    /// </summary>
    [ContextMenu(nameof(ShowGainedExp))]
    public void ShowGainedExp()
    {
      StringCache.builder.Length = 0;

      var lastExpCount = result.Victory
                           ? _definitionsContainer.Defs.BattleRevenueDefs[_experienceModule.Level].VictoryExp
                           : _definitionsContainer.Defs.BattleRevenueDefs[_experienceModule.Level].DefeatExp;

      expAmount = _experienceModule.Exp - lastExpCount;

      // Only the level target is written here; the running number comes from Update.
      StringCache.builder.ConcatFormat(
                                       "/{0}", _experienceModule.NextLevelExp);
      _expTxt.SetText(StringCache.builder);
      
      var saveExp = (float)(_experienceModule.Exp - lastExpCount) / _experienceModule.NextLevelExp;
      var endAmount = (float)_experienceModule.Exp  / _experienceModule.NextLevelExp;

      // A gain under 5% of the level is padded so the bar visibly moves. With Exp 500,
      // NextLevelExp 1000 and a 20 exp reward, the bar goes from 0.48 to 0.50, padded to 0.55.
      if (endAmount - saveExp < 0.05)
      {
        endAmount += 0.05f;
      }
      
      _lastExpSld.fillAmount = saveExp;
      _earnedExpSld.fillAmount = saveExp;

      var seq = DOTween.Sequence();
      seq.Append(DOTween.To(
                 () => _earnedExpSld.fillAmount
               , x => _earnedExpSld.fillAmount = x
               , endAmount
               , 1)
                        .SetDelay(2f));
      // Inserted at time 0 rather than appended, so the count-up runs alongside the bar fill
      // instead of after it.
      seq.Insert(0, DOTween.To(
                 () => expAmount
               , x => expAmount = x
               , _experienceModule.Exp
               , 1).SetDelay(2f));
      seq.Play();
    }

    private void OnDisable()
    {
      _receiveButton.onClick.RemoveAllListeners();
      _receiveWithPremiumButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Every frame the experience text follows expAmount as the tween moves it, and the king-chest
    /// cooldown display is refreshed.
    /// </summary>
    private void Update()
    {
      StringCache.builder.Length = 0;
      StringCache.builder.Append(expAmount);
      _earnedExpTxt.SetText(StringCache.builder);
      UpdateKingChest();
    }

    /// <summary>
    /// An openable chest is opened through the shared logic and its rewards are shown in the chest
    /// popup; otherwise the super-chest popup opens.
    /// </summary>
    private void OnKingChestClick()
    {
      if (_kingChestModule.CanOpen())
      {
        var rewards = SharedLogicCommand.KingChestModule.TryOpenChest();
        var chestScreen = _gui.Show<ChestPopupScreen>(GuiScreenType.Main);
        chestScreen.ShowRewards("chest_crown", rewards);
      }
      else
      {
        _gui.Show<SuperChestPopupScreen>(GuiScreenType.Main);
      }
    }

    /// <summary>
    /// The blocker covers the chest only while it is in cooldown; the countdown text is rebuilt
    /// each frame from the localized template and the module's cooldown.
    /// </summary>
    private void UpdateKingChest()
    {
      _cooldownBlocker.SetActiveFast(_kingChestModule.IsInCooldown(_sharedTime.Now));

      _stringBuilder.Length = 0;
      _stringBuilder.ConcatFormat(_localizationData.Get("NextKingchestInTime"), StringCache.FormatTime(_kingChestModule.cooldown, _localizationData).ToString());
      _cooldownText.SetText(_stringBuilder);
    }

    /// <summary>
    /// The subscription lasts from Awake to OnDestroy, so purchases also arrive while the screen is
    /// hidden. Those are ignored, since Unity cannot start a coroutine on an inactive object.
    /// </summary>
    private void OnBuyPremium()
    {
      if (!gameObject.activeSelf)
      {
        return;
      }
      StartCoroutine(DelayedPremiumBonus());
    }

    /// <summary>
    /// Waits one frame, then refreshes the premium layout and ads crate and asks the shared logic
    /// to grant the premium bonus with the current subscription state.
    /// </summary>
    private IEnumerator DelayedPremiumBonus()
    {
      yield return null;
      UpdatePremiumState();
      _premiumAdsCrateGo.SetActive(_playerIdentity.ShouldShowAds);
      SharedLogicCommand.BattleResultsModule.GivePremiumAccountBonus(_purchaser.IsAnySubscriptionActive());
    }

    private void UpdatePremiumState()
    {
      var isPremium = _purchaser.IsAnySubscriptionActive();
      _getPremiumButton.SetActiveFast(!isPremium);
      _receiveButton.gameObject.SetActiveFast(!isPremium);
      _receiveWithPremiumButton.gameObject.SetActiveFast(isPremium);
      _premiumGroup.alpha = isPremium ? 1f : _transparentCanvasGroupAlpha;
      _noPremiumGroup.alpha = isPremium ? _transparentCanvasGroupAlpha : 1f;
      _maskBG.enabled = isPremium;
      _maskBG_forPremBlock.enabled = !isPremium;
      _maskPremium.enabled = isPremium;
      _maskPremium_forPremBlock.enabled = !isPremium;
      _maskUnderline.SetActiveFast(isPremium);
      _maskUnderline_forPremBlock.SetActiveFast(!isPremium);
    }

    public void BuyPremium()
    {
      _gui.Show<PremiumScreen>(GuiScreenType.Main);
    }

    /// <summary>
    /// Both receive buttons and WatchAds end here. The stored battle result is cleared after the
    /// screen closes.
    /// </summary>
    public void Close()
    {
      _gui.Close(gameObject);
      
      SharedLogicCommand.BattleResultsModule.CleanResult();
    }

    /// <summary>
    /// The timeline is pushed forward when StartCoroutine runs this up to its first yield, before
    /// any waiting, so the caller's next read of _delay already includes it. The wait itself uses
    /// the delay passed in. An inactive target or incrementDelay false leaves the timeline
    /// unchanged.
    /// </summary>
    private IEnumerator SetActive(GameObject obj, float delay, bool isActive, bool incrementDelay = true)
    {
      const float timeDelay = 0.4f;
      if (isActive)
      {
        if (incrementDelay)
        {
          this._delay += timeDelay;
          this._premDelay += timeDelay;
          this._starsDelay += timeDelay;
        }
      }
      yield return new WaitForSeconds(delay);
      obj.SetActive(isActive);
    }

    /// <summary>
    /// Same delay rule as SetActive. The tween turns on after the delay and is forced off 0.35 s
    /// later, so each animation plays as a short pulse.
    /// </summary>
    private IEnumerator Enable(TweenAnimation obj, float delay, bool isActive, bool incrementDelay = true)
    {
      const float timeDelay = 0.4f;
      if (isActive)
      {
        if (incrementDelay)
        {
          this._delay += timeDelay;
          this._premDelay += timeDelay;
          this._starsDelay += timeDelay;
        }
      }
      yield return new WaitForSeconds(delay);
      obj.enabled = isActive;
      yield return new WaitForSeconds(0.35f);
      obj.enabled = false;
    }

    private IEnumerator SetColor(Image image, float delay, bool isOnColor, Color onColor)
    {
      yield return new WaitForSeconds(delay);
      image.color = isOnColor ? onColor : Color.gray;
    }

    /// <summary>
    /// Writes value highlighted over StarsToOpen. The slider is set from the module's current Stars
    /// total rather than from value.
    /// </summary>
    private IEnumerator SetText(TextMeshProUGUI text, float delay, string value)
    {
      yield return new WaitForSeconds(delay);
      _stringBuilder.Length = 0;
      _stringBuilder.ConcatFormat("<color=#74E3E8FF>{0}</color>/{1}", value, KingChestModule.StarsToOpen);
      text.SetText(_stringBuilder);
      _kingChestSlider.value = _kingChestModule.Stars * 1f / KingChestModule.StarsToOpen;
    }

    private void WatchAds()
    {
      Close();
    }
  }
}
