/*
 * Shows chest rewards one card at a time, then as a summary grid. ShowRewards starts WaitAndStart,
 * which shows the window, a stack of cards and the first reward. Each Claim plays an open
 * animation and removes one stacked card. OnFadeIn, called from outside this class, sets up the
 * current reward and advances the index. Claim stays blocked until the card raises RewardShown or
 * a speed-up timer ends. Once every reward has been claimed, Claim switches to ShowAllRewards.
 */
using System.Collections;
using System.Collections.Generic;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

public partial class RewardsPopupScreen : MonoBehaviour
{
    /// <summary>
    /// Pulses in Update. It is enabled on enable and disabled once rewards start.
    /// </summary>
    public Graphic tapToOpen;

    [SerializeField] private CanvasGroup _claimButton;
    [SerializeField] private GameObject showAllButton;
    [SerializeField] private Button okButton;
    [SerializeField] private Button speedupSmallRewards;
    [SerializeField] private Button speedupMain;
    [SerializeField] private ChestRewardItemFull _rewardCard;
    [SerializeField] private Tooltip _tooltip;
    [SerializeField] private Animator _animator;
    [SerializeField] private Animator _rewardCardAnimator;
    [SerializeField] private GameObject _background;
    [SerializeField] private GameObject window;
    [SerializeField] private List<GameObject> _cardsList;
    [SerializeField] private TextMeshProUGUI lootBoxName;
    [SerializeField] private GameObject _counterBlock;
    [SerializeField] private TextMeshProUGUI _counterText;
    [SerializeField] private GameObject allRewardsBlock;
    [SerializeField] private GridLayoutGroup allRewardsGrid;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private GameObject _rewardEmptyPrefab;
    [SerializeField] private ChestRewardItem rewardItemPrefab;

    [Inject] private Gui _gui;
    [Inject] private LocalizationData _localizationData;
    [Inject] private Definitions _definitions;
    [Inject] private MoneyModule _moneyModule;
    [Inject] private CarsModule _carsModule;
    [Inject] private WeaponsModule _weaponsModule;
    [Inject] private ChestAnimator _chestAnimator;

