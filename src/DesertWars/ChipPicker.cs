/*
 * Each time the screen is enabled, it builds the cards again from ChipModule's current chip list
 * and looks up each chip's definition by ChipId. Only the cards' IsSelected flags hold the
 * selection.
 */
using System.Collections.Generic;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // The screen listing the player's chips, one card each; a card's click selects it.
    public class ChipPicker : MonoBehaviour
    {
        [SerializeField] private ChipItem _chipPrefab;
        [SerializeField] private Transform _content;

        [Inject] private ChipModule _chipModule;
        [Inject] private Definitions _definitions;

        private readonly List<ChipItem> _items = new List<ChipItem>();

        private void Awake()
        {
            // Injection has to happen here, before OnEnable reads _chipModule and _definitions.
            ContainerHolder.Container.BuildUp(this);
        }

        private void OnEnable()
        {
            // Destroys the old cards first so that enabling the screen again never duplicates
            // them, and any selection is lost with them.
            foreach (var item in _items)
            {
                Destroy(item.gameObject);
            }
            _items.Clear();
            for (int i = 0; i < _chipModule.Chips.Count; i++)
            {
                var chip = _chipModule.Chips[i];
                var item = Instantiate(_chipPrefab, _content);
                // Every copy is activated, whatever the prefab's own active state is.
                item.gameObject.SetActive(true);
                // The card receives its list index, which OnChipClick later compares.
                item.Setup(this, i, chip.InstanceId, _definitions.ChipDefDict[chip.ChipId]);
                _items.Add(item);
            }
        }

        public void OnChipClick(int index)
        {
            // An index outside the list deselects every card.
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].IsSelected = i == index;
            }
        }
    }
}
