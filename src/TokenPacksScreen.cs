/*
 * Purchase screen for token packs tied to one car or weapon id. ShowPacksForItemId stores the id,
 * and OnEnable starts a coroutine that keeps a blocker up until both the purchaser is initialized
 * and an id is set, so the two may happen in either order. For an unlocked car, three pack entries
 * are cloned from a template and filled from the definitions. Otherwise, a single unlock pack is
 * shown. Clicking buys through the Purchaser and hides the screen. OnDisable clears the id, so
 * each showing needs a fresh id.
 */
using System.Collections;
using System.Linq;
using System.Text;
using DarkTonic.MasterAudio;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

public partial class TokenPacksScreen : MonoBehaviour
{
    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _onTapButton;
    /// <summary>
    /// Template for the pack entries. It stays inactive and is cloned under its own parent.
    /// </summary>
    [SerializeField] private TokenPackItem prefab;
    [SerializeField] private TokenPackItem unlockPrefab;
    [SerializeField] private GameObject _blocker;
    [SerializeField] private RectTransform _screenContainer;
    [SerializeField] private string priceFormat = "{0} {1}";

    [Inject] private Purchaser _purchaser;
    [Inject] private CarsModule _carsModule;
    [Inject] private Definitions _defs;
    [Inject] private SpritesDatabase _spriteDatabase;
    [Inject] private Rarity _rarity;
    [Inject] private LocalizationData _localizationData;
    [Inject] private GameStatisticsModule _gameStatisticsModule;
    [Inject] private Gui _gui;

    private bool _blocked;
    private string _itemId;
    /// <summary>
    /// Holds the three cloned entries. OnPackClick indexes both this array and currentPacks by the
    /// same position.
    /// </summary>
    private readonly TokenPackItem[] packItems = new TokenPackItem[3];
    private BankCardsDef[] currentPacks;
    private readonly StringBuilder _stringBuilder = new StringBuilder();

