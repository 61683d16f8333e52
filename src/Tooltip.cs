/*
 * Button component that opens a shared TooltipPopup with a localized hint chosen by tip type.
 * SetupTooltip stores the type and, for token tips, the item. A click then builds the text, asks
 * the Gui for the popup, passes the text and places the popup on the configured side of _target,
 * or of this element when no target is set. Disabling this component closes any popup it opened.
 */
using System;
using System.Text;
using DesertWars;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using LordaraLib.SharedLogic.Modules;
[RequireComponent(typeof(Button))]
public partial class Tooltip : MonoBehaviour
{
    /// <summary>
    /// Each value selects a localization key in ShowTip. CarToken and WeaponToken also need an item
    /// with a matching definition id.
    /// </summary>
    public enum TipType
    {
        SoftMoney,
        HardMoney,
        BattlePoints,
        Crate,
        CarToken,
        WeaponToken,
        DurabilityParameter,
        SpeedParameter,
        RamDamageParameter,
        MobilityParameter,
        FirerateParameter,
        FirerateBeamParameter,
        ImpulseParameter,
        BlastRadiusParameter,
        BurnDamageParameter,
        DamageParameter,
        DistanceParameter
    }

    /// <summary>
    /// Order matters: TooltipPopup indexes its arrow tables by the integer value of Side.
    /// </summary>
    public enum Side
    {
        Up,
        Down,
        Left,
        Right
    }

    [SerializeField] private Button button;
    [SerializeField] private Side _side;
    [SerializeField] private RectTransform _target;
    /// <summary>
    /// Extra shift passed to TooltipPopup.DoShow. Only the Up placement applies it.
    /// </summary>
    [SerializeField] private Vector3 _offset;

    [Inject] private Gui _gui;
    [Inject] private LocalizationData _localizationData;
    [Inject] private DefinitionsContainer _definitions;
    [Inject] private Rarity _rarity;

    private RectTransform _rect;
    private TipType _tipType;
    private BaseItem _itemDef;
    private readonly StringBuilder _stringBuilder = new StringBuilder();
    private readonly StringBuilder _nameBuilder = new StringBuilder();
    private TooltipPopup _tooltip;

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);
        // Falls back to the Button on this object, which RequireComponent ensures is present.
        if(button == null)
            button = GetComponent<Button>();
        _rect = GetComponent<RectTransform>();
        button.onClick.AddListener(ShowTip);
    }

    private void OnDestroy()
    {
        button.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Must be called before a click; until then the tip type is the first enum value, SoftMoney,
    /// with no item.
    /// </summary>
    public void SetupTooltip(TipType type, BaseItem item = null)
    {
        _tipType = type;
        _itemDef = item;
    }

    private void ShowTip()
    {
        // Both builders are reused across clicks, so they are emptied first.
        _stringBuilder.Length = 0;
        _nameBuilder.Length = 0;
        // The popup is requested before the text is built, and the reference is kept for Close.
        _tooltip = _gui.Show<TooltipPopup>(GuiScreenType.TooltipPopup, false);
        switch (_tipType)
        {
            case TipType.SoftMoney:
                _stringBuilder.Append(_localizationData.Get("SoftMoneyHint"));
                break;
            case TipType.HardMoney:
                _stringBuilder.Append(_localizationData.Get("HardMoneyHint"));
                break;
            case TipType.BattlePoints:
                _stringBuilder.Append(_localizationData.Get("ChestPointsHint"));
                break;
            case TipType.Crate:
                _stringBuilder.Append(_localizationData.Get("CrateHint"));
                break;
            case TipType.CarToken:
                // The item id must be a key in the car dictionary. The name is wrapped in
                // rich-text color and bold tags using the rarity hex color, then inserted into the
                // localized hint format.
                var carDef = _definitions.Defs.CarDefDict[_itemDef.Id];
                _nameBuilder.ConcatFormat("<color=#{0}><b>{1}</b></color>", _rarity.GetRarity(carDef.Rarity).GetHexColor(), _localizationData.Get(carDef.Name));
                _stringBuilder.ConcatFormat(_localizationData.Get("CarTokenHint"), _nameBuilder.ToString());
                break;
            case TipType.WeaponToken:
                var weaponDef = _definitions.Defs.WeaponDefDict[_itemDef.Id];
                _nameBuilder.ConcatFormat("<color=#{0}><b>{1}</b></color>", _rarity.GetRarity(weaponDef.Rarity).GetHexColor(), _localizationData.Get(weaponDef.Name));
                _stringBuilder.ConcatFormat(_localizationData.Get("WeaponTokenHint"), _nameBuilder.ToString());
                break;
            case TipType.DurabilityParameter:
                _stringBuilder.Append(_localizationData.Get("DurabilityHint"));
                break;
            case TipType.SpeedParameter:
                _stringBuilder.Append(_localizationData.Get("SpeedHint"));
                break;
            case TipType.RamDamageParameter:
                _stringBuilder.Append(_localizationData.Get("RamDamageHint"));
                break;
            case TipType.MobilityParameter:
                _stringBuilder.Append(_localizationData.Get("MobilityHint"));
                break;
            case TipType.FirerateParameter:
                _stringBuilder.Append(_localizationData.Get("firerate_firearms_Hint"));
                break;
            case TipType.FirerateBeamParameter:
                _stringBuilder.Append(_localizationData.Get("firerate_beams_Hint"));
                break;
            case TipType.ImpulseParameter:
                _stringBuilder.Append(_localizationData.Get("ImpulseHint"));
                break;
            case TipType.BlastRadiusParameter:
                _stringBuilder.Append(_localizationData.Get("blast_radius_hint"));
                break;
            case TipType.BurnDamageParameter:
                _stringBuilder.Append(_localizationData.Get("burn_damage_hint"));
                break;
            case TipType.DamageParameter:
                _stringBuilder.Append(_localizationData.Get("damage_hint"));
                break;
            case TipType.DistanceParameter:
                _stringBuilder.Append(_localizationData.Get("distance_hint"));
                break;
            default:
                // Any type without a case, such as an out-of-range cast, throws here before the
                // popup gets text.
                throw new ArgumentOutOfRangeException();
        }
        _tooltip.SetText(_stringBuilder);
        // Text is set before placement, and the own RectTransform is used when no target is
        // assigned.
        _tooltip.DoShow(_side, _target == null ? _rect : _target, _offset);
    }
    private void OnDisable()
    {
        // Disabling the button also closes its popup, so no popup stays up for a hidden element.
        Close();
    }

    public void Close()
    {
        // Null until the first click opens a popup.
        if (_tooltip != null)
        {
            _gui.Close(_tooltip.gameObject);
        }
    }
}
