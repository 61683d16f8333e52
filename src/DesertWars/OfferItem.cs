/*
 * Drives one offer button in the offer list: its icon, title, countdown text and the reward rows
 * shown for it. OfferScreen creates each button by cloning a per-type template with Clone, then
 * applies the definition. It later toggles visibility through Show and Hide, which keep IsActive
 * in step with the GameObject. TabElement and MenuButton are fetched lazily from the same
 * GameObject and cached.
 */
using System.Collections.Generic;
using System.Text;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityEngine;

namespace DesertWars
{
    public partial class OfferItem : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Image _image;
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _timer;
        [SerializeField] private ChestRewardItem _rewardItemPrefab;

        private TabElement _tab;
        private MenuButton _button;
        private List<ChestRewardItem> _rewardItems = new List<ChestRewardItem>();

        public OfferDef Definition { get; private set; }

        public bool IsActive { get; private set; }

        public TabElement Tab
        {
            get
            {
                // Fetched on first use. If the component is missing the field stays null and the
                // lookup repeats on the next access.
                if (_tab == null)
                {
                    _tab = GetComponent<TabElement>();
                }
                return _tab;
            }
        }

        public MenuButton Button
        {
            get
            {
                if (_button == null)
                {
                    _button = GetComponent<MenuButton>();
                }
                return _button;
            }
        }

        public TextMeshProUGUI Title => _title;

        public void ApplyDefinitionToItem(OfferDef def, Sprite icon)
        {
            Definition = def;
            _image.sprite = icon;
            Button.Name = def.Name;
            gameObject.SetActiveFast(true);
        }

        public virtual void SetupRewardItems(List<ChestsRewardDef> defs)
        {
            // Reward rows are only ever added, never destroyed, so the pool grows to the largest
            // reward count seen. Example: with 3 rows and 5 defs, two rows are created. A later
            // call with 2 defs reuses rows 0 and 1 and hides the rest.
            for (int i = _rewardItems.Count; i < defs.Count; i++)
            {
                // New rows are spawned under the template's parent, next to the template.
                _rewardItems.Add(Object.Instantiate(_rewardItemPrefab, _rewardItemPrefab.transform.parent, worldPositionStays: false));
            }
            for (int i = 0; i < _rewardItems.Count; i++)
            {
                _rewardItems[i].gameObject.SetActive(false);
            }
            for (int j = 0; j < defs.Count; j++)
            {
                _rewardItems[j].gameObject.SetActive(true);
                _rewardItems[j].UpdateReward(defs[j]);
            }
        }

        internal void UpdateTimer(StringBuilder stringBuilder)
        {
            _timer.SetText(stringBuilder);
        }

        internal void Show()
        {
            gameObject.SetActiveFast(true);
            IsActive = true;
        }

        internal void Hide()
        {
            gameObject.SetActiveFast(false);
            IsActive = false;
        }

        internal OfferItem Clone()
        {
            OfferItem offerItem = Object.Instantiate(this, transform.parent);
            // The clone takes the same List object as this item. Every clone of one template
            // therefore grows and reuses a single pool of reward rows.
            offerItem._rewardItems = _rewardItems;
            return offerItem;
        }
    }
}