    [ContextMenu("TestBlocker")]
    public void TestBlocker()
    {
        _blocked = false;
    }

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);
        var buttons = GetComponentsInChildren<Button>(true);
        foreach (var button in buttons)
        {
            // Only buttons that exist at Awake, inactive ones included, get the click sound.
            button.onClick.AddListener(() => { MasterAudio.PlaySound("UiClick"); });
        }
        _closeButton.onClick.AddListener(Close);
        _onTapButton.onClick.AddListener(Close);
    }

    private void OnEnable()
    {
        StartCoroutine(DoStart());
    }

    private IEnumerator DoStart()
    {
        prefab.gameObject.SetActive(false);
        // Polls once per frame. _itemId is emptied in OnDisable, so a re-enabled screen waits here
        // until ShowPacksForItemId is called again.
        while (!_purchaser.IsInitialized() || string.IsNullOrEmpty(_itemId))
        {
            _blocker.SetActiveFast(true);
            yield return null;
        }
        if(_carsModule.IsCarUnlocked(_itemId))
        {
            prefab.transform.parent.gameObject.SetActive(true);
            unlockPrefab.gameObject.SetActive(false);
            _screenContainer.sizeDelta = new Vector2(-560f, _screenContainer.rect.height);
            // Entries from an earlier showing are destroyed before new ones are made, so repeated
            // opening does not stack clones.
            for (var i = packItems.Length - 1; i >= 0; i--)
            {
                if (packItems[i] != null && packItems[i].enabled)
                {
                    Destroy(packItems[i].gameObject);
                }
            }

            for (int i = 0; i < 3; i++)
            {
                packItems[i] = Instantiate(prefab, prefab.transform.parent);
                packItems[i].gameObject.SetActive(true);
                // The index is copied into a local variable so each listener captures its own
                // value. Capturing the loop variable would make every listener see its final
                // value.
                var id = i;
                packItems[i].button.onClick.AddListener(()=>OnPackClick(id));
            }
            DoShow(_itemId);
        }
        else
        {
            prefab.transform.parent.gameObject.SetActive(false);
            unlockPrefab.gameObject.SetActive(true);
            _screenContainer.sizeDelta = new Vector2(-1000f, _screenContainer.rect.height);
            DoShowUnlockPack(_itemId);
        }
        _blocker.SetActiveFast(false);
    }

    private void OnDestroy()
    {
        _closeButton.onClick.RemoveAllListeners();
        _onTapButton.onClick.RemoveAllListeners();
    }

    private void OnDisable()
    {
        _itemId = string.Empty;
        unlockPrefab.button.onClick.RemoveListener(OnUnlockPackClick);
    }

    private void Close()
    {
        _gui.Hide(gameObject);
    }

    public void ShowPacksForItemId(string id)
    {
        _itemId = id;
    }

    private void DoShow(string id)
    {
        // Packs for the id are sorted by Amount ascending, so position 0 is the smallest. The loop
        // below reads three of them, so the definitions need at least three packs for the id.
        currentPacks = _defs.BankCardsDefs.Where(p => p.ItemId == id).OrderBy(p => p.Amount).ToArray();
        // The id is looked up among cars first, then among weapons.
        var item = _defs.CarDefs.FirstOrDefault(c => c.Id == id) as BaseItem;
        if (item == null)
        {
            item = _defs.WeaponDefs.FirstOrDefault(w => w.Id == id);
        }

        for (int i = 0; i < 3; i++)
        {
            var packItem = packItems[i];
            // Icon scale grows with position, giving 1.0, 1.1 and 1.2, so larger packs get larger
            // icons.
            packItem.icon.transform.localScale = Vector3.one * (1 + i / 10f);
            packItem.icon.sprite = _spriteDatabase.GetSprite(item.Icon);
            packItem.blur.color = _rarity.GetRarity(item.Rarity).ColorWithAlpha;
            // The shared builder is cleared before each text, because ConcatFormat appends to what
            // is already there.
            _stringBuilder.Length = 0;
            packItem.packAmountText.SetText(_stringBuilder.ConcatFormat("х{0}", currentPacks[i].Amount));
            if (currentPacks[i].FreeAmount > 0)
            {
                _stringBuilder.Length = 0;
                _stringBuilder.Append("+");
                // The text starts with "+", followed by the localized "n_free" format filled with
                // the free amount.
                packItem.packFreeAmountText.SetText(_stringBuilder.ConcatFormat(_localizationData.Get("n_free"), currentPacks[i].FreeAmount));
            }
            else
            {
                packItem.packFreeAmountText.text = string.Empty;
            }
            _stringBuilder.Length = 0;
            // The price string is split at its spaces, for example "4.99 USD" giving "4.99" and
            // "USD"; without a space the second part is empty.
            var priceString = _purchaser.GetPriceString(currentPacks[i].Id, 1m).Split(' ');
            packItem.priceText.SetText(_stringBuilder.ConcatFormat(priceFormat, priceString[0], priceString.Length > 1 ? priceString[1] : string.Empty));
        }
    }

    private BankCardsDef currentPack;
    private void DoShowUnlockPack(string id)
    {
        // Only the first pack flagged as an unlock pack for the id is used. With none, an error is
        // logged and the entry is left as it was.
        currentPack = _defs.BankCardsDefs.FirstOrDefault(p => p.ItemId == id && p.IsUnlockPack);
        if (currentPack == null)
        {
            Debug.LogError("missing unlock pack for item " + id);
            return;
        }
        var item = _defs.CarDefs.FirstOrDefault(c => c.Id == id) as BaseItem;
        if (item == null)
        {
            item = _defs.WeaponDefs.FirstOrDefault(w => w.Id == id);
        }
        unlockPrefab.icon.sprite = _spriteDatabase.GetSprite(item.Icon);
        unlockPrefab.blur.color = _rarity.GetRarity(item.Rarity).ColorWithAlpha;
        // This listener is added on every showing and removed in OnDisable, so one click triggers
        // one purchase.
        unlockPrefab.button.onClick.AddListener(OnUnlockPackClick);
        _stringBuilder.Length = 0;
        var priceString = _purchaser.GetPriceString(currentPack.Id, 1m).Split(' ');
        unlockPrefab.priceText.SetText(_stringBuilder.ConcatFormat(priceFormat, priceString[0], priceString.Length > 1 ? priceString[1] : string.Empty));
    }

    private void OnPackClick(int packId)
    {
        _purchaser.BuyProductID(currentPacks[packId].Id);
        // The statistics label depends on whether the car was already unlocked when the pack was
        // clicked.
        if(_carsModule.IsCarUnlocked(_itemId))
        {
            GameStatistics.OnShopItemClick(currentPacks[packId].Id, "NotEnoughCarTokens", _gameStatisticsModule.GetTotalSessions());
        }
        else
        {
            GameStatistics.OnShopItemClick(currentPacks[packId].Id, "UnlockCar", _gameStatisticsModule.GetTotalSessions());
        }
        _gui.Hide(gameObject);
    }

    private void OnUnlockPackClick()
    {
        _purchaser.BuyProductID(currentPack.Id);
        _gui.Hide(gameObject);
    }
}
