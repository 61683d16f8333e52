/*
 * Shows one career quest row and lets the player claim its reward. Init looks up the quest
 * definition and its current state, then fills the name, the progress text and bar, the reward art
 * and the status colours. Claim either claims the reward and opens a reward popup whose callback
 * re-runs Init and refreshes the parent CareerStepItem, or sends the player to a battle or quest
 * screen. Services are resolved once, on first use. Every text is built in the shared
 * StringCache.builder, which is cleared before each use.
 */
using System;
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

using S;

public partial class CareerStepQuestItem : MonoBehaviour
{
    [SerializeField] private Button _claimButton;
    [SerializeField] private TextMeshProUGUI _questName;
    [SerializeField] private TextMeshProUGUI _questProgress;
    [SerializeField] private TextMeshProUGUI _questRewardTitle;
    [SerializeField] private TextMeshProUGUI _questStatus;
    [SerializeField] private TextMeshProUGUI _questReward;
    [SerializeField] private TextMeshProUGUI _cardAmount;
    [SerializeField] private GameObject _cardReward;
    [SerializeField] private GameObject _moneyReward;
    [SerializeField] private CanvasGroup _claimed;
    [SerializeField] private Image _slider;
    [SerializeField] private Image _cardIcon;
    [SerializeField] private Image _cardRarity;
    [SerializeField] private Image _cardFrameRarity;
    [SerializeField] private Image _hasRevenueMark;
    /// <summary>
    /// Colour roles: _completed always tints the slider and tints finished names; _claimedColor
    /// overrides every element once the reward was used; _inProgress tints progress text on rows
    /// that are not the current step.
    /// </summary>
    [SerializeField] private Color _completed;
    [SerializeField] private Color _defaultColor;
    [SerializeField] private Color _claimedColor;
    [SerializeField] private Color _inProgress;
    [SerializeField] private Color _transparent;

    private LocalizationData _loc;
    private Definitions _definitions;
    private DesertWarsQuestsModule _questsModule;
    private SpritesDatabase _spritesDatabase;
    private Rarity _rarity;
    private Gui _gui;
    private TutorialModule _tutorialModule;
    private LevelInitializer _levelInitializer;
    private CarsModule _carsModule;
    private WeaponsModule _weaponsModule;
    /// <summary>
    /// Kept from the last Init so that the claim popup callback and DebugIncrease can re-run Init
    /// with the same arguments.
    /// </summary>
    private bool _isCurrentStep;
    private CareerStepItem _careerStep;

    /// <summary>
    /// A non-null _loc marks that every service was resolved, so later calls from Awake or Init
    /// return at once.
    /// </summary>
    private void ResolveDependencies()
    {
        if (_loc != null) {
            return;
        }
        _loc = ContainerHolder.Container.Resolve<LocalizationData>();
        _definitions = ContainerHolder.Container.Resolve<Definitions>();
        _questsModule = ContainerHolder.Container.Resolve<DesertWarsQuestsModule>();
        _spritesDatabase = ContainerHolder.Container.Resolve<SpritesDatabase>();
        _rarity = ContainerHolder.Container.Resolve<Rarity>();
        _gui = ContainerHolder.Container.Resolve<Gui>();
        _tutorialModule = ContainerHolder.Container.Resolve<TutorialModule>();
        _levelInitializer = ContainerHolder.Container.Resolve<LevelInitializer>();
        _carsModule = ContainerHolder.Container.Resolve<CarsModule>();
        _weaponsModule = ContainerHolder.Container.Resolve<WeaponsModule>();
    }

    /// <summary>
    /// Holds the state fetched at the last Init; RevenueReady and RevenueUsed read it, so they only
    /// see module changes after Init runs again.
    /// </summary>
    public QuestState QuestState { get; set; }
    
    public QuestDef QuestDef { get; set; }

    private void Awake()
    {
        ResolveDependencies();
        _claimButton.onClick.AddListener(Claim);
    }