    /// <summary>
    /// Grid cells in creation order. Cell i hosts reward item i.
    /// </summary>
    private readonly List<GameObject> _smallEmptyRewards = new List<GameObject>();
    /// <summary>
    /// Created as needed and kept for later showings.
    /// </summary>
    private readonly List<ChestRewardItem> _smallRewardItems = new List<ChestRewardItem>();
    private readonly WaitForSeconds seconds = new WaitForSeconds(0.25f);
    private ChestDef _def;
    private List<ChestsRewardDef> _rewards;
    /// <summary>
    /// Index of the reward the next OnFadeIn will set up. Claim compares it with the reward count.
    /// </summary>
    private int currentRewardIndex;
    /// <summary>
    /// Multiplies the time step that counts down each summary item's delay.
    /// </summary>
    private float smallRewardsSpeedFactor;
    /// <summary>
    /// True while the summary runs. OnFadeIn and SpeedUp return early while it is set.
    /// </summary>
    private bool showAll;
    private Coroutine enableClaimButtonRoutine;

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);

        _claimButton.GetComponent<Button>().onClick.AddListener(Claim);
        showAllButton.GetComponent<Button>().onClick.AddListener(() => StartCoroutine(ShowAllRewards()));
        okButton.onClick.AddListener(Close);
        speedupSmallRewards.onClick.AddListener(() => smallRewardsSpeedFactor = 5);
        speedupMain.onClick.AddListener(SpeedUp);
        _rewardCard.RewardShown += OnRewardShown;

        // The grid starts with two rows, built once here.
        FillGrid();
    }

    private void FillGrid()
    {
        // Makes two rows of empty cells. ShowAllRewards puts reward i into cell i, and makes two
        // more rows when the rewards outgrow the cells.
        for (int i = 0; i < allRewardsGrid.constraintCount * 2; i++)
        {
            GameObject empty = Instantiate(_rewardEmptyPrefab, allRewardsGrid.transform);
            empty.transform.localScale = Vector3.one;
            empty.SetActive(true);
            _smallEmptyRewards.Add(empty);
        }
    }

    private void OnEnable()
    {
        _background.SetActive(false);
        window.SetActive(false);
        allRewardsBlock.SetActive(false);
        tapToOpen.enabled = true;
        // Claim is blocked until a reward card reports it has been shown.
        _claimButton.blocksRaycasts = false;
    }

    public void ShowRewards(ChestDef def, List<ChestsRewardDef> rewards)
    {
        _rewards = rewards;
        _def         = def;
        tapToOpen.enabled    = false;
        okButton.gameObject.SetActive(false);
        // Stops any earlier run, including a summary, before starting again.
        StopAllCoroutines();
        StartCoroutine(WaitAndStart());
    }

    IEnumerator WaitAndStart()
    {
        yield return null;

        window.SetActive(true);

        for (int i = 0; i < _cardsList.Count; i++)
        {
            // For example, 3 rewards and 5 cards: cards 0–2 show and cards 3–4 hide.
            _cardsList[i].SetActiveFast(i < _rewards.Count);
        }

        lootBoxName.text    = _def != null ? _localizationData.Get(_def.Name) : _localizationData.Get("Congratulations");
        currentRewardIndex  = 0;
        // The summary starts at normal speed; its speed-up button sets 5x.
        smallRewardsSpeedFactor = 1;
        // Needs at least one reward, because index 0 is read.
        SetupReward(_rewards[0]);
        _animator.speed        = 1;
        _rewardCardAnimator.speed = 1;
        _animator.Play("start", 0, 0);
        _counterText.SetText($"{1}/{_rewards.Count}");
    }

    void EnableClaimButton()
    {
        _claimButton.blocksRaycasts = true;
        _animator.speed = 1;
        _rewardCardAnimator.speed = 1;
    }

    public void Claim()
    {
        if (currentRewardIndex < _rewards.Count)
        {
            _claimButton.blocksRaycasts = false;

            // Cancels a pending speed-up unlock so it cannot unblock Claim during the new
            // animation.
            if (enableClaimButtonRoutine != null)
            {
                StopCoroutine(enableClaimButtonRoutine);
                enableClaimButtonRoutine = null;
            }

            _animator.speed        = 1;
            _rewardCardAnimator.speed = 1;

            if (currentRewardIndex == 0)
            {
                _animator.Play("open_first", 0, 0);
            }
            else
            {
                _animator.Play("open", 0, 0);
            }

            // Cards are removed from the end. With 3 rewards, claims hide cards 2, 1, then 0. With
            // more rewards than cards, the ids beyond the list are skipped.
            int rewardId = _rewards.Count - 1 - currentRewardIndex;
            if (rewardId < _cardsList.Count)
            {
                _cardsList[rewardId].SetActiveFast(false);
            }
        }
        else
        {
            showAll = true;
            StartCoroutine(ShowAllRewards());
        }
    }

    public void OnFadeIn()
    {
        if (showAll)
        {
            return;
        }
            // With 3 rewards, successive calls show 1/3, 2/3 and 3/3 and leave the index at 3,
            // after which Claim goes to the summary.
            SetupReward(_rewards[currentRewardIndex]);

            _counterBlock.SetActiveFast(true);
            _counterText.SetText($"{currentRewardIndex + 1}/{_rewards.Count}");
            currentRewardIndex++;
    }

    private void OnRewardShown()
    {
        _claimButton.blocksRaycasts = true;
    }

    IEnumerator ShowAllRewards()
    {
        _counterBlock.SetActiveFast(false);
        window.SetActive(false);

        allRewardsBlock.SetActive(true);

        speedupSmallRewards.gameObject.SetActive(true);

        lootBoxName.text = _localizationData.Get("Recieved");

        scrollRect.enabled = true;
        // Vector2.up is the top of the scroll area.
        scrollRect.normalizedPosition = Vector2.up;
        _animator.speed = 1;

        // Items from earlier showings are reused, and only the missing ones are created.
        int itemsCount = _smallRewardItems.Count;

        // add small rewards if not added yet
        for (int i = itemsCount; i < _rewards.Count; i++)
        {
            // When reward i has no cell, two more rows are added. With 4 columns, reward 8 adds
            // cells 8–15.
            if (i == _smallEmptyRewards.Count)
                FillGrid();
            ChestRewardItem rewardItem = Instantiate(rewardItemPrefab, _smallEmptyRewards[i].transform);
            rewardItem.transform.localScale = Vector3.one;
            rewardItem.gameObject.SetActive(true);
            _smallRewardItems.Add(rewardItem);
        }

        // turn off small rewards
        for (int i = 0; i < _smallRewardItems.Count; i++)
        {
            _smallRewardItems[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < _rewards.Count; i++)
        {
            _smallRewardItems[i].gameObject.SetActive(true);

            string rewardItemId = _rewards[i].ItemId;
            bool upgradeAvailable = false;
            // The upgrade flag is set only for cars and weapons, and is true when held tokens
            // reach the next or last upgrade's token price.
            if (_definitions.CarDefDict.ContainsKey(rewardItemId))
            {
                upgradeAvailable = _moneyModule.Tokens(rewardItemId) >= _carsModule.GetNextOrLastUpgrade(rewardItemId).TokenPrice;
            }
            else if (_definitions.WeaponDefDict.ContainsKey(rewardItemId))
            {
                upgradeAvailable = _moneyModule.Tokens(rewardItemId) >= _weaponsModule.GetNextOrLastUpgrade(rewardItemId).TokenPrice;
            }

            ChestRewardItemFull fullRewardItem = _smallRewardItems[i] as ChestRewardItemFull;
            if (fullRewardItem != null)
            {
                fullRewardItem.SetReward(_rewards[i]);
            }
            else
            {
                _smallRewardItems[i].UpdateReward(_rewards[i], upgradeAvailable);
            }

            // With 4 columns this fires at i = 8, 12 and so on. It waits a frame, then starts
            // ScrollDown.
            if (i > allRewardsGrid.constraintCount && i % allRewardsGrid.constraintCount == 0)
            {
                yield return null;
                StartCoroutine(ScrollDown());
            }

            // Each item takes 0.4 s at speed 1, or about 0.08 s after the 5x speed-up.
            float timer = 0.4f;

            while (timer > 0)
            {
                yield return null;
                timer -= Time.deltaTime * smallRewardsSpeedFactor;
            }
        }

        okButton.gameObject.SetActive(true);
        speedupSmallRewards.gameObject.SetActive(false);

        // Scrolling stays on only with more rewards than two rows hold. For example, 9 rewards in
        // 4 columns enables it.
        scrollRect.enabled = _rewards.Count > allRewardsGrid.constraintCount * 2;
    }

    IEnumerator ScrollDown()
    {
        while (scrollRect.normalizedPosition.y > 0.01f)
        {
            // Moves a fraction of the remaining distance each frame. The loop ends below 0.01
            // because this approach never reaches zero exactly.
            scrollRect.normalizedPosition = Vector2.Lerp(scrollRect.normalizedPosition, Vector2.zero, Time.deltaTime * 7f);
            yield return null;
        }
    }

    private void SetupReward(ChestsRewardDef reward)
    {
        _rewardCard.SetReward(reward);
        // Uses the card's tooltip type and item def as they stand after SetReward.
        _tooltip.SetupTooltip(_rewardCard.TooltipType, _rewardCard.ItemDef);
    }

    void Close()
    {
        _gui.Hide(gameObject);
        showAll = false;
        // Resets the summary flag and tells the chest animator the rewards were collected.
        _chestAnimator.OnRewardsCollected();
    }

    void Update()
    {
        var color = tapToOpen.color;
        // PingPong runs from 0 to 2 and back, so alpha swings between 0.15 and 0.55 over 4
        // seconds.
        color.a = 0.15f + 0.2f * Mathf.PingPong(Time.time, 2f);
        tapToOpen.color = color;
    }

    void OnDisable()
    {
        // Cleared so the next showing does not start in summary mode.
        showAll = false;
    }

    public void GoToGarage(ChestsRewardDef def)
    {
        Close();
        string itemId = def.ItemId;
        // Cars open the car-change view and weapons open the main-gun view, each with the item
        // selected. Any other item only closes the popup.
        if (_definitions.CarDefDict.ContainsKey(itemId))
        {
            var screen = _gui.Show<SetupCarScreen>().DoChangeCar();
            screen.OnSelect(itemId, true);
        }
        else if (_definitions.WeaponDefDict.ContainsKey(itemId))
        {
            var screen = _gui.Show<SetupCarScreen>().DoChangeMainGun();
            screen.OnSelect(itemId, true);
        }
    }

    void SpeedUp()
    {
        if (showAll)
        {
            return;
        }
        // Runs both animators at 10x and restarts the 0.25 s unlock timer. The timer replaces
        // RewardShown as the signal that unblocks Claim.
        _animator.speed           = 10;
        _rewardCardAnimator.speed = 10;
        if (enableClaimButtonRoutine != null)
        {
            StopCoroutine(enableClaimButtonRoutine);
        }
        enableClaimButtonRoutine = StartCoroutine(WaitAndEnableClaimButton());
    }

    IEnumerator WaitAndEnableClaimButton()
    {
        yield return seconds;
        _claimButton.blocksRaycasts = true;
        enableClaimButtonRoutine = null;
    }
}
