using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace DesertWars
{
	public partial class HUD : MonoBehaviour
	{
		public EventsFeed EventsFeed;
		public TargetArea targetArea;
		// The parents of the cars' health bars and of their floating damage numbers.
		public Transform healthbars;
		public Transform damageNumbers;

		public GameObject statsButton;
		public GameObject scoresGroup;
		[SerializeField] internal GameObject _healthBarGroup;
		[SerializeField] internal GameObject _barrelCounter;
		[SerializeField] internal GameObject _movementButtons;

		[Inject] private Gui _gui;
		[Inject] private LocalizationData _localizationData;
		[Inject] private SpritesDatabase _spritesDatabase;
		[Inject] private DefinitionsContainer _definitionsContainer;
		[Inject] private ScoreboardStateHolder _scoreboardStateHolder;
		[Inject] private UpdateProvider _updateProvider;

		[SerializeField] private Image[] _playerTeamIcons, _enemyTeamIcons;
		[SerializeField] private GameObject[] _playerTeamOnRespawn, _enemyTeamOnRespawn;
		[SerializeField] private TextMeshProUGUI[] _playerTeamCubes, _enemyTeamCubes;
		[SerializeField] private TeamScore _playerTeam, _enemyTeam;
		[SerializeField] private Image _playerScoreBackground, _enemyScoreBackground;
		[SerializeField] private GameObject _skirmishPanel, _grabPointsPanel;
		[SerializeField] private TextMeshProUGUI _skirmishDescription;
		[SerializeField] private TextMeshProUGUI _barrelCounterText;
		[SerializeField] private KillFeed _killFeed;
		[SerializeField] private RadialHealthBar _radialHealthBar;
		[SerializeField] private Image _healthBar, _barrier;
		[SerializeField] private TextMeshProUGUI _maxHealth, _currentHealth;
		[SerializeField] private int _healthPerBar;
		[SerializeField] private HorizontalLayoutGroup _barsLayout;
		[SerializeField] private GameObject[] _bars;
		[SerializeField] private Image _ammo, _reload;
		[SerializeField] private GameObject[] _ammoBars;
		[SerializeField] private TextMeshProUGUI _timer, _statusLine, _bigText, _countdownText;
		[SerializeField] private Image _bigTextBG;
		[SerializeField] private Material _myTeamMaterial, _enemyTeamMaterial;
		[SerializeField] private GameObject _inactivityLine;
		[SerializeField] private TextMeshProUGUI _inactivityText;
		[SerializeField] private EffectIcon _effectIconPrefab;
		[SerializeField] private Image mainEffectIcon, statusProgressBar;
		[SerializeField] private CanvasGroup statusProgressBarBG;
		[SerializeField] private TextMeshProUGUI progressText, carStatusText;
		[SerializeField] private CanvasGroup progressTextShadow, carStatusTextShadow;
		[SerializeField] private Color yellow = Color.yellow, red = Color.red;
		[SerializeField] private Image[] damageDirs;
		[SerializeField] private GameObject _movementJoystick;
		[SerializeField] private CanvasGroup _controlsGroup;

		private readonly List<int> _playerTeamIds = new List<int>();
		private readonly List<int> _enemyTeamIds = new List<int>();
		private readonly List<EffectIcon> effectsPool = new List<EffectIcon>();
		private readonly List<EffectIcon> effectIcons = new List<EffectIcon>();
		private readonly StringBuilder _stringBuilder = new StringBuilder();
		private Sequence _bigTextTween, _statusLineTween, _countdownTextTween;
		private GraphicRaycaster _graphicRaycaster, _graphicRaycasterPopups;
		private Coroutine setPanelsRoutine, WarmingTimerCoroutine, _hideRoutine;
		private MatchStatisticScreen _matchStatisticScreen;
		private int _playerScore, _enemyScore;
		private float _healthValue, _barrierValue;
		private int _maxHealthPoints, _lastHealthValue;
		private Color _baseBarrierBarColor;
		private bool _blinkBarrierBar;
		private Effect mainEffect;
		private bool wasMainEffectDone, wasMainEffectUsed;
		private int _lastEffectProgress;
		private Color statusTextColor;
		private bool blinkStatusText;

		public void ClearHud(bool clearEffects = true)
		{
			for (int i = 0; i < _playerTeamIcons.Length &&
			                i < _enemyTeamIcons.Length &&
			                i < _playerTeamOnRespawn.Length &&
			                i < _enemyTeamOnRespawn.Length &&
			                i < _playerTeamCubes.Length &&
			                i < _enemyTeamCubes.Length; i++)
			{
				_playerTeamIcons[i].sprite = _spritesDatabase.GetSprite("hud_car_noicon");
				_enemyTeamIcons[i].sprite = _spritesDatabase.GetSprite("hud_car_noicon");

				_playerTeamOnRespawn[i].SetActiveFast(false);
				_enemyTeamOnRespawn[i].SetActiveFast(false);

				_playerTeamCubes[i].text = "0";
				_enemyTeamCubes[i].text = "0";

				_killFeed.ClearFeed();
				_bigTextBG.enabled = false;

				if (GameModePicker.GameMode == GameMode.GrabPoints)
				{
					_timer.SetText(string.Empty);
				}
			}

			if (gameObject.activeSelf)
			{
				SetTeamPanels(_playerTeamIds, _playerTeamIcons, _playerTeamCubes, _playerTeamOnRespawn);
				SetTeamPanels(_enemyTeamIds, _enemyTeamIcons, _enemyTeamCubes, _enemyTeamOnRespawn);
			}

			if (clearEffects)
			{
				RemoveAllEffects();
			}
		}
		public void UpdateAllRespawnTimers()
		{
			UpdateTeamRespawnTimers(_enemyTeamIds, _enemyTeamOnRespawn);
			UpdateTeamRespawnTimers(_playerTeamIds, _playerTeamOnRespawn);
		}
		void UpdateTeamRespawnTimers(List<int> ids, GameObject[] spawnTimers)
		{
			for (int i = 0; i < Mathf.Min(ids.Count, spawnTimers.Length); i++)
			{
				var state = _scoreboardStateHolder.State.Players.FirstOrDefault((p) => p.UnitId == ids[i]);
				if (state == null)
					return;
				var carScript = CarScript.GetByUnitId(state.UnitId);
				if (carScript == null)
				{
					continue;
				}
				spawnTimers[i].SetActiveFast(!carScript.damageable.isAlive);
			}
		}
		void Awake()
		{
			for (int i = 0; i < 8; i++)
			{
				var effect = Instantiate(_effectIconPrefab);
				effect.transform.SetParent(_effectIconPrefab.transform.parent);
				effect.transform.localScale = Vector3.one;
				effect.transform.localPosition = Vector3.zero;
				effectsPool.Add(effect);
			}

			ContainerHolder.Container.BuildUp(this);

			_bigTextTween = DOTween.Sequence();
			_statusLineTween = DOTween.Sequence();
			_countdownTextTween = DOTween.Sequence();

			_scoreboardStateHolder.OnUpdateState += ScoreboardStateHolderOnOnUpdateState;

			_graphicRaycaster = _gui.Canvas.GetComponent<GraphicRaycaster>();
			_graphicRaycasterPopups = _gui.PopUpCanvas.GetComponent<GraphicRaycaster>();


#if !UNITY_EDITOR
			if (GameModePicker.GameMode != GameMode.GrabPoints && GameModePicker.GameMode != GameMode.DebugScene)
			{
				ScoreboardStateHolderOnOnUpdateState();
			}
#endif
			SetStatusProgressValue(0);

			SetCarStatusText(string.Empty, Color.white, false);

			HideCarStatusProgress(false);
			_baseBarrierBarColor = _barrier.color;

			_spritesDatabase.GetSprite("hud_white_rect");
			CarScript.PlayerCarLoaded += OnPlayerCarLoaded;

			CarScript.CarDeath += OnCarDeath;
			CarScript.CarReset += OnCarReset;
		}

		private void OnEnable()
		{
			int inputType = PlayerPrefs.GetInt("Input", 0);
			_movementButtons.SetActive(inputType == 0);
			_movementJoystick.SetActive(inputType == 1);

			_inactivityLine.SetActive(false);
		}

		void OnDisable()
		{
			if (_graphicRaycasterPopups != null)
			{
				_graphicRaycasterPopups.enabled = true;
			}

			if (_graphicRaycaster != null)
			{
				_graphicRaycaster.enabled = true;
			}
		}

		void OnDestroy()
		{
			if (_graphicRaycasterPopups != null)
			{
				_graphicRaycasterPopups.enabled = _graphicRaycaster.enabled = true;
			}

			if (_scoreboardStateHolder != null)
			{
				_scoreboardStateHolder.OnUpdateState -= ScoreboardStateHolderOnOnUpdateState;
			}

			if (_radialHealthBar != null)
			{
				_radialHealthBar.SetColor(Color.white);
			}

			CarScript.PlayerCarLoaded -= OnPlayerCarLoaded;
			CarScript.CarDeath -= OnCarDeath;
			CarScript.CarReset -= OnCarReset;
			HealthBar.CleanUpPool();
		}

		void ScoreboardStateHolderOnOnUpdateState()
		{
			SetPlayerBarrels(_scoreboardStateHolder.GetScore(PhotonNetwork.player.ID));

			if (_scoreboardStateHolder.State == null || _scoreboardStateHolder.State.Players == null)
				return;

			foreach (var state in _scoreboardStateHolder.State.Players)
			{
				if (state.Team == Team.None)
					continue;

				if (CarScript.PlayerTeam == state.Team || _playerTeamIds.Count == 0)
				{
					if (!_playerTeamIds.Contains(state.UnitId))
					{
						_playerTeamIds.Add(state.UnitId);
					}
					for (int i = 0; i < _enemyTeamIds.Count; i++)
					{
						if (_enemyTeamIds[i] == state.UnitId)
						{
							_enemyTeamIds.RemoveAt(i);
							i--;
						}
					}
				}
				else
				{
					if (!_enemyTeamIds.Contains(state.UnitId))
					{
						_enemyTeamIds.Add(state.UnitId);
					}
					for (int i = 0; i < _playerTeamIds.Count; i++)
					{
						if (_playerTeamIds[i] == state.UnitId)
						{
							_playerTeamIds.RemoveAt(i);
							i--;
						}
					}
				}
			}

			for (int i = 0; i < _playerTeamIds.Count; i++)
			{
				if (!_scoreboardStateHolder.State.Players.Any((x) => x.UnitId == _playerTeamIds[i]))
				{
					_playerTeamIds.RemoveAt(i);
					i--;
				}
			}

			for (int i = 0; i < _enemyTeamIds.Count; i++)
			{
				if (!_scoreboardStateHolder.State.Players.Any((x) => x.UnitId == _enemyTeamIds[i]))
				{
					_enemyTeamIds.RemoveAt(i);
					i--;
				}
			}

			if (_playerTeamIds.Count > 3)
			{
				Debug.LogError("_playerTeamIds.Count > 3");
			}
			if (_enemyTeamIds.Count > 3)
			{
				Debug.LogError("_enemyTeamIds.Count > 3");

			}

			if (gameObject.activeSelf)
			{
				SetTeamPanels(_playerTeamIds, _playerTeamIcons, _playerTeamCubes, _playerTeamOnRespawn);
				SetTeamPanels(_enemyTeamIds, _enemyTeamIcons, _enemyTeamCubes, _enemyTeamOnRespawn);
			}
		}

		#region PUBLIC_METHODS
		public void OnKill(int damagerViewId, int targetViewId)
		{
			if (GameModePicker.GameMode == GameMode.GrabPoints ||
				GameModePicker.GameMode == GameMode.DebugScene)
			{
				return;
			}

			CarScript damager = CarScript.GetByViewId(damagerViewId);
			CarDef damagerCarDef = _definitionsContainer.Defs.CarDefDict[damager._upgradeDef.ItemId];
			CarScript otherCar = CarScript.GetByViewId(targetViewId);
			CarDef otherCarDef = _definitionsContainer.Defs.CarDefDict[otherCar._upgradeDef.ItemId];


			_killFeed.OnKill(damager.Team == CarScript.Player.Team,
				_spritesDatabase.GetSprite("killfeed_" + damagerCarDef.Icon),
				_spritesDatabase.GetSprite("killfeed_" + otherCarDef.Icon));
		}

		public void SetPlayerBarrels(int counter)
		{
			_barrelCounterText.text = StringCache.ToStringFast(counter);
		}

		private void SetTeamPanels(List<int> ids, Image[] icons, TextMeshProUGUI[] cubeTexts,
			GameObject[] spawnTimers)
		{
			for (int i = 0; i < Mathf.Min(ids.Count, spawnTimers.Length); i++)
			{
				setPanelsRoutine = _updateProvider.StartCoroutine(SetItemInTeamPanel(ids[i], icons[i], cubeTexts[i],
					spawnTimers[i]));
			}
		}

		private IEnumerator SetItemInTeamPanel(int unitId, Image icon, TextMeshProUGUI cubeText, GameObject spawnTimer)
		{
			ScoreboardPlayerState state;
			CarScript carScript;

			while (true)
			{
				yield return null;
				state = _scoreboardStateHolder.State.Players.FirstOrDefault((p) => p.UnitId == unitId);
				if (state == null)
					yield break;
				carScript = CarScript.GetByUnitId(state.UnitId);
				if (carScript == null)
				{
					spawnTimer.SetActiveFast(true);
					continue;
				}

				spawnTimer.SetActiveFast(!carScript.damageable.isAlive);
				break;
			}

			var carUpgradeDef = carScript._upgradeDef;
			var carDef = _definitionsContainer.Defs.CarDefDict[carUpgradeDef.ItemId];
			icon.sprite = _spritesDatabase.GetSprite("hud_" + carDef.Icon);

			if (GameModePicker.GameMode == GameMode.TeamDeathmatch)
			{
				cubeText.text = StringCache.ToStringFast(state.Kills);
			}
			else
			{
				cubeText.text = StringCache.ToStringFast(state.Items.Count);
			}
		}

		public void SetPoints(Team team, int points)
		{
			_barrelCounter.SetActive(GameModePicker.GameMode == GameMode.GrabPoints);
			_skirmishPanel.SetActive(false);
			var playerTeam = CarScript.PlayerTeam;
			if (team == playerTeam)
			{
				_playerTeam.SetPoints(points);
				_playerScore = points;
			}
			else
			{
				_enemyTeam.SetPoints(points);
				_enemyScore = points;
			}
		}

		public void SetSkirmishPlayers()
		{
			_barrelCounter.SetActive(false);
			_grabPointsPanel.SetActive(true);
			_skirmishPanel.SetActive(true);
			_skirmishDescription.SetText(_localizationData.Get("WaitingForPlayers"));
		}

		public bool Respawning
		{
			set
			{
				_controlsGroup.alpha = value ? 0 : 1;
				_controlsGroup.interactable = !value;
			}
		}

		private float Health
		{
			get => _healthValue;
			set
			{
				_healthValue = value;
				var sizeDelta = _healthBar.rectTransform.sizeDelta;

				var rect = _healthBar.transform.parent.GetComponent<RectTransform>().rect;
				var width = rect.width;
				sizeDelta.x = Mathf.Lerp(-width, 0, _healthValue);
				_healthBar.rectTransform.sizeDelta = sizeDelta;
			}
		}

		private float Barrier
		{
			get => _barrierValue;
			set
			{
				_barrierValue = value;

				if (_barrier == null)
					return;

				var sizeDelta = _barrier.rectTransform.sizeDelta;
				var rect = _barrier.transform.parent.GetComponent<RectTransform>().rect;
				var width = rect.width;

				var barrierBarColor = _barrier.color;
				barrierBarColor.a = Mathf.Approximately(_barrierValue, 0) ? 0 : 1;
				_barrier.color = barrierBarColor;

				sizeDelta.x = Mathf.Lerp(-width, 0, _barrierValue);
				_barrier.rectTransform.sizeDelta = sizeDelta;
			}
		}

		private float AmmoPercent
		{
			set
			{
				_ammo.fillAmount = value;
			}
		}

		public float ReloadPercent
		{
			set
			{
				_reload.fillAmount = value;
			}
		}

		void SetMaxHealth(int health)
		{
			if (_maxHealthPoints == health)
				return;

			_stringBuilder.Length = 0;
			_stringBuilder.ConcatFormat("/ {0}", health);
			if (_maxHealth != null)
			{
				_maxHealth.SetText(_stringBuilder);
			}
			_maxHealthPoints = health;

			var rest = health % _healthPerBar;
			var needBars = 0;
			if (rest == 0)
			{
				needBars = health / _healthPerBar;
				_barsLayout.spacing = 0;
			}
			else
			{
				needBars = health / _healthPerBar + 1;

				var rect = ((_barsLayout.transform as RectTransform).rect);
				var width = rect.width;

				var scale = 1 - rest * 1.0f / _healthPerBar;
				_barsLayout.spacing = width / needBars * scale;

			}

			for (int i = 0; i < _bars.Length; i++)
			{
				_bars[i].SetActive(i < needBars);
			}
		}

		void SetCurrentHealth(int health)
		{
			if (health == _lastHealthValue)
				return;
			_stringBuilder.Length = 0;
			_stringBuilder.Append(health);

			if (_currentHealth != null)
			{
				_currentHealth.SetText(_stringBuilder);
			}
		}

		public void SetMaxAmmo(int ammo)
		{
			for (int i = 0; i < _ammoBars.Length; i++)
			{
				_ammoBars[i].SetActive(i < ammo);
			}
		}
		#endregion

		#region IPanelUI

		public void SetTime(int seconds)
		{
			if (seconds == 0)
			{
				_stringBuilder.Length = 0;
				_stringBuilder.Append(string.Empty);
				_timer.SetText(_stringBuilder);
			}
			else
			{
				_timer.SetText(StringCache.FormatTime(TimeSpan.FromSeconds(seconds), _localizationData));
			}
		}

		public void SetStatusText(string text)
		{
			ChangeWithTween(ref _statusLineTween, _statusLine, text);
		}

		public void SetBigText(string text, float delay = 0)
		{
			_bigTextBG.enabled = !string.IsNullOrEmpty(text);

			ChangeWithTween(ref _bigTextTween, _bigText, text);
		}

		public void ShowAFKWarning()
		{
			if (!_inactivityLine.activeSelf)
			{
				_inactivityLine.SetActive(true);
			}
		}

		public void HideAFKWarning()
		{
			if (_inactivityLine.activeSelf)
			{
				_inactivityLine.SetActive(false);
			}
		}

		public void SetCountdownTick(string text)
		{
			ChangeWithTween(ref _countdownTextTween, _countdownText, text);
		}

		public void SetCountdownTick(string text, bool isMyTeam)
		{
			_countdownText.fontSharedMaterial = !isMyTeam ? _enemyTeamMaterial : _myTeamMaterial;
			ChangeWithTween(ref _countdownTextTween, _countdownText, text);
		}

		public void StartWarmingTimer(int amount, bool isBigText = false)
		{
			if (WarmingTimerCoroutine != null)
			{
				_updateProvider.StopCoroutine(WarmingTimerCoroutine);
			}

			if (gameObject.activeInHierarchy)
			{
				WarmingTimerCoroutine = _updateProvider.StartCoroutine(WarmingTimer(amount, isBigText));
			}
		}

		public void StopWarmingTimer(bool isBigText = false)
		{
			if (WarmingTimerCoroutine != null)
			{
				_updateProvider.StopCoroutine(WarmingTimerCoroutine);
			}

			_bigTextBG.enabled = false;
		}

		IEnumerator WarmingTimer(int amount, bool isBigText = false)
		{
			_bigTextBG.enabled = true;

			var timeLeft = amount;
			while (timeLeft >= 0)
			{
				SetTime(timeLeft);

				_stringBuilder.Length = 0;
				_stringBuilder.Append(_localizationData.Get("TimeUntilMatch"));
				_stringBuilder.Append(_localizationData.Get(" "));
				_stringBuilder.Append(StringCache.FormatTime(TimeSpan.FromSeconds(timeLeft), _localizationData));
				_bigText.SetText(_stringBuilder);
				timeLeft--;
				yield return new WaitForSeconds(1);
			}

			_bigTextBG.enabled = false;
		}

		private void ChangeWithTween(ref Sequence sequence, TextMeshProUGUI label, string text, float delay = 0f)
		{
			if (label.text != text)
			{
				label.text = text;
				sequence?.Kill(false);
				sequence = DOTween.Sequence();
				sequence.SetDelay(delay);
				sequence.Append(label.transform.DOScale(1.5f, 0.05f));
				sequence.Append(label.transform.DOScale(1f, 0.2f));
				sequence.Play();
			}
		}

		public void ShowStats()
		{
			_gui.Hide<HUD>(false);
			_matchStatisticScreen = _gui.Show<MatchStatisticScreen>(GuiScreenType.GameStats, false);
		}

		public void GotoMainMenu()
		{
			BackButtonHandler.ExitToMenuDialog();
		}
		#endregion

		public void ResetCar()
		{
			CarScript.ResetVehicle();
		}

		#region EFFECTS
		public void AddEffect(Effect e)
		{
			if (e.isMain)
			{
				mainEffect = e;
				wasMainEffectDone = false;
				wasMainEffectUsed = false;

				SetCarStatusIcon(e);

				ShowCarStatusProgress();
				SetStatusProgressValue(e.progress);
				SetCarStatusText(string.Empty, yellow, false);
			}
			else
			{
				EffectIcon icon = null;
				for (int i = 0; i < effectsPool.Count; i++)
				{
					if (!effectsPool[i].gameObject.activeSelf)
					{
						icon = effectsPool[i];
						break;
					}
				}
				if (icon == null)
				{
					icon = Instantiate(_effectIconPrefab);
					icon.transform.SetParent(_effectIconPrefab.transform.parent);
					icon.transform.localScale = Vector3.one;
					icon.transform.localPosition = Vector3.zero;
					effectsPool.Add(icon);
				}

				icon.gameObject.SetActive(true);

				icon.SetEffect(e);
				effectIcons.Add(icon);
			}
		}

		public void RemoveEffect(Effect e)
		{
			var icon = effectIcons.FirstOrDefault(i => i.effect == e);
			if (icon != null)
			{
				effectIcons.Remove(icon);
				icon.gameObject.SetActive(false);
			}
			if (e.isMain)
			{
				HideCarStatusProgress(e.isDone);
				mainEffect = null;
			}
		}

		public void RemoveAllEffects()
		{
			foreach (var effect in effectIcons)
			{
				effect.gameObject.SetActive(false);
			}

			effectIcons.Clear();
		}

		public void SetStatusProgressValue(float v)
		{
			statusProgressBar.fillAmount = v;

			_stringBuilder.Length = 0;
			_stringBuilder.Concat((int) (v * 100)).Append("<size=25>%");
			progressText.SetText(_stringBuilder);
		}

		private void SetCarStatusText(Effect e)
		{
			switch (e.type)
			{
			case EffectType.FastStart:
				SetCarStatusText("TURBO!!!", red, true);
				break;
			case EffectType.Shield:
				SetCarStatusText("SHIELDS UP!", Color.blue, true);
				break;
			case EffectType.ExtraDamage:
			case EffectType.PickUpExtraDamage:
				SetCarStatusText("DAMAGE BOOST!", red, true);
				break;
			case EffectType.ExtraRamDamage:
				SetCarStatusText("RAM BOOST!", red, true);
				break;
			}
		}

		private void SetCarStatusIcon(Effect e)
		{
			switch (e.type)
			{
			case EffectType.FastStart:
				mainEffectIcon.sprite = _spritesDatabase.GetSprite("ability_Sedan");
				break;
			case EffectType.Shield:
				mainEffectIcon.sprite = _spritesDatabase.GetSprite("ability_Armored");
				break;
			case EffectType.ExtraDamage:
			case EffectType.PickUpExtraDamage:
				mainEffectIcon.sprite = _spritesDatabase.GetSprite("ability_RollsRoyce");
				break;
			case EffectType.ExtraRamDamage:
				mainEffectIcon.sprite = _spritesDatabase.GetSprite("ability_ramdamage");
				break;
			}
		}

		public void SetCarStatusText(string text, Color color, bool blink)
		{
			if (carStatusText.text == text && color == statusTextColor && blink == blinkStatusText)
				return;

			carStatusText.text = text;
			carStatusText.color = color;

			statusTextColor = color;
			blinkStatusText = blink;

			carStatusTextShadow.SetActive(!string.IsNullOrEmpty(text));


			if (!string.IsNullOrEmpty(text))
			{
				HideCarStatusTextAnimated(blink);
			}
		}


		public void HideCarStatusTextAnimated(bool blink)
		{
			_updateProvider.StartCoroutine(HideCarStatusTextAnimatedRoutine(blink));
		}

		private IEnumerator HideCarStatusTextAnimatedRoutine(bool blink)
		{
			float time = 1;
			while (time > 0)
			{
				if (blink)
				{
					var col = Color.Lerp(Color.white, statusTextColor, 16 * Mathf.PingPong(Time.unscaledTime, 1f / 16f));
					col.a = 0.75f;
					carStatusText.color = col;
				}

				time -= Time.unscaledDeltaTime;
				yield return null;
			}

			carStatusText.color = statusTextColor;

			while (carStatusTextShadow.alpha > 0)
			{
				carStatusTextShadow.alpha -= 4 * Time.unscaledDeltaTime;
				yield return null;
			}
		}

		public void ShowCarStatusProgress()
		{
			if (_hideRoutine != null)
			{
				_updateProvider.StopCoroutine(_hideRoutine);
			}

			statusProgressBarBG.alpha = 1;
		}

		public void HideCarStatusProgress(bool animated)
		{
			if (animated)
			{
				_hideRoutine = _updateProvider.StartCoroutine(HideCarStatusProgressAnimatedRoutine());
			}
			else
			{
				statusProgressBarBG.alpha = 0;
			}
		}

		private IEnumerator HideCarStatusProgressAnimatedRoutine()
		{
			while (statusProgressBarBG.alpha > 0)
			{
				statusProgressBarBG.alpha -= 4 * Time.unscaledDeltaTime;
				yield return null;
			}

			_hideRoutine = null;
		}

		public void BlinkBarrierBar(bool blinkBarrier)
		{
			_blinkBarrierBar = blinkBarrier;

			if (!blinkBarrier)
			{
				_barrier.color = _baseBarrierBarColor;
			}
		}
		#endregion

		#region UPDATE

		private void UpdateScoreBackground(Image image, int score)
		{
			var color = image.color;
			if (score < 9)
			{
				image.color = new Color(color.r, color.g, color.b, 0);
			}
			else
			{
				if (score == 9)
				{
					var alpha = Mathf.PingPong(Time.time, 1);
					image.color = new Color(color.r, color.g, color.b, alpha);
				}
				else
				{
					image.color = new Color(color.r, color.g, color.b, 1);
				}
			}

		}

		private void Update()
		{
			UpdateScoreBackground(_enemyScoreBackground, _enemyScore);
			UpdateScoreBackground(_playerScoreBackground, _playerScore);

			UpdateHealthBar();


			var anyVisibleDialog = _gui.AnyVisibleDialog;
			_graphicRaycasterPopups.enabled = _graphicRaycaster.enabled = anyVisibleDialog;

			_inactivityText.fontSharedMaterial.SetFloat("_FaceDilate",
				-0.1f + 0.4f * Mathf.PingPong(Time.unscaledTime, 0.5f));

			if (_blinkBarrierBar)
			{
				var color = Color.red;
				color.g = 0.25f;
				_barrier.color = Color.Lerp(color, _baseBarrierBarColor, 10f * Mathf.PingPong(Time.unscaledTime, 0.1f));
			}

			if (mainEffect != null)
			{
				statusProgressBar.fillAmount = mainEffect.progress;
				statusProgressBar.color = mainEffect.isUsed ? red : yellow;
				if (!mainEffect.isUsed)
				{
					int percent = (int) (mainEffect.progress * 100);
					if (_lastEffectProgress != percent)
					{
						_stringBuilder.Length = 0;
						_stringBuilder.Concat(percent).Append("<size=25>%");
						progressText.SetText(_stringBuilder);
						progressTextShadow.alpha = 1;
						wasMainEffectUsed = false;
					}
				}

				if (!wasMainEffectUsed && mainEffect.isUsed)
				{
					wasMainEffectUsed = true;
					SetCarStatusText(mainEffect);
					progressTextShadow.alpha = 0;
				}
			}

			for (int i = 0; i < damageDirs.Length; i++)
			{
				var c = damageDirs[i].color;
				c.a = 0;
				damageDirs[i].color = c;
			}

			if (CarScript.Player != null)
			{
				var dmgInfo = CarScript.Player.damageable.damagerInfos;
				for (int i = 0; i < Mathf.Min(dmgInfo.Count, damageDirs.Length); i++)
				{
					var t = damageDirs[i].transform;
					t.eulerAngles = new Vector3(0, 0, -Vector2.Angle(Vector2.up, dmgInfo[i].dir) * Mathf.Sign(dmgInfo[i].dir.x));

					var color = damageDirs[i].color;
					color.a = dmgInfo[i].recentDamage;
					CarScript damager = CarScript.GetByViewId(dmgInfo[i].damagerViewId);
					if (damager == null)
						continue;

					if (!damager.damageable.isAlive)
					{
						color.a = 0; // dead 
					}
					else
					{
						float dist = (CarScript.Player.transform.position - damager.transform.position).magnitude;
						var dot = Vector3.Dot(CarScript.Player.transform.forward,
							(damager.transform.position - CarScript.Player.transform.position).normalized);

						if (dot > 0 && dist < 30f)
						{
							color.a = color.a * Mathf.Lerp(1 - dot, 1, Mathf.Clamp01(dist / 15 - 1));
						}
						else if (dist < 10)
						{
							color.a = color.a * Mathf.Clamp01(dist / 10 - 0.1f);
						}

						damageDirs[i].color = color;
					}
				}
			}
		}

		private void UpdateHealthBar()
		{
			if (CarScript.Player == null)
				return;


			if (!Mathf.Approximately(Health, CarScript.Player.Health))
			{
				Health = CarScript.Player.Health;
			}

			if (!Mathf.Approximately(Barrier, CarScript.Player.Barrier))
			{
				Barrier = CarScript.Player.Barrier;
			}

			SetMaxHealth(CarScript.Player.MaxHealth);
			SetCurrentHealth((int) CarScript.Player.damageable.hitpoints);
		}

		#endregion

		#region PunIntegration
		public void ShowHint(string text)
		{
			_updateProvider.StartCoroutine(DoShowHint(text, 4, 2));
		}

		IEnumerator DoShowHint(string text, float duration, float delay)
		{
			yield return new WaitForSeconds(delay);
			SetBigText(text);
			yield return new WaitForSeconds(duration);
			SetBigText(string.Empty);
		}
		#endregion

		private void OnCarReset(CarScript car)
		{
			UpdateAllRespawnTimers();
		}

		private void OnCarDeath(int killerId, CarScript car)
		{
			OnKill(killerId, car.photonView.viewID);
		}

		private void OnPlayerCarLoaded()
		{
			Health = 1;
			AmmoPercent = 1;
		}

	}
}
