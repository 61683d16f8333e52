/*
 * Renders one career step: its name, main money reward, optional card reward, up to three quest
 * rows with a progress bar, and a claim state with particle effects. Init rebuilds everything from
 * the quests module and definitions. Claim sends the step-reward command, then shows a reward
 * popup whose callback tells the owning CareerPage to refresh. Dependencies are resolved from the
 * container lazily, so Init works even if it runs before Awake. Claimability and claimed state are
 * read live from the quests module through two properties rather than cached.
 */
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using LordaraLib.SharedLogicClient;

public partial class CareerStepItem : MonoBehaviour
{
	[SerializeField] private Button _claimButton;
	[SerializeField] private TMPro.TextMeshProUGUI _stepName;
	[SerializeField] private TMPro.TextMeshProUGUI _moneyTitle;
	[SerializeField] private TMPro.TextMeshProUGUI _moneyAmount;
	[SerializeField] private TMPro.TextMeshProUGUI _cardAmount;
	[SerializeField] private TMPro.TextMeshProUGUI _cardTitle;
	[SerializeField] private TMPro.TextMeshProUGUI _questProgress;
	[SerializeField] private TMPro.TextMeshProUGUI _questRewardTitle;
	[SerializeField] private TMPro.TextMeshProUGUI _questStatus;
	[SerializeField] private TMPro.TextMeshProUGUI _questName;
	[SerializeField] private Image _moneyIcon;
	[SerializeField] private Image _cardIcon;
	[SerializeField] private Image _cardRarity;
	[SerializeField] private Image _cardFrameRarity;
	[SerializeField] private Image _slider;
	[SerializeField] private GameObject _cardReward;
	[SerializeField] private GameObject _onNewStep;
	[SerializeField] private CanvasGroup _claimed;
	[SerializeField] private Image _hasRevenueMark;
	[SerializeField] private System.Collections.Generic.List<CareerStepQuestItem> _questItems;
	[SerializeField] private ParticleSystem[] _particles;
	[SerializeField] private int[] emissionsRates;
	[SerializeField] private Color _currentColor;
	[SerializeField] private Color _defaultColor;
	[SerializeField] private Color _claimedColor;
	[SerializeField] private Color _noColor;

	private LocalizationData _loc;
	private Definitions _definitions;
	private DesertWarsQuestsModule _questModule;
	private SpritesDatabase _spritesDatabase;
	private Rarity _rarity;
	private Gui _gui;
	private TutorialModule _tutorialModule;
	private LevelInitializer _levelInitializer;
	private CareerPage _careerPage;
	private bool _canClaimStep;
	private bool _isCurrentStep;

	private void ResolveDependencies()
	{
		// A set _loc means every dependency below has already been resolved, so they are resolved
		// only once.
		if (_loc != null)
		{
			return;
		}

		_loc = ContainerHolder.Container.Resolve<LocalizationData>();
		_definitions = ContainerHolder.Container.Resolve<Definitions>();
		_questModule = ContainerHolder.Container.Resolve<DesertWarsQuestsModule>();
		_spritesDatabase = ContainerHolder.Container.Resolve<SpritesDatabase>();
		_rarity = ContainerHolder.Container.Resolve<Rarity>();
		_gui = ContainerHolder.Container.Resolve<Gui>();
		_tutorialModule = ContainerHolder.Container.Resolve<TutorialModule>();
		_levelInitializer = ContainerHolder.Container.Resolve<LevelInitializer>();
	}

	private void Awake()
	{
		ResolveDependencies();

		_claimButton.onClick.AddListener(Claim);
	}

	public CareerStepDef CareerStepDef { get; set; }

	public void UpdateItem()
	{
		// Re-runs Init with the stored parent, which is how the page refreshes this item when it
		// becomes active.
		Init(_careerPage, CareerStepDef);
	}

	public RectTransform Rect
	{
		get { return GetComponent<RectTransform>(); }
	}

