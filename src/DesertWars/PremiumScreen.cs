/*
 * Lists the premium packs and shows how long the active premium has left. Awake injects
 * dependencies, subscribes to premium purchases and starts DoStart. DoStart waits for the
 * purchaser to initialize and then creates one tile per pack. A purchase event is deferred one
 * frame, then shows a congratulation box and closes the screen. PremiumScreenItem is a single pack
 * tile whose price comes from the purchaser and whose click starts the store purchase.
 */
using System;
using System.Collections;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{

    public partial class PremiumScreen : MonoBehaviour
    {
        [Dependency] private Gui _gui;

        [Dependency] private PremiumModule          _premiumModule;
        [Dependency] private SharedTime             _sharedTime;
        [Dependency] private LocalizationData       _localizationData;
        [Dependency] private Purchaser          _purchaser;
        [Dependency] private LineData               _lineData;
        [Dependency] private LordaraLib.SharedLogic.Definitions            _definitions;
        
        [SerializeField] PremiumShopItem _premiumScreenItemPrefab;
        [SerializeField] TMP_Text _remainTime;
        [SerializeField] GameObject _blocker;
        [SerializeField] Image _image;
        [SerializeField] GameObject _noAdsTxt;
        [SerializeField] RectTransform _perksBackground;
        [SerializeField] Transform _container;

        void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            _premiumModule.OnBuyPremium.Subscribe(DelayedUpdateMode);
            // Passing true includes inactive buttons, so each one gets the click sound.
            foreach (var button in GetComponentsInChildren<Button>(true))
            {
                button.onClick.AddListener(() => DarkTonic.MasterAudio.MasterAudio.PlaySound("UiClick"));
            } 
            _noAdsTxt.SetActive(true);
            // The height is set to 450 and the current width is kept.
            _perksBackground.sizeDelta = new Vector3(_perksBackground.rect.width, 450, 0);
            StartCoroutine(DoStart());
        }

        IEnumerator DoStart()
        {
            // The blocker is raised and the coroutine yields one frame at a time until the
            // purchaser is ready.
            while (!_purchaser.IsInitialized())
            {
                _blocker.SetActiveFast(true);
                yield return null;
            }
            
            for (int i = 0; i < _definitions.PremiumPackDefs.Count; i++)
            {
                // Packs whose Id contains "test" are skipped.
                if (_definitions.PremiumPackDefs[i].Id.Contains("test"))
                {
                    continue;
                }
                PremiumShopItem item = Instantiate(_premiumScreenItemPrefab, _container, false);
                item.Def = _definitions.PremiumPackDefs[i];
                // The index counts skipped packs, so if the pack at index 1 is skipped, no tile is
                // marked as best offer.
                if (i == 1)
                {
                    item.SetAsBestOffer();
                }
            }
            // The template is hidden only after the loop, so the clones are copied while it is
            // still active.
            _premiumScreenItemPrefab.gameObject.SetActive(false);
            _blocker.SetActiveFast(false);
        }
        void OnDestroy()
        {
            _premiumModule.OnBuyPremium.Unsubscribe(DelayedUpdateMode);
        }

        void DelayedUpdateMode()
        {
            StartCoroutine(DelayedUpdateModeCoroutine());
        }

        /// <summary>
        /// UpdateMode runs one frame after the purchase event.
        /// </summary>
        IEnumerator DelayedUpdateModeCoroutine()
        {
            yield return null;
            UpdateMode();
        }

        public void Update()
        {
            DateTime now = _sharedTime.Now;
            TimeSpan finishedTimeSpan = _premiumModule.TimeToFinish(now);
            // For example, 2 days and 3 hours uses the days format with the day count, its
            // declined word, then hours, minutes and seconds. Under one day, only hours, minutes
            // and seconds are shown.
            bool withDays = finishedTimeSpan.Days > 0;
            if (withDays)
            {
                _remainTime.text = string.Format(_localizationData.Get("premium_timer_days"), finishedTimeSpan.Days, (finishedTimeSpan.Days.GetDeclension(_localizationData.Get("day_nominativ"), _localizationData.Get("day_genetiv"),_localizationData.Get("day_plural"))), finishedTimeSpan.Hours, finishedTimeSpan.Minutes, finishedTimeSpan.Seconds);
            }
            else
            {
                _remainTime.text = string.Format(_localizationData.Get("premium_timer"), finishedTimeSpan.Hours, finishedTimeSpan.Minutes, finishedTimeSpan.Seconds);
            }
            // The fill shrinks as premium runs out: a progress of 0.25 gives 0.75.
            _image.fillAmount = 1 - (float)_premiumModule.NormalizedProgress(now);
        }

        public void Close()
        {
            _gui.Hide(gameObject, false);
        }

        void UpdateMode()
        {
            Debug.Log("UpdateMode");
            var messageBoxDef = new GenericMessageBoxDef();
            messageBoxDef.Icon = "icon_premium_crown";
            messageBoxDef.Caption = _localizationData.Get("Congratulations");
            messageBoxDef.Description = _localizationData.Get("premium_activated");
            messageBoxDef.ButtonALabel = _localizationData.Get("common_ok");
            // The OK action does nothing, and the screen closes right after the box is shown.
            messageBoxDef.ButtonAAction = () => { };

            GenericMessageBoxScreen.Show(messageBoxDef);
            Close();
        }
    }
    public partial class PremiumScreenItem : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
    {
        [Dependency] private Purchaser _purchaser;
        [Dependency] private SpritesDatabase _spritesDatabase;
        [SerializeField] private TMP_Text Price;
        [SerializeField] private LocalizeTextmeshProUGUI Name;
        [SerializeField] private Image Icon;
        [SerializeField] private bool _clickable = true;
        private PremiumPackDef _def;

        public void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            // Prices arrive asynchronously, so the tile refreshes when the products load.
            // OnDestroy removes this handler.
            _purchaser.OnProductsLoaded += UpdatePrice;
        }

        public void OnDestroy()
        {
            _purchaser.OnProductsLoaded -= UpdatePrice;
        }

        void UpdatePrice()
        {
            // The method returns early until Def is assigned.
            if (_def == null || Price == null)
            {
                return;
            }
            Price.text = _purchaser.GetPriceString(_def.Id, 1);
        }

        /// <summary>
        /// A null value would throw at _def.Name, and the price may stay empty until the products
        /// load.
        /// </summary>
        public PremiumPackDef Def
        {
            set
            {
                _def = value;
                Name.Key = _def.Name;
                Icon.sprite = _spritesDatabase.GetSprite(_def.Icon);
                UpdatePrice();
            }
        }

        public void OnClickBuy()
        {
            if (!_clickable)
                return;
            if (Price == null)
                return;
            _purchaser.BuyProductID(_def.Id); 
        }

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!_clickable)
                return;
            if (Price == null)
                return;
            // OnClickBuy repeats the same guards before calling BuyProductID.
            OnClickBuy();
        }
    }
}
