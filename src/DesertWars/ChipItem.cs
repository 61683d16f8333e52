/*
 * A single entry in a chip picker list. Setup injects dependencies, stores the picker, index,
 * instance id and definition, writes the name tinted with its rarity's hex color, and clears the
 * selection. It also shows the installed marker when the chip module reports a car id for this
 * instance. Click passes the stored index back to the picker.
 */
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class ChipItem : MonoBehaviour
    {
        [SerializeField] private GameObject _selected;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private GameObject _installed;

        [Inject] private Rarity _rarity;
        [Inject] private ChipModule _chipModule;

        private bool _isSelected;
        private int _index;
        private ChipPicker _chipPicker;
        private ChipDef _chipDef;

        public string InstanceId { get; private set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Keeps the selection marker in step with the stored flag.
                _selected.SetActiveFast(value);
            }
        }

        public void Setup(ChipPicker picker, int index, string instanceId, ChipDef def)
        {
            ContainerHolder.Container.BuildUp(this);
            _index      = index;
            _chipPicker = picker;
            InstanceId  = instanceId;
            _chipDef    = def;
            _name.text  = $"<color=#{_rarity.GetRarity(def.Rarity).GetHexColor()}>{def.Name}</color>";
            IsSelected  = false;

            // The marker shows only when the installed car id is neither null nor empty.
            _installed.SetActive(!string.IsNullOrEmpty(_chipModule.GetInstalledChipCarId(InstanceId)));
        }

        public void Click()
        {
            _chipPicker.OnChipClick(_index);
        }
    }
}