	public void Init(CareerPage parent, CareerStepDef def)
	{
		_careerPage = parent;

		if (_questModule == null)
		{
			ResolveDependencies();
		}

		// The shown step always comes from the quests module's current step id, whatever def is
		// passed in.
		CareerStepDef = _definitions.CareerStepDefDict[_questModule.GetCurrentCareerStepId()];

		_canClaimStep = _questModule.CanClaimStepReward(CareerStepDef.Id);

		// StringCache.builder is shared, so it is cleared before each new piece of text.
		StringCache.builder.Length = 0;
		StringCache.builder.Append(_loc.Get(CareerStepDef.Name));
		_stepName.SetText(StringCache.builder);

		ChestsRewardDef reward = _definitions.ChestsRewardDefDict[CareerStepDef.RewardId];

		StringCache.builder.Length = 0;

		// Unrecognised reward types leave the money title, amount and icon as they were.
		switch (reward.ItemType)
		{
			case "ingame":
				_moneyTitle.SetText(StringCache.builder.Append(_loc.Get("bank_inapp")));
				StringCache.builder.Length = 0;
				_moneyAmount.SetText(StringCache.builder.ConcatFormat("+{0}", reward.Amount));
				_moneyIcon.sprite = _spritesDatabase.GetSprite("money_soft");
				break;

			case "real":
				_moneyTitle.SetText(StringCache.builder.Append(_loc.Get("bank_real")));
				StringCache.builder.Length = 0;
				_moneyAmount.SetText(StringCache.builder.ConcatFormat("+{0}", reward.Amount));
				_moneyIcon.sprite = _spritesDatabase.GetSprite("money_hard");
				break;

			case "chestMoney":
				_moneyTitle.SetText(StringCache.builder.Append(_loc.Get("ChestPoints")));
				StringCache.builder.Length = 0;
				_moneyAmount.SetText(StringCache.builder.ConcatFormat("+{0}", reward.Amount));
				_moneyIcon.sprite = _spritesDatabase.GetSprite("money_chest");
				break;

			default:
				break;
		}

		// The card block appears only when a second reward id is set; its item is looked up among
		// cars first, then weapons.
		_cardReward.SetActive(!string.IsNullOrEmpty(CareerStepDef.RewardId2));
		if (!string.IsNullOrEmpty(CareerStepDef.RewardId2))
		{
			ChestsRewardDef reward2def = _definitions.ChestsRewardDefDict[CareerStepDef.RewardId2];

			var item = (BaseItem)_definitions.CarDefs.FirstOrDefault(c => c.Id == reward2def.ItemId) ??
			           _definitions.WeaponDefs.FirstOrDefault(w => w.Id == reward2def.ItemId);

			_cardIcon.sprite = _spritesDatabase.GetSprite(item.Icon);
			_cardRarity.color = _rarity.GetRarity(item.Rarity).ColorWithAlpha;
			_cardFrameRarity.color = _rarity.GetRarity(item.Rarity).ColorWithAlpha;

			StringCache.builder.Length = 0;
			_cardAmount.SetText(StringCache.builder.ConcatFormat("x{0}", reward2def.Amount));

			StringCache.builder.Length = 0;
			_cardTitle.SetText(StringCache.builder.Append(_loc.Get(reward2def.ItemId)));
		}

		_claimButton.SetActive(false);

		// The three quest rows map to Quest1, Quest2 and Quest3 in order; rows whose QuestDef is
		// null count as absent below.
		_questItems[0].Init(this, CareerStepDef.Quest1, _isCurrentStep);
		_questItems[1].Init(this, CareerStepDef.Quest2, _isCurrentStep);
		_questItems[2].Init(this, CareerStepDef.Quest3, _isCurrentStep);

		// Counts finished quests out of present ones: with Quest3 absent and only Quest1 claimed,
		// the label reads 1/2 and the bar fills to 0.5.
		int revenueUsed = 0;
		int nQuests = 3;

		for (int i = 0; i < _questItems.Count; ++i)
		{
			if (_questItems[i].QuestDef == null)
			{
				nQuests--;
			}
			else
			{
				if (_questItems[i].RevenueReady && _questItems[i].RevenueUsed)
				{
					revenueUsed++;
				}
			}
		}

		StringCache.builder.Length = 0;
		_questProgress.SetText(StringCache.builder.ConcatFormat("{0}/{1}", revenueUsed, nQuests));

		_slider.fillAmount = (float)revenueUsed/nQuests;

		_slider.color = _currentColor;

		// Resets per-refresh visuals; the new-step marker comes back only through
		// OnTransitionFinished.
		_onNewStep.SetActive(false);
		_claimed.alpha = 0f;

		StringCache.builder.Length = 0;
		_questRewardTitle.SetText(StringCache.builder.Append(_loc.Get("QuestRevenue")));

		_questName.color = _defaultColor;
		_questStatus.color = _defaultColor;
        
		StringCache.builder.Length = 0;

		// Three states: claimed shows the received overlay in claimed colours; claimable shows the
		// claim button and particles; otherwise the status is blank and the button hidden.
		if (RevenueReady)
		{
			_stepName.color = _defaultColor;
			_questStatus.color = _defaultColor;

			if (RevenueUsed)
			{
				_claimed.alpha = 1f;
				_questProgress.color = _defaultColor;

				_cardReward.SetActive(false);

				// The reward title is blanked through the builder, then the builder is refilled
				// with the status text that is written after both branches.
				StringCache.builder.Length = 0;
				_questRewardTitle.SetText(StringCache.builder.Append(string.Empty));

				StringCache.builder.Length = 0;
				StringCache.builder.Append(_loc.Get("Recieved"));

				_questProgress.color = _claimedColor;
				_questName.color = _claimedColor;
				_questStatus.color = _claimedColor;
				_slider.color = _claimedColor;

				this.HideParticles();
			}
			else
			{
				_questProgress.color = _currentColor;

				_claimButton.SetActive(true);

				StringCache.builder.Append(_loc.Get("Claim"));
                
				ShowParticles();
			}

			_questStatus.SetText(StringCache.builder);
		}
		else
		{
			_questStatus.SetText(string.Empty);
			_questProgress.color = _noColor;
            
			_claimButton.SetActive(false);
			this.HideParticles();
		}

		// The mark shows only while the step reward can be claimed but has not been yet.
		_hasRevenueMark.gameObject.SetActive(RevenueReady && !RevenueUsed);
	}
    
