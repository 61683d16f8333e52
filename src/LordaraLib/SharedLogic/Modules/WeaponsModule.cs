/*
 * Plugs weapons into the generic ItemsModule. The base class's IsUnlocked, Unlock and readiness
 * checks do the work, while the overrides here supply the weapon upgrade definitions and keep one
 * installed upgrade id per weapon id in the serialized ModuleState. Every install raises
 * OnWeaponsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's weapons: the upgrade installed on each unlocked one.
    public class WeaponsModule : ItemsModule<WeaponUpgradeDef, WeaponsModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public Dictionary<string, string> Upgrades = new Dictionary<string, string>();
        }

        public WeaponsModule(Definitions defs, ModuleState state, MoneyModule money) : base(defs, state, money)
        {
        }

        public ModuleEvent OnWeaponsChanged { get; } = new ModuleEvent();

        protected override List<WeaponUpgradeDef> Upgrades => Defs.WeaponUpgradeDefs;
        protected override Dictionary<string, WeaponUpgradeDef> UpgradeDict => Defs.WeaponUpgradeDefDict;

        public WeaponDef GetDefById(string weaponId)
        {
            return Defs.WeaponDefDict[weaponId];
        }

        public bool IsWeaponUnlocked(string weaponId)
        {
            return IsUnlocked(weaponId);
        }

        public bool HasWeaponReadyForUpgrade()
        {
            return HasReadyForUpgrade(Defs.WeaponDefs.Select(def => def.Id));
        }

        /// <summary>
        /// Despite its name, this returns the ids the base class picks from all weapon defs, not a
        /// bool.
        /// </summary>
        public string[] HasWeaponReadyForUnlock()
        {
            return HasReadyForUnlock(Defs.WeaponDefs.Select(def => def.Id));
        }

        public void UnlockWeapon(string weaponId)
        {
            Unlock(weaponId);
        }

        protected override string InstalledUpgradeId(string itemId)
        {
            string upgradeId;
            // A weapon with no entry gives null rather than throwing.
            return State.Upgrades.TryGetValue(itemId, out upgradeId) ? upgradeId : null;
        }

        protected override void SetInstalledUpgrade(string itemId, string upgradeId)
        {
            // The indexer adds or overwrites, so a weapon holds at most one upgrade id. The event
            // fires on every write, even one that changes nothing.
            State.Upgrades[itemId] = upgradeId;
            OnWeaponsChanged.Invoke();
        }
    }
}
