/*
 * Links an upgrade level to its car or weapon. GetItem picks the item's def by UpgradeType, and
 * the icon, name and description helpers read from it through the sprite database or the
 * localization. Both CheckItemsForUnlock overloads pass their module's unlockable ids to
 * NotifyReadyForUnlock. It remembers in PlayerPrefs which items were already announced.
 */
using System.Text;
using DesertWars;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // What the upgrade screens show of the car or weapon an upgrade belongs to, and the notices of items that can be unlocked.
    public static class UpgradeUtils
    {
        public static void CheckItemsForUnlock(CarsModule carsModule, DesertWarsNotificationsManager notificationsManager)
        {
            NotifyReadyForUnlock(carsModule.HasCarReadyForUnlock(), notificationsManager);
        }

        public static void CheckItemsForUnlock(WeaponsModule weaponsModule, DesertWarsNotificationsManager notificationsManager)
        {
            NotifyReadyForUnlock(weaponsModule.HasWeaponReadyForUnlock(), notificationsManager);
        }

        public static Sprite GetItemIcon(UpgradeDef def, SpritesDatabase spritesDatabase, Definitions definitions)
        {
            return spritesDatabase.GetSprite(GetItem(def, definitions).Icon);
        }

        public static string GetItemName(UpgradeDef def, LocalizationData localization, Definitions definitions)
        {
            return localization.Get(GetItem(def, definitions).Name);
        }

        public static string GetItemDescription(UpgradeDef def, LocalizationData localization, Definitions definitions)
        {
            return localization.Get(GetItem(def, definitions).Description);
        }

        // The car's skill, written into StringCache.builder, which the upgrade screen shows.
        public static StringBuilder GetPerkDescription(UpgradeDef def, LocalizationData localization, Definitions definitions)
        {
            // The cast throws for a weapon upgrade, so this serves car upgrades only.
            var skill = definitions.SkillDefDict[((CarUpgradeDef)def).SkillId];
            // The builder is shared. The one returned is the same object, so the next call
            // overwrites text a caller still holds.
            StringCache.builder.Length = 0;
            // Boost is shown as a percent with three significant digits: 0.25 gives "25", and
            // 0.1234 gives "12.3".
            return StringCache.builder.ConcatFormat(localization.Get("skill_desc_" + skill.SkillType), (skill.Boost * 100).ToString("G3"), skill.Time.ToString("G3"));
        }

        // Each item is announced once; unlocking it on its garage screen marks it as announced too.
        private static void NotifyReadyForUnlock(string[] itemIds, DesertWarsNotificationsManager notificationsManager)
        {
            foreach (var itemId in itemIds)
            {
                // The key is per item and kept across sessions, so each item is announced at most
                // once.
                var key = "ITEM_UNLOCK_SHOWN_" + itemId;
                if (PlayerPrefsExtended.GetBool(key))
                {
                    continue;
                }
                PlayerPrefsExtended.SetBool(key, true);
                notificationsManager.AddNotification(NotificationType.ItemUnlocked, itemId);
            }
        }

        private static BaseItem GetItem(UpgradeDef def, Definitions definitions)
        {
            // Any type other than Car reads the weapon dictionary. An unknown ItemId throws
            // KeyNotFoundException.
            return def.UpgradeType == UpgradeType.Car ? definitions.CarDefDict[def.ItemId] : definitions.WeaponDefDict[def.ItemId];
        }
    }
}