	private void OnDestroy()
	{
		_claimButton.onClick.RemoveAllListeners();
	}

	private void Claim()
	{
		// The reward is claimed only when ready and unclaimed; any other press sends the player
		// towards a match instead.
		if (RevenueReady && !RevenueUsed)
		{
			var rewardList = SharedLogicCommand.DesertWarsQuestsModule.ClaimStepReward(CareerStepDef.Id);

			var popup = _gui.Show<QuestRewardPopupScreen>();
			// The page refresh waits for the popup's callback, so the next current step is shown
			// after the rewards.
			popup.SetRewards(rewardList, () =>
			{
				_careerPage.OnStepComplete();
			});
            
			this.HideParticles();
		}
		else
		{
			// Until the tutorial flag is set, this starts a Team Deathmatch level directly; after
			// that it opens the lobby screen.
			if (!_tutorialModule.WentToBattleWithShotgun)
			{
				GameModePicker.GameMode = GameMode.TeamDeathmatch;
				_levelInitializer.LoadLevel();
			}
			else
			{
				_gui.Show<LobbyScreen>();
			}
		}
	}

	public void OnTransitionFinished()
	{
		// Shown by CareerPage after a step completes; the next Init hides it again.
		_onNewStep.SetActive(true);
	}

	public void ShowParticles()
	{
		// emissionsRates is indexed in step with _particles, so it needs at least as many entries.
		for (int i = 0; i < _particles.Length; i++)
		{
			ParticleSystem ps = _particles[i];

			ParticleSystem.EmissionModule em = ps.emission;
			em.rateOverTime = new ParticleSystem.MinMaxCurve(emissionsRates[i]);

			ps.Play();
		}
	}

	public void HideParticles()
	{
		for (int i = 0; i < _particles.Length; i++)
		{
			ParticleSystem ps = _particles[i];

			ParticleSystem.EmissionModule em = ps.emission;
			// Emission is zeroed and live particles, children's included, are cleared so none
			// linger on a hidden or claimed item.
			em.rateOverTime = new ParticleSystem.MinMaxCurve(0f);

			ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		}
	}

	/// <summary>
	/// Both properties query the module on each read, so the UI reflects its state at the time of
	/// the call.
	/// </summary>
	private bool RevenueReady => _questModule.CanClaimStepReward(CareerStepDef.Id);

	private bool RevenueUsed => _questModule.IsCareerStepClaimed(CareerStepDef.Id);
}
