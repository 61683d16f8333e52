/*
 * Banner for a timed package offer. SetOffer looks up the offer definition, shows the icon image
 * whose sprite name matches, copies that image to the shadow and writes the localized name. Update
 * refreshes the countdown whenever the shared clock's second changes, hides the timer and
 * background once the remaining time is negative, and pulses the glow alpha every frame. A click
 * opens the offer screen filtered by type and logs a shop statistic, but only once the purchaser
 * is initialized.
 */
using System;
using System.Text;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

public partial class PackageOfferBanner : MonoBehaviour
{
    [Inject] private LordaraLib.SharedLogic.Definitions _defs;
    [Inject] private LocalizationData _loc;
    [Inject] private Purchaser _purchaser;
    [Inject] private Gui _gui;
    [Inject] private GameStatisticsModule _gameStatisticsModule;
    [Inject] private SharedTime _sharedTime;
    [Inject] private OffersModule _offersModule;

    [SerializeField] private Button _button;
    [SerializeField] private Image[] _offerImages;
    [SerializeField] private Image _shadow;
    [SerializeField] private TextMeshProUGUI[] _packageName;
    [SerializeField] private Image _bg;
    [SerializeField] private TextMeshProUGUI[] _timer;
    [SerializeField] private Image[] _glows;

    private OfferState _offer;
    private OfferDef _offerDef;
    /// <summary>
    /// -1 never matches a clock second (0–59), so the first Update always refreshes the timer.
    /// </summary>
    private int _seconds = -1;
    private TimeSpan _timeLeft;
    private readonly StringBuilder _stringBuilder = new StringBuilder();

    private void Awake()
    {
        _button.onClick.AddListener(OnClick);
        ContainerHolder.Container.BuildUp(this);
    }

    public void SetOffer(OfferState offer)
    {
        ContainerHolder.Container.BuildUp(this);
        _offer = offer;
        _offerDef = _defs.OfferDefDict[offer.OfferId];

        for (int i = 0; i < _offerImages.Length; i++)
        {
            // If several images match, the last one sets the shadow; if none match, the shadow
            // keeps its previous sprite.
            _offerImages[i].gameObject.SetActive(_offerDef.Icon == _offerImages[i].sprite.name);

            if (_offerImages[i].gameObject.activeSelf)
            {
                _shadow.sprite = _offerImages[i].sprite;
                _shadow.rectTransform.sizeDelta = _offerImages[i].rectTransform.sizeDelta;
                _shadow.rectTransform.position = _offerImages[i].rectTransform.position;
            }
        }

        for (int i = 0; i < _packageName.Length; i++)
        {
            _packageName[i].SetText(_loc.Get(_offerDef.BannerName));
        }
    }

    private void OnClick()
    {
        if (!_purchaser.IsInitialized()) return;

        OfferScreen offerScreen = _gui.Show<OfferScreen>();
        offerScreen.ShowOffersFilteredBy(_offerDef.OfferType);
        GameStatistics.OnShopItemClick(_offerDef.Id, _gui.TopScreen.name, _gameStatisticsModule.GetTotalSessions());
    }

    private void Update()
    {
        // Only the seconds field is compared, so the text is rebuilt once each time the second
        // changes.
        if (_seconds != _sharedTime.Now.Second)
        {
            _timeLeft = _offersModule.RemainTime(_offer, _sharedTime.Now);
            // Zero remaining time still counts as running and is displayed.
            if (_timeLeft.Ticks < 0)
            {
                _bg.enabled = false;
                for (int i = 0; i < _timer.Length; i++)
                {
                    _timer[i].enabled = false;
                }
            }
            else
            {
                _bg.enabled = true;

                for (int i = 0; i < _timer.Length; i++)
                {
                    _timer[i].enabled = true;
                    _stringBuilder.Length = 0;
                    // The text is rebuilt for each timer label in the array.
                    _stringBuilder.ConcatFormat(_loc.Get("Package_TimeTillEnd"), _timeLeft.FormatTime(_loc).ToString());
                    _timer[i].SetText(_stringBuilder);
                }
            }
            _seconds = _sharedTime.Now.Second;
        }

        // PingPong over 0..2 divided by 2 gives 0..1 over a four-second cycle. For example, at
        // time 1, t is 0.5, so 1 − 0.25 = 0.75 and alpha is 0.225. At time 0 alpha is 0.3, and at
        // time 2 it is 0.
        float t = Mathf.PingPong(Time.unscaledTime, 2) / 2;
        t = 1 - t * t;
        for (int i = 0; i < _glows.Length; i++)
        {
            Color color = _glows[i].color;
            color.a = 0.3f * t;
            _glows[i].color = color;
        }
    }
}