    /// <summary>
    /// A null or empty questId hides the row and clears QuestDef. Otherwise questId, RevenueId and
    /// any RevenueId2 must be keys of their dictionaries, because the indexers throw
    /// KeyNotFoundException on a missing key.
    /// </summary>
    public void Init(CareerStepItem parent, string questId, bool isCurrentStep)
    {
        if (string.IsNullOrEmpty(questId))
        {
            gameObject.SetActive(false);
            QuestDef = null;
            return;
        }

        gameObject.SetActive(true);
        ResolveDependencies();
        
        QuestDef = _definitions.QuestDefDict[questId];
        QuestState = _questsModule.GetQuestStateCopy(QuestDef.Id);

        _isCurrentStep = isCurrentStep;
        _careerStep = parent;

        _questName.SetText(QuestScreen.GetLocalizedQuestDescription(QuestDef, QuestState, _loc));

        // Rows are re-initialised after claims, so the reward, claimed and button visuals are
        // reset here and re-derived below.
        _cardReward.SetActive(true);
        _moneyReward.SetActive(false);
        _claimed.alpha = 0f;
        _claimButton.SetActive(false);
        // StringCache.builder is shared, so it is cleared before each text is built to keep
        // earlier contents out.
        StringCache.builder.Length = 0;

        var rewardDef = _definitions.ChestsRewardDefDict[QuestDef.RevenueId];

        SetReward(rewardDef);
        
        // Both rewards write to the same widgets, so a second reward overwrites the first one's
        // name, amount, icon and rarity colours.
        if (!String.IsNullOrEmpty(QuestDef.RevenueId2))
        {
            rewardDef = _definitions.ChestsRewardDefDict[QuestDef.RevenueId2];
            SetReward(rewardDef);
        }

        StringCache.builder.Length = 0;
        // Upgrade quests show binary progress. With Amount 5, Completed 3 gives "0/1" and fill 0,
        // while Completed 5 gives "1/1" and fill 1.
        if (QuestDef.QuestType == "UpgradeAnyCarToLevel" ||
            QuestDef.QuestType == "UpgradeCarToLevel" ||
            QuestDef.QuestType == "UpgradeAnyWeaponToLevel" ||
            QuestDef.QuestType == "UpgradeWeaponToLevel")
        {
            StringCache.builder.Append(QuestState.Completed >= QuestDef.Amount ? "1/1" : "0/1");

            _slider.fillAmount = QuestState.Completed >= QuestDef.Amount ? 1 : 0;
        }
        else
        {
            // Other quests show raw counts. Completed 3 of Amount 5 gives "3/5" and fill 0.6.
            // Image.fillAmount clamps values above 1, so Completed 7 still draws a full bar.
            StringCache.builder.ConcatFormat("{0}/{1}", QuestState.Completed, QuestDef.Amount);
            

            _slider.fillAmount = (float)QuestState.Completed / QuestDef.Amount;
        }
            

        _questProgress.SetText(StringCache.builder);
        _slider.color = _completed;

        StringCache.builder.Length = 0;
        _questRewardTitle.SetText(StringCache.builder.Append(_loc.Get("QuestRevenue")));

        StringCache.builder.Length = 0;
        _questName.color = _defaultColor;
        _questStatus.color = _defaultColor;
        

        // There are three outcomes. Ready and used gives the claimed look with the "Recieved"
        // status. Ready and unused shows the button with "Claim". Not ready shows "forward" and
        // the button, which in Claim navigates instead of claiming.
        if (RevenueReady)
        {
            _questName.color = _completed;
            if (RevenueUsed)
            {
                _claimed.alpha = 1f;
                _questProgress.color = _claimedColor;
                _questName.color = _claimedColor;
                _questStatus.color = _claimedColor;
                _slider.color = _claimedColor;
                _cardReward.SetActive(false);
                StringCache.builder.Length = 0;
                // A claimed row hides the card and blanks the reward title.
                _questRewardTitle.SetText(StringCache.builder.Append(String.Empty));
                StringCache.builder.Length = 0;
                StringCache.builder.Append(_loc.Get("Recieved"));
            }
            else
            {
                _questProgress.color = _completed;
                _claimButton.SetActive(true);
                StringCache.builder.Append(_loc.Get("Claim"));
            }
            _questStatus.SetText(StringCache.builder);
        }
        else
        {
            StringCache.builder.Length = 0;
            StringCache.builder.Append(_loc.Get("forward"));
            _questStatus.SetText(StringCache.builder);
            _questProgress.color = !isCurrentStep ? _inProgress : _defaultColor;
            _claimButton.SetActive(true);
        }

        // The mark is visible only while the reward can be claimed but has not been.
        _hasRevenueMark.gameObject.SetActive(RevenueReady && !RevenueUsed);
    }

