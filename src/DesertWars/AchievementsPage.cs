/*
 * Builds the achievements tab: on Start it creates one AchievementPageItem per current-level
 * definition from the achievement module, sorts them, and shows an unlocked-count title. A level
 * upgrade re-applies the new definition to the matching item. A locale change re-applies each
 * item's own definition so its localized texts are fetched again. Each SetActive call resets the
 * scrollbar and re-sorts.
 */
using System.Collections.Generic;
using System.Linq;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class AchievementsPage : MonoBehaviour, ITabPage
    {
        [SerializeField] private AchievementPageItem achievementPrefab;
        [SerializeField] private Transform groupParent;
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private UnityEngine.UI.Scrollbar _scrollbar;

        [Inject] private AchievementModule _achievementModule;
        [Inject] private LocalizationData _localizationData;

        private readonly List<AchievementPageItem> _items = new List<AchievementPageItem>();

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
        }

        private void Start()
        {
            _achievementModule.OnAchievementLevelUpgraded.Subscribe(OnAchievementLevelUpgraded);
            _localizationData.OnChangeLocale += UpdateLocalization;

            SpawnAchievementItems();
            SortAchievementItems();
            UpdateTitle();
        }

        private void OnDestroy()
        {
	        _achievementModule.OnAchievementLevelUpgraded.Unsubscribe(OnAchievementLevelUpgraded);
	        _localizationData.OnChangeLocale -= UpdateLocalization;
		}

        private void UpdateLocalization()
        {
			UpdateTitle();

			_items.ForEach(x => x.ApplyDefinition(x.Definition));
        }

        private void SpawnAchievementItems()
        {
            List<AchievementDef> defs = _achievementModule.GetAchievementCurrentLevelDefinitionsList();

            for (int i = 0; i < defs.Count; i++)
            {
                AchievementPageItem item = Instantiate(achievementPrefab, groupParent);

                item.ApplyDefinition(defs[i]);
                _items.Add(item);
            }
            
        }

        private void SortAchievementItems()
        {
            // Sorting the list alone moves nothing on screen; setting sibling indexes makes the
            // layout follow the list order.
            _items.Sort(AchievementItemsComparator);

            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].transform.SetSiblingIndex(i);
            }

        }

        int AchievementItemsComparator(AchievementPageItem left, AchievementPageItem right)
        {
			// Order is unfinished before completed, then claimable before not, then ascending
			// OrderIndex; e.g. an unfinished claimable item precedes an unfinished unclaimable one
			// even with a higher OrderIndex.
			if (left.Definition == right.Definition)
	            return 0;

            if (left.Completed != right.Completed)
                return left.Completed ? 1 : -1;

            if (left.RewardAvailable != right.RewardAvailable)
                return left.RewardAvailable ? -1 : 1;

            return left.Definition.OrderIndex - right.Definition.OrderIndex;
        }

        private void OnAchievementLevelUpgraded(string type, AchievementDef newDef)
        {
            UpdateTitle();

            // Matches by type, since the item still holds the previous level's definition; items
            // are not re-sorted until SetActive is next called.
            _items.First(x => x.Definition.Type == type).ApplyDefinition(newDef);
        }

        private void UpdateTitle()
        {
            StringCache.builder.Length = 0;

            // The count is formatted like "(4/12)" and inserted as {0} into the localized title
            // text.
            var progress = $"({_achievementModule.AchievementsUnlocked}/{_achievementModule.AchievementLevelsTotal})";
            StringCache.builder.ConcatFormat(_localizationData.Get("Achievements_count"), progress);
            _title.SetText(StringCache.builder);
        }

        public void SetActive(bool isActive)
        {
            _scrollbar.value = 0f;
            SortAchievementItems();
        }

        public void StopAnimations()
        {

        }
    }
}
