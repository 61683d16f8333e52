/*
 * Keeps one chest slot's UI in step with the chest slots module. Awake injects dependencies and
 * subscribes to slot changes, and Init sets the slot id, finds the parent main menu screen and
 * pulls the current state. OnSlotsChanged caches the slot info and flags an animation when a chest
 * newly appears. Update redraws every frame from that cache and the remaining open time, and plays
 * the new-chest animation once the main menu is on top with no dialog. A click opens the shop for
 * an empty slot, opens a ready chest through a shared-logic command, or shows chest info.
 */
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

public partial class ChestSlot : MonoBehaviour
{
    /// <summary>
    /// Filled by BuildUp in Awake, so none of these can be used before Awake runs.
    /// </summary>
    [Inject] private ChestSlotsModule _chestSlotsModule;
    [Inject] private DesertWarsChestModule _chestModule;
    [Inject] private SharedTime _sharedTime;
    [Inject] private Purchaser _purchaser;
    [Inject] private Gui _gui;

    [SerializeField] private Button SlotButton;
    [SerializeField] private GameObject Plus;
    [SerializeField] private GameObject ChestBlock;
    [SerializeField] private GameObject IsOpening;
    [SerializeField] private GameObject SpeedUpButton;
    [SerializeField] private GameObject NotOpening;
    [SerializeField] private GameObject Glow;
    [SerializeField] private Image Icon;
    // By the chest's rarity.
    [SerializeField] private ChestInfo[] ChestInfos;
    [SerializeField] private TextMeshProUGUI OpenTime;
    [SerializeField] private TextMeshProUGUI TimeLeft;
    [SerializeField] private ShaderAnimator _shaderAnimator;
    [SerializeField] private Animator _animator;

    private int slotId;
    private DesertWars.MainMenuScreen _mainMenuScreen;
    private ChestSlotInfo slotInfo;
    private ChestDef chestDef;
    private bool needAnimation;
    private readonly System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);
        _chestSlotsModule.OnSlotsChanged.Subscribe(OnSlotsChanged);
        SlotButton.onClick.AddListener(OnClick);
    }

    public void Init(int _slotId)
    {
        slotId = _slotId;
        _mainMenuScreen = GetComponentInParent<DesertWars.MainMenuScreen>();
        OnSlotsChanged();
    }

    private void OnDestroy()
    {
        // Matches the subscription made in Awake, so a destroyed slot stops getting change
        // callbacks.
        _chestSlotsModule.OnSlotsChanged.Unsubscribe(OnSlotsChanged);
    }

    private void OnSlotsChanged()
    {
        // Read before the refresh so the step from empty to filled can be detected.
        bool hadChest = slotInfo.HasChest;
        
        // update the info
        slotInfo = _chestSlotsModule.GetSlotInfo(slotId);

        // The definition is loaded only on that step, so chestDef stays as it is while the slot
        // keeps a chest.
        if (slotInfo.HasChest && !hadChest)
        {
            chestDef = _chestModule.GetChestByTag(slotInfo.ChestTag);
            needAnimation = true;
        }
    }

    private void Update()
    {
        Plus.SetActive(!slotInfo.HasChest);
        ChestBlock.SetActive(slotInfo.HasChest);

        if (slotInfo.HasChest)
        {
            // ChestRarity is used directly as an index, so every rarity needs an entry in
            // ChestInfos.
            Icon.sprite = ChestInfos[chestDef.ChestRarity].Icon;
            // The remaining time depends on whether any subscription is active, so the countdown
            // can change when that state changes.
            var timeToOpen = _chestSlotsModule.RemainingToOpenTime(slotId, _sharedTime.Now, _purchaser.IsAnySubscriptionActive());
            // The opening view and speed-up button show only while time remains and the chest is
            // opening. NotOpening covers time remaining with the timer not started, and Glow
            // covers zero or less.
            IsOpening.SetActive(timeToOpen.Ticks > 0 && slotInfo.IsOpening);
            SpeedUpButton.SetActive(timeToOpen.Ticks > 0 && slotInfo.IsOpening);

            // The builder is reused every frame. Clearing Length resets it without a new
            // allocation, and the same text feeds both labels.
            stringBuilder.Length = 0;
            stringBuilder.AppendFormat("{0}h {1}m {2}s", timeToOpen.Hours, timeToOpen.Minutes, timeToOpen.Seconds);

            OpenTime.SetText(stringBuilder);
            TimeLeft.SetText(stringBuilder);

            NotOpening.SetActive(timeToOpen.Ticks > 0 && !slotInfo.IsOpening);

            var open = timeToOpen.Ticks <= 0;
            Glow.SetActive(open);
        }

        // The animation waits until the main menu is the top screen with no dialog. Clearing the
        // flag afterwards makes it play once per new chest.
        if (!_gui.AnyVisibleDialog && _gui.TopScreen == _mainMenuScreen && needAnimation)
        {
            AnimateNewChest();
            needAnimation = false;
        }
    }

    void OnClick()
    {
        if (!slotInfo.HasChest)
        {

            var shopScreen = _gui.Show<DesertWars.PremiumShopScreen>();
            shopScreen.ShowChestsScreen();
            // CameFrom is a static field on the shop screen type, set here to mark where this
            // visit began.
            DesertWars.PremiumShopScreen.CameFrom = "EmptyChestSlot";
        }
        else
        {
            var infoTime = _chestSlotsModule.RemainingToOpenTime(slotId, _sharedTime.Now, _purchaser.IsAnySubscriptionActive());
            if (infoTime.Ticks <= 0)
            {
                // Read before the open command, so the popup receives the tag of the chest being
                // opened.
                var info = _chestSlotsModule.GetSlotInfo(slotId);
                var rewards = SharedLogicCommand.ChestSlotsModule.TryOpenChest(slotId, _purchaser.IsAnySubscriptionActive());
                var popup = _gui.Show<DesertWars.ChestPopupScreen>(GuiScreenType.Dialog, false);
                popup.ShowRewards(info.ChestTag, rewards);
            }
            else
            {

                var popup = _gui.Show<DesertWars.ChestPopupScreen>(GuiScreenType.Dialog, false);
                popup.ShowChestInfo(slotId);
            }
        }
    }

    /// <summary>
    /// Lets the animation be played from the component's context menu in the editor.
    /// </summary>
    [ContextMenu("Try animate")]
    public void AnimateNewChest()
    {
        _shaderAnimator.DoAnimations();
        _animator.Play("NewChest");
    }
}
