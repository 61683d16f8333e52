/*
 * Drives the top player bar: money, name, level and experience, league and honor points, premium
 * state, shop icon, the chat marker and the back, settings and Escape handling. Awake injects the
 * dependencies, subscribes each refresh method to its module event, wires the buttons and does a
 * first refresh. OnDestroy undoes those subscriptions. Update polls the values that have no event
 * here: the animated experience count, free shop items and the Escape key. ShowGainedExp and
 * Update share _expAmount, so the experience text can count up after an upgrade.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using DG.Tweening;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using S;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace DesertWars
{
	public partial class PlayerStatsOverlay : MonoBehaviour
	{
		[SerializeField] private Button _addMoneyButton;
		[SerializeField] private Button _chatButton;
		[SerializeField] private Button _profileButton;
		[SerializeField] private Button _levelButton;
		[SerializeField] private Button _backButton;
		[SerializeField] private Button _ratingButton;
		[SerializeField] private Button _settingsButton;
		[SerializeField] private Image _shopIcon;
		[SerializeField] private Image _myLeagueIcon;
		[SerializeField] private Image _earnedRatingSld;
		[SerializeField] private Image _lastRatingSld;
		[SerializeField] private Image _lastExpSld;
		[SerializeField] private Image _earnedExpSld;
		[SerializeField] private Sprite _defaultShopSprite;
		[SerializeField] private Sprite _hasFreeSprite;
		[SerializeField] private GameObject _marker;
		[SerializeField] private GameObject _premiumSign;
		[SerializeField] private TMP_Text _earnedExpTxt;
		[SerializeField] private TMP_Text _leagueName;
		[SerializeField] private TMP_Text _earnedRatingTxt;
		[SerializeField] private TMP_Text _ratingTxt;
		[SerializeField] private TMP_Text _levelText;
		[SerializeField] private TMP_Text _expTxt;
		[SerializeField] private TMP_Text _allMoney;
		[SerializeField] private TMP_Text _myLeagueName;
		[SerializeField] private TMP_Text _caption;
		[SerializeField] private DiagonalCutSlider _leagueSlider;
		[SerializeField] private DiagonalCutSlider _coolnessSlider;
		[SerializeField] private Color _defaultColor;
		[SerializeField] private Color _premiumColor;

		[Inject] private PlayerIdentity _playerIdentity;
		[Inject] private PremiumModule _premiumModule;
		[Inject] private MoneyModule _moneyModule;
		[Inject] private ExperienceModule _experienceModule;
		[Inject] private LocalizationData _localizationData;
		[Inject] private CarsModule _carsModule;
		[Inject] private Gui _gui;
		[Inject] private UpgradesModule _upgradesModule;
		[Inject] private DesertWarsLeaderboardModule _desertWarsLeaderboardModule;
		[Inject] private LordaraLib.ChatClient.ChatClientLidgren _chat;
		[Inject] private FreeStuffModule _freeStuffModule;
		[Inject] private SharedTime _sharedTime;
		[Inject] private LordaraLib.SharedLogicClient.TutorialModule _tutorial;
		[Inject] private DefinitionsContainer _defs;
		[Inject] private DesertWarsNotificationsManager _notificationsManager;
		[Inject] private HonorPointsCalculator _honorPointsCalculator;
		[Inject] private WeaponsModule _weaponsModule;
		[Inject] private Purchaser _desertWarsPurchaser;
		[Inject] private LordaraLib.ClientConfig.Config _config;

		/// <summary>
		/// Experience number currently shown. It lags behind the module's value while ShowGainedExp
		/// animates, and Update redraws the text until the two match again.
		/// </summary>
		private int _expAmount;
		/// <summary>
		/// Last free-stuff state applied to the shop icon, so Update swaps the sprite only when
		/// that state flips.
		/// </summary>
		private bool _hasFreeStuff;
		private float _maxCoolness;
		/// <summary>
		/// Held in a field so OnDestroy can pass Unsubscribe the same delegate instance that Awake
		/// subscribed; a new lambda at each site would be a different delegate.
		/// </summary>
		private readonly Action<string> _calculateCoolness;

		public PlayerStatsOverlay()
		{
			// The car id from the event is ignored; coolness is recomputed from the active car.
			_calculateCoolness = carId => CalculateCarCoolness();
		}

		private void Awake()
		{
			// Must run first: it fills the [Inject] fields that every subscription and refresh
			// below reads.
			ContainerHolder.Container.BuildUp(this);
			_playerIdentity.OnPlayerNameChanged.Subscribe(OnPlayerNameUpdate);
			_premiumModule.OnBuyPremium.Subscribe(UpdatePremium);
			_moneyModule.OnIngameChanged.Subscribe(UpdateMoney);
			_moneyModule.OnRealChanged.Subscribe(UpdateMoney);
			_moneyModule.OnChestCoinsChanged.Subscribe(UpdateMoney);
			_experienceModule.OnExperienceChanged.Subscribe(UpdateExp);
			// Experience texts are redrawn on a locale change as well as on experience change.
			_localizationData.OnChangeLocale += UpdateExp;
			_experienceModule.OnLevelUp.Subscribe(LevelUp);
			_carsModule.OnCarChanged.Subscribe(_calculateCoolness);
			_gui.OnChangeScreen += ShowBackButton;
			_upgradesModule.OnUpgradeFinished.Subscribe(ShowGainedExp);
			_addMoneyButton.onClick.AddListener(OpenBankScreen);
			_chatButton.onClick.AddListener(OpenChat);
			_profileButton.onClick.AddListener(OpenProfile);
			_levelButton.onClick.AddListener(OpenProfile);
			_backButton.onClick.AddListener(BackButton);
			_ratingButton.onClick.AddListener(OpenLeaderboard);
			_settingsButton.onClick.AddListener(OpenSettings);
			_desertWarsLeaderboardModule.OnHonorPointsChanged.Subscribe(OnHonorPointsChanged);
			_chat.OnReceiveMessage += ChatOnOnReceiveMessage;

			// Sets the shop icon once here. Update only replaces it when the free-stuff state
			// differs from _hasFreeStuff, which starts false.
			_shopIcon.sprite = !_freeStuffModule.HasAnyFreeStuff(_sharedTime.Now)? _defaultShopSprite : _hasFreeSprite;

			UpdateMoney();
			UpdateExp();
			OnPlayerNameUpdate();
			UpdatePremium();
			ShowBackButton();
			// The true argument includes inactive children, so hidden buttons such as the back or
			// settings button also get the click sound.
			Button[] buttons = GetComponentsInChildren<Button>(true);
			foreach (Button button in buttons)
			{
				button.onClick.AddListener(() =>
				{
					MasterAudio.PlaySound("UiClick");
				});
			}

			OnHonorPointsChanged();
		}

		private void OnEnable()
		{
			UpdatePremium();
			// Polls the subscription every two seconds, so the premium look can change without a
			// purchase event.
			StartCoroutine(CheckPremium());
			// A fresh enable always shows the chat marker until the chat is opened.
			_marker.SetActive(true);
		}

		private void Update()
		{
			// During the ShowGainedExp tween, _expAmount is stepped each frame and redrawn here;
			// once UpdateExp syncs it to the module value, this stops.
			if (_expAmount != _experienceModule.Exp)
			{
				StringCache.builder.Length = 0;
				_earnedExpTxt.SetText(StringCache.builder.Append(_expAmount));
			}

			if (_hasFreeStuff != _freeStuffModule.HasAnyFreeStuff(_sharedTime.Now))
			{
				_shopIcon.sprite = !_freeStuffModule.HasAnyFreeStuff(_sharedTime.Now) ? _defaultShopSprite : _hasFreeSprite;
				_hasFreeStuff = _freeStuffModule.HasAnyFreeStuff(_sharedTime.Now);
			}

			// Escape does nothing until the tutorial flag LookedAtCareerGoals is set. The checks
			// below run in priority order, and each one either returns or falls through to
			// BackButton.
			if (Input.GetKeyDown(KeyCode.Escape) && _tutorial.LookedAtCareerGoals)
			{
				if (_gui.IsLoading)
				{
					return;
				}
				if (_gui.TopOverlay != null)
				{
					// Victory and defeat overlays swallow Escape, so the player can't leave a
					// match result by key.
					if (_gui.TopOverlay.GetType() == typeof(VictoryScreen) || _gui.TopOverlay.GetType() == typeof(DefeatScreen))
					{
						return;
					}
				}

				// When a dialog is up, Escape acts only on it and never reaches the screen stack
				// below: a rewards popup ignores it, a results screen closes itself, and other
				// dialogs close through the Gui.
				if (_gui.AnyVisibleDialog)
				{
					if (_gui.TopDialog.GetType() == typeof(RewardsPopupScreen))
					{
						return;
					}
					if (_gui.TopDialog.GetType() == typeof(ResultsScreen))
					{
						((ResultsScreen)_gui.TopDialog).Close();
					}
					else
					{
						GenericMessageBoxScreen genericMessageBoxScreen = _gui.TopDialog.GetComponent<GenericMessageBoxScreen>();
						// A message box with IsAutoHide false must be answered with its buttons,
						// so Escape leaves it open.
						if (genericMessageBoxScreen != null && !genericMessageBoxScreen.IsAutoHide)
						{
							return;
						}
						_gui.Close(_gui.TopDialog.gameObject);
					}

					return;
				}

				// With no dialog open, a delete-data confirmation overlay is closed before any
				// back navigation.
				if (_gui.TopOverlay != null && _gui.TopOverlay.GetType() == typeof(DeleteDataConfirmationScreen))
				{
					_gui.Close(_gui.TopOverlay.gameObject);
					return;
				}

				BackButton();
			}
		}

		private void OnDestroy()
		{
			// Each injected module is checked for null before unsubscribing. The button listeners,
			// the leaderboard module and the chat are not checked.
			if (_moneyModule != null)
			{
				_moneyModule.OnIngameChanged.Unsubscribe(UpdateMoney);
				_moneyModule.OnRealChanged.Unsubscribe(UpdateMoney);
				_moneyModule.OnChestCoinsChanged.Unsubscribe(UpdateMoney);
			}

			if (_experienceModule != null)
			{
				_experienceModule.OnExperienceChanged.Unsubscribe(UpdateExp);
				_experienceModule.OnLevelUp.Unsubscribe(LevelUp);
			}

			if(_carsModule != null)
			{
				_carsModule.OnCarChanged.Unsubscribe(_calculateCoolness);
			}

			if (_upgradesModule != null)
			{
				_upgradesModule.OnUpgradeFinished.Unsubscribe(ShowGainedExp);
			}

			if (_gui != null)
			{
				_gui.OnChangeScreen -= ShowBackButton;
			}

			if(_playerIdentity != null)
			{
				_playerIdentity.OnPlayerNameChanged.Unsubscribe(OnPlayerNameUpdate);
			}

			if(_premiumModule != null)
			{
				_premiumModule.OnBuyPremium.Unsubscribe(UpdatePremium);
			}

			if(_localizationData != null)
			{
				_localizationData.OnChangeLocale -= UpdateExp;
			}
			// Clears every listener on these seven buttons, click-sound listeners included; other
			// child buttons keep their sound listener.
			_addMoneyButton.onClick.RemoveAllListeners();
			_chatButton.onClick.RemoveAllListeners();
			_profileButton.onClick.RemoveAllListeners();
			_levelButton.onClick.RemoveAllListeners();
			_backButton.onClick.RemoveAllListeners();
			_ratingButton.onClick.RemoveAllListeners();
			_settingsButton.onClick.RemoveAllListeners();
			_desertWarsLeaderboardModule.OnHonorPointsChanged.Unsubscribe(OnHonorPointsChanged);
			_chat.OnReceiveMessage -= ChatOnOnReceiveMessage;
		}

		private void ChatOnOnReceiveMessage(string from, string message)
		{
			// Hides the marker while the chat overlay is on top; any message that arrives
			// otherwise makes it show.
			if (_gui.TopOverlay != null && _gui.TopOverlay.GetType() == typeof(ChatScreen))
			{
				_marker.SetActive(false);
			}
			else
			{
				_marker.SetActive(true);
			}
		}

		private void LevelUp(int level)
		{
			// Find returns null when no ExperienceDef has this level, and reading Id would then
			// throw, so the defs need an entry for every reachable level.
			ExperienceDef experienceDef = _defs.Defs.ExperienceDefs.Find(x => x.Level == level);
			_notificationsManager.AddNotification(new NotificationContainer
			{
				Type = NotificationType.Levelup,
				ContentId = experienceDef.Id,
				ContentAmount = level
			});
		}

		/// <summary>
		/// Both honor bars get the same fill, so no earned-versus-last gap is shown. For example,
		/// 150 points in a league whose max is 300 shows "150", "/300" and a fill of 0.5.
		/// </summary>
		private void OnHonorPointsChanged()
		{
			StringCache.builder.Length = 0;
			_leagueName.SetText(StringCache.builder.Append(_localizationData.Get(_desertWarsLeaderboardModule.League.Name)));
			_myLeagueName.text = _honorPointsCalculator.GetLocalizedLeagueName();
			_myLeagueIcon.sprite = _honorPointsCalculator.GetLeagueIcon();
			// The league slider is optional in the prefab; a missing one is skipped.
			if(_leagueSlider != null)
			{
				_leagueSlider.OnValueChange(_desertWarsLeaderboardModule.HonorPoints,
					_desertWarsLeaderboardModule.GetMinHonorPointsForLeague(_desertWarsLeaderboardModule.League),
					_desertWarsLeaderboardModule.GetMaxHonorPointForLeague(_desertWarsLeaderboardModule.League));
			}

			StringCache.builder.Length = 0;
			StringCache.builder.Append(_desertWarsLeaderboardModule.HonorPoints);
			_earnedRatingTxt.SetText(StringCache.builder);
			StringCache.builder.Length = 0;
			StringCache.builder.ConcatFormat("/{0}", (int)_desertWarsLeaderboardModule.GetMaxHonorPointForLeague(_desertWarsLeaderboardModule.League));
			_ratingTxt.SetText(StringCache.builder);
			float targetHonorFillAmount = _desertWarsLeaderboardModule.HonorPoints / _desertWarsLeaderboardModule.GetMaxHonorPointForLeague(_desertWarsLeaderboardModule.League);
			_earnedRatingSld.fillAmount = targetHonorFillAmount;
			_lastRatingSld.fillAmount = targetHonorFillAmount;
		}

		private IEnumerator CheckPremium()
		{
			while (true)
			{
				// Loops until the coroutine is stopped, re-reading the premium state every two
				// seconds.
				yield return new WaitForSeconds(2);
				UpdatePremium();
			}
		}

		/// <summary>
		/// Coolness is the car upgrade's hit points plus the main weapon's damage, shown against
		/// the best hit points and best damage found in all defs. For example, HP 400 and damage 50
		/// give 450 against a max of 1000 + 200 = 1200.
		/// </summary>
		private void CalculateCarCoolness()
		{
			CarState selectedCar = _carsModule.ActiveCarClone;
			CarUpgradeDef upgradeDef = _defs.Defs.CarUpgradeDefDict[selectedCar.UpgradeId];
			// A car with no weapon upgrade id uses the first upgrade of its main weapon.
			WeaponUpgradeDef weaponUpgradeDef = !string.IsNullOrEmpty(selectedCar.MainWeaponUpgradeId)
				? _defs.Defs.WeaponUpgradeDefDict[selectedCar.MainWeaponUpgradeId]
				: _weaponsModule.GetFirstUpgrade(selectedCar.MainWeaponId);
			float carCoolness = upgradeDef.HitPoints + weaponUpgradeDef.Damage;

			// Both maximums start at 0, so negative values never lower them; an empty def list
			// leaves a maximum of 0.
			float tempMaxCarCoolness = 0;

			for (int i = 0; i < _defs.Defs.CarUpgradeDefs.Count; i++)
			{
				int hitPoints = _defs.Defs.CarUpgradeDefs[i].HitPoints;
				if (hitPoints > tempMaxCarCoolness)
				{
					tempMaxCarCoolness = hitPoints;
				}
			}

			float tempMaxWeaponCoolness = 0;

			for (int i = 0; i < _defs.Defs.WeaponUpgradeDefs.Count; i++)
			{
				float damage = _defs.Defs.WeaponUpgradeDefs[i].Damage;
				if (damage >= tempMaxWeaponCoolness)
				{
					tempMaxWeaponCoolness = damage;
				}
			}

			_maxCoolness = tempMaxCarCoolness + tempMaxWeaponCoolness;
			if(_coolnessSlider != null)
			{
				_coolnessSlider.OnValueChange(carCoolness, 0f, _maxCoolness);
			}
		}

		private void UpdateExp()
		{
			// Every text goes through the shared StringCache.builder, so each use clears it with
			// Length = 0 first.
			StringCache.builder.Length = 0;
			StringCache.builder.Append(_experienceModule.Level);
			_levelText.SetText(StringCache.builder);
			StringCache.builder.Length = 0;
			StringCache.builder.ConcatFormat("/{0}", _experienceModule.NextLevelExp);
			_expTxt.SetText(StringCache.builder);
			// Syncing _expAmount to the module stops Update from rewriting the experience text.
			_expAmount = _experienceModule.Exp;
			// For example, 300 exp toward a NextLevelExp of 1000 fills both bars to 0.3.
			float targetExpFillAmount = (float) _experienceModule.Exp / (float) _experienceModule.NextLevelExp;
			_lastExpSld.fillAmount = targetExpFillAmount;
			_earnedExpSld.fillAmount = targetExpFillAmount;
			StringCache.builder.Length = 0;
			_earnedExpTxt.SetText(StringCache.builder.Append(_experienceModule.Exp));
		}

		/// <summary>
		/// Shows the bars at the experience before the upgrade's gain. After two seconds, over one
		/// second, the earned bar fills up and the number counts up to the current experience; then
		/// the last bar catches up.
		/// </summary>
		public void ShowGainedExp(UpgradeInfo upgradeInfo)
		{
			StringCache.builder.Length = 0;
			int exp = upgradeInfo.Def.ExpGain;
			_expAmount = _experienceModule.Exp - exp;
			StringCache.builder.ConcatFormat("/{0}", _experienceModule.NextLevelExp);
			_expTxt.SetText(StringCache.builder);
			float targetExpFillAmount = (float) (_experienceModule.Exp - exp) / (float) _experienceModule.NextLevelExp;
			float currentExpRel = (float)_experienceModule.Exp / (float)_experienceModule.NextLevelExp;

			// Keeps the animated gain visible. With 500 exp, a 20 gain and NextLevelExp 1000, the
			// bars go from 0.48 to 0.5; since the gap is under 0.05, the tween target becomes
			// 0.55.
			if (currentExpRel - targetExpFillAmount < 0.05)
			{
				currentExpRel += 0.05f;
			}

			_lastExpSld.fillAmount = targetExpFillAmount;
			_earnedExpSld.fillAmount = targetExpFillAmount;
			Sequence seq = DOTween.Sequence();
			seq.Append(DOTween.To(()=>_earnedExpSld.fillAmount, x=> _earnedExpSld.fillAmount = x, currentExpRel, 1f).SetDelay(2f));
			// Inserted at time 0 with the same delay, so the count runs alongside the bar fill and
			// does not follow it.
			seq.Insert(0, DOTween.To(()=>_expAmount, x=> _expAmount = x, _experienceModule.Exp, 1f).SetDelay(2f).OnComplete(() =>
			{
				// The last bar moves to the end fill only on completion, so during the tween the
				// earned bar is ahead of it.
				_lastExpSld.fillAmount = currentExpRel;
				StringCache.builder.Length = 0;
				_earnedExpTxt.SetText(StringCache.builder.Append(_expAmount));
			}));
			seq.Play();
		}

		private void UpdateMoney()
		{
			StringCache.builder.Length = 0;
			// One TextMeshPro string with sprite tags, in the order chest coins, ingame (soft)
			// money, real (hard) money.
			StringCache.builder.ConcatFormat("<sprite name=money_chest> {0}   <sprite name=money_soft><sprite name=add_small> {1}   <sprite name=money_hard><sprite name=add_small> {2}", _moneyModule.ChestCoins, _moneyModule.Ingame, _moneyModule.Real);
			_allMoney.SetText(StringCache.builder);
		}

		/// <summary>
		/// The parameter is ignored and the name is re-read. Its null default lets Awake call this
		/// without arguments.
		/// </summary>
		private void OnPlayerNameUpdate(string newName = null)
		{
			_caption.text = _playerIdentity.PlayerName;
		}

		private void UpdatePremium()
		{
			_caption.color = !_desertWarsPurchaser.IsAnySubscriptionActive() ? _defaultColor : _premiumColor;
			_premiumSign.SetActive(_desertWarsPurchaser.IsAnySubscriptionActive());
		}

		private void ShowBackButton(Component from, Component to)
		{
			ShowBackButton();
		}

		/// <summary>
		/// The main menu is found by the top screen's GameObject name. There the settings button
		/// replaces the back button; with no top screen, back is shown.
		/// </summary>
		private void ShowBackButton()
		{
			if (_gui.TopScreen != null && _gui.TopScreen.name.Equals("MainMenuScreen"))
			{
				_backButton.gameObject.SetActive(false);
				_settingsButton.gameObject.SetActive(true);
			}
			else
			{
				_backButton.gameObject.SetActive(true);
				_settingsButton.gameObject.SetActive(false);
			}
		}

		public void BackButton()
		{
			// Any screen other than the main menu goes back. On the main menu, or with no top
			// screen, Back asks to quit the app.
			if (_gui.TopScreen != null && !_gui.TopScreen.name.Equals("MainMenuScreen"))
			{
				_gui.GoBack();
			}
			else
			{
				GenericMessageBoxDef def = new GenericMessageBoxDef();
				def.Icon = "message_box_assert";
				def.Caption = _localizationData.Get("Exit");
				def.Description = _localizationData.Get("ExitFromGameConfirm");
				def.ButtonALabel = _localizationData.Get("Yes");
				def.ButtonAAction = () => { Application.Quit(); };
				def.ButtonBLabel = _localizationData.Get("common_no");
				def.ButtonBAction = () => { };
				GenericMessageBoxScreen.Show(def);
			}
		}

		/// <summary>
		/// Static, so it resolves the Gui from the container and does not use the injected field.
		/// CameFrom is set after Show and before the crystals tab opens.
		/// </summary>
		public static void OpenBankScreen()
		{
			Gui gui = ContainerHolder.Container.Resolve<Gui>();
			PremiumShopScreen screen = gui.Show<PremiumShopScreen>();
			PremiumShopScreen.CameFrom = "TopPlusButton";
			screen.ShowCrystalsScreen();
		}

		private void OpenSettings()
		{
			SettingsScreen screen = _gui.Show<SettingsScreen>();
			screen.ShowTab(0);
		}

		private void OpenLeaderboard()
		{
			// In local-state mode the leaderboard is not opened; a message box is shown instead.
			if (_config.UseLocalState)
			{
				MessageBoxDef messageBoxDef = new MessageBoxDef();
				messageBoxDef.Caption = "Offline mode";
				messageBoxDef.Description = "Please disable offline mode in config";
				messageBoxDef.ButtonALabel = "OK";
				messageBoxDef.ButtonAAction = () =>
				{
				};
				MessageBoxScreen.Show(messageBoxDef);
				return;
			}
			_gui.Show<DesertWarsLeaderboard>();
		}

		private void OpenProfile()
		{
			// Despite its name, this shows the level hint box and then logs the premium state with
			// the time left until the subscription expires, or zero when none is active.
			GenericMessageBoxDef def = new GenericMessageBoxDef();
			def.Icon = "message_box_info";
			def.Caption = _localizationData.Get("Level");
			def.Description = _localizationData.Get("levelup_hint");
			def.ButtonALabel = _localizationData.Get("common_ok");
			def.ButtonAAction = () => { };
			GenericMessageBoxScreen.Show(def);
			TimeSpan timeSpan = TimeSpan.FromSeconds(0);
			SubscriptionInfo l = _desertWarsPurchaser.GetActiveSubscriptionInfo();
			if (l != null)
			{
				timeSpan = l.getExpireDate() - DateTime.UtcNow;
			}

			Debug.Log("PREMIUM: " + _desertWarsPurchaser.IsAnySubscriptionActive() + " " + timeSpan);
		}

		public void OpenChat()
		{
			// Opening the chat also clears the new-message marker.
			_gui.Show<ChatScreen>(GuiScreenType.Overlay, false);
			_marker.SetActive(false);
		}
	}
}