    /// <summary>
    /// Fills the reward widgets from ItemType. Currency types show "+N" with a 60x60 icon. Tokens
    /// show "xN" with a 100x100 icon and rarity colours, and their item is searched among cars
    /// first and then weapons. An unmatched ItemType only makes the rarity images transparent and
    /// leaves the other widgets as they were.
    /// </summary>
    private void SetReward(ChestsRewardDef rewardDef)
    {
        StringCache.builder.Length = 0;
        _cardRarity.color = _transparent;
        _cardFrameRarity.color = _transparent;

        switch (rewardDef.ItemType)
        {
            case "real":
                _questReward.SetText(StringCache.builder.Append(_loc.Get("bank_real")));
                
                StringCache.builder.Length = 0;
                _cardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", rewardDef.Amount));
                _cardIcon.sprite = _spritesDatabase.GetSprite("money_hard");
                _cardIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
                break;
            case "ingame":
                _questReward.SetText(StringCache.builder.Append(_loc.Get("bank_inapp")));
                
                StringCache.builder.Length = 0;
                _cardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", rewardDef.Amount));
                _cardIcon.sprite = _spritesDatabase.GetSprite("money_soft");
                _cardIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
                break;
            case "chestMoney":
                _questReward.SetText(StringCache.builder.Append(_loc.Get("ChestPoints")));
                
                StringCache.builder.Length = 0;
                _cardAmount.SetText(StringCache.builder.ConcatFormat("+{0}", rewardDef.Amount));
                _cardIcon.sprite = _spritesDatabase.GetSprite("money_chest");
                _cardIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
                break;
            case "tokens":
                BaseItem item = _definitions.CarDefs.FirstOrDefault(c => c.Id == rewardDef.ItemId);

                if (item == null)
                {
                    item = _definitions.WeaponDefs.FirstOrDefault(w => w.Id == rewardDef.ItemId );
                }

                StringCache.builder.Append(_loc.Get(item.Name));
                _questReward.SetText(StringCache.builder);

                StringCache.builder.Length = 0;
                _cardAmount.SetText(StringCache.builder.ConcatFormat("x{0}", rewardDef.Amount));
        
                _cardIcon.sprite = _spritesDatabase.GetSprite(item.Icon);
                _cardRarity.color = _rarity.GetRarity(item.Rarity).ColorWithAlpha;
                _cardFrameRarity.color = _rarity.GetRarity(item.Rarity).Color;
                _cardIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
                break;
        }
    }

    /// <summary>
    /// True once the count reaches the target, for example Completed 5 with Amount 5.
    /// </summary>
    public bool RevenueReady => QuestState.Completed >= QuestDef.Amount;

    public bool RevenueUsed => QuestState.RevenueUsed;

    /// <summary>
    /// A ready, unclaimed reward is claimed through the shared-logic command. The returned items go
    /// to the popup, and its callback redraws this row and the parent step. Any other press
    /// navigates: to a TeamDeathmatch level while the tutorial flag WentToBattleWithShotgun is
    /// false, otherwise to wherever QuestScreen.GoTo leads for this quest.
    /// </summary>
    private void Claim()
    {
        if (RevenueReady && RevenueUsed == false)
        {
            var useItems = SharedLogicCommand.DesertWarsQuestsModule.ClaimQuestReward(QuestDef.Id);
            var popUp = _gui.Show<QuestRewardPopupScreen>(GuiScreenType.Quest);
            popUp.SetRewards(useItems, () =>
            {
                Init(_careerStep, QuestDef.Id, _isCurrentStep);
                _careerStep.UpdateItem();
            });
            GameStatistics.OnCareerQuestClaimed(QuestDef.Id);
        }
        else
        {
            if (_tutorialModule.WentToBattleWithShotgun == false)
            {
                GameModePicker.GameMode = GameMode.TeamDeathmatch;
                _levelInitializer.LoadLevel();
            }
            else
            {
                QuestScreen.GoTo(QuestDef, QuestState, _gui, _carsModule, _weaponsModule, _loc);
            }
        }
    }

    /// <summary>
    /// Reachable from the component's Inspector context menu. It adds 1 to the quest count and
    /// redraws the row.
    /// </summary>
    [ContextMenu("DebugIncrease")]
    public void DebugIncrease()
    {
        SharedLogicCommand.DesertWarsQuestsModule.DebugIncrementQuestById(QuestDef.Id, 1);
        Init(_careerStep, QuestDef.Id, _isCurrentStep);
    }
}
