/*
 * Runs the play button on the lobby screen and swaps its normal and pressed graphics as the
 * pointer goes down and up. A click either loads a team deathmatch level straight away or opens
 * the lobby screen, depending on a tutorial flag. The [Inject] fields are filled in Awake before
 * the click listener is added. Every assignment to State re-applies the visuals, so the lifecycle
 * hooks and pointer handlers keep the graphics in step. The chest helpers try an instant open
 * through a shared-logic command. A reward list goes to the chest animator, and a null result
 * opens a message box that leads to the premium shop.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DesertWars
{
    [RequireComponent(typeof(Button))]
    public partial class PlayButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private GameObject _normal;
        [SerializeField] private GameObject _pressed;
        [SerializeField] private Transform _content;

        [Inject] private TutorialModule _tutorialModule;
        [Inject] private LocalE2CLevelController _levelInitializer;
        [Inject] private Gui _gui;
        [Inject] private Purchaser _purchaser;
        [Inject] private ChestSlotsModule _chestSlotsModule;
        [Inject] private DesertWarsChestModule _chestModule;
        [Inject] private ChestAnimator _chestAnimator;
        [Inject] private LocalizationData _localizationData;

        private Button _playButton;
        private ButtonState _state;

        void Awake()
        {
            // Fills the [Inject] fields; Play and the chest helpers depend on them being set.
            ContainerHolder.Container.BuildUp(this);
            _playButton = GetComponent<Button>();
            _playButton.onClick.AddListener(Play);
        }

        private void OnEnable()
        {
            // Resetting on enable and disable keeps a button that was hidden mid-press from coming
            // back sunk.
            State = ButtonState.Normal;
        }

        private void OnDisable()
        {
            State = ButtonState.Normal;
        }

        private void OnDestroy()
        {
            // Removes every listener on this Button, including any added by other components.
            _playButton.onClick.RemoveAllListeners();
        }

        private void Play()
        {
            // While the flag is false, the game mode is set before LoadLevel so that the level
            // loads as team deathmatch.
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

        void InstantOpenChest(int slotId)
        {
            // The active-subscription flag is passed to the open call; a null result is treated as
            // not enough currency.
            List<ChestsRewardDef> received = SharedLogicCommand.ChestSlotsModule.TryInstantOpenAndGiveRewardsFromChest(slotId, _purchaser.IsAnySubscriptionActive());
            if (received != null)
            {
                // The slot's chest tag picks the chest definition that the animator shows.
                ShowRewards(_chestSlotsModule.GetSlotInfo(slotId).ChestTag, received);
            }
            else
            {
                GoToPremiumShop();
            }
        }

        public void ShowRewards(string chestTag, List<ChestsRewardDef> rewards)
        {
            ChestDef chestDef = _chestModule.GetChestByTag(chestTag);
            ShowRewards(chestDef, rewards);
        }

        public void ShowRewards(ChestDef def, List<ChestsRewardDef> rewards)
        {
            // Casts the numeric rarity straight to ChestType, so the two must share the same
            // numbering.
            _chestAnimator.ShowChest((ChestType)def.ChestRarity, def, rewards);
        }

        private void GoToPremiumShop()
        {
            var messageScreenDef = new LordaraLib.UI.GenericMessageBoxDef();
            messageScreenDef.Icon = "message_box_assert";
            // The localized template receives the localized currency name as its first argument.
            messageScreenDef.Description = string.Format(_localizationData.Get("NotEnoughMoney"), _localizationData.Get("bank_real_genetiv"));
            // Cancel and tap-anywhere get empty actions, so they run no extra code.
            messageScreenDef.ButtonAAction = () => { };
            messageScreenDef.ButtonALabel = _localizationData.Get("common_cancel");
            messageScreenDef.ButtonBAction = () =>
            {
                _gui.Show<PremiumShopScreen>(GuiScreenType.Dialog).ShowCrystalsScreen();
                // CameFrom is assigned after the shop screen has been shown and switched to the
                // crystals tab.
                PremiumShopScreen.CameFrom = "NotEnoughCrystals";
            };
            messageScreenDef.ButtonBLabel = _localizationData.Get("GoToBank");
            messageScreenDef.TapAnywhereAction = () => { };

            LordaraLib.UI.GenericMessageBoxScreen.Show(messageScreenDef);
        }


        public ButtonState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                // Visuals are re-applied on every set, even when the value is unchanged.
                UpdateState();
            }
        }

        private void UpdateState()
        {
            // Any state other than Normal or Pressed, such as Active, leaves both objects
            // inactive.
            _normal.SetActive(State == ButtonState.Normal);
            _pressed.SetActive(State == ButtonState.Pressed);

            if (State == ButtonState.Pressed)
            {
                // Pressed drops the graphic and content 5 units; other states reset them to the
                // origin.
                _pressed.transform.localPosition = new Vector3(0, -5, 0);
                _content.localPosition = new Vector3(0, -5, 0);
            }
            else
            {
                _pressed.transform.localPosition = Vector3.zero;
                _content.localPosition = Vector3.zero;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            MasterAudio.PlaySound("UiClick");
            State = ButtonState.Pressed;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            State = ButtonState.Normal;
        }
    }
}
