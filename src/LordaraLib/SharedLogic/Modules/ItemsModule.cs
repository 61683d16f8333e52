/*
 * Subclasses supply where upgrade definitions live and how an item's installed upgrade id is read
 * and written, and everything else is built on those four members. Levels are found by searching
 * Upgrades for a given ItemId and Level, and installed ones are read back through UpgradeDict.
 * MoneyModule's per-item tokens are compared against each level's TokenPrice.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The rules cars and weapons share. An item is unlocked with the tokens its first upgrade level (Level 0) costs,
    // which installs that level; after it, the next level is offered until the last one is installed.
    public abstract class ItemsModule<TUpgrade, TState> : SharedLogicModule<TState> where TUpgrade : UpgradeDef
    {
        protected readonly MoneyModule Money;

        protected ItemsModule(Definitions defs, TState state, MoneyModule money) : base(defs, state)
        {
            Money = money;
        }

        public ModuleEvent<string> OnUnlockStarted { get; } = new ModuleEvent<string>();
        public ModuleEvent<string> OnUnlockCompleted { get; } = new ModuleEvent<string>();

        /// <summary>
        /// Upgrades is searched by ItemId and Level; UpgradeDict turns an installed id back into
        /// its definition.
        /// </summary>
        protected abstract List<TUpgrade> Upgrades { get; }
        protected abstract Dictionary<string, TUpgrade> UpgradeDict { get; }

        // The id of the item's installed upgrade; null while the item is locked.
        protected abstract string InstalledUpgradeId(string itemId);

        /// <summary>
        /// Called by Install. The implementation must make InstalledUpgradeId return upgradeId
        /// afterwards, since unlock state is read from it.
        /// </summary>
        protected abstract void SetInstalledUpgrade(string itemId, string upgradeId);

        public TUpgrade GetUpgrade(string itemId)
        {
            var id = InstalledUpgradeId(itemId);
            // Throws KeyNotFoundException when the installed id is missing from UpgradeDict.
            return id == null ? null : UpgradeDict[id];
        }

        public TUpgrade GetFirstUpgrade(string itemId)
        {
            return GetLevel(itemId, 0);
        }

        public TUpgrade GetNextOrLastUpgrade(string itemId)
        {
            var installed = GetUpgrade(itemId);
            // Example: with Level 2 installed and a Level 3 defined, this gives Level 3; with no
            // Level 3 it gives Level 2 again; a locked item gives Level 0.
            return installed == null ? GetFirstUpgrade(itemId) : GetLevel(itemId, installed.Level + 1) ?? installed;
        }

        public bool IsLastUpgradeInstalled(string itemId)
        {
            var installed = GetUpgrade(itemId);
            // False for a locked item, even one that has only one level.
            return installed != null && GetLevel(itemId, installed.Level + 1) == null;
        }

        public bool IsReadyToUnlock(string itemId)
        {
            // Expects the item to have a Level 0 upgrade; GetFirstUpgrade returning null makes
            // this throw.
            return !IsUnlocked(itemId) && Money.Tokens(itemId) >= GetFirstUpgrade(itemId).TokenPrice;
        }

        protected bool IsUnlocked(string itemId)
        {
            return InstalledUpgradeId(itemId) != null;
        }

        protected bool HasReadyForUpgrade(IEnumerable<string> itemIds)
        {
            // Example: an item unlocked at Level 1 with 30 tokens and a Level 2 priced 25 counts.
            // The IsLastUpgradeInstalled test keeps a maxed item from counting, since its
            // next-or-last is its own installed level.
            return itemIds.Any(id => IsUnlocked(id) && !IsLastUpgradeInstalled(id) && Money.Tokens(id) >= GetNextOrLastUpgrade(id).TokenPrice);
        }

        protected string[] HasReadyForUnlock(IEnumerable<string> itemIds)
        {
            return itemIds.Where(IsReadyToUnlock).ToArray();
        }

        protected void Unlock(string itemId)
        {
            // The || short-circuits, so an already unlocked item spends no tokens. SpendTokens
            // also logs its own error when tokens are short.
            if (IsUnlocked(itemId) || !Money.SpendTokens(itemId, GetFirstUpgrade(itemId).TokenPrice))
            {
                Debug.LogError("Can't unlock " + itemId);
                return;
            }
            // OnUnlockStarted listeners still see the item locked; OnUnlockCompleted listeners see
            // it unlocked with Level 0 installed.
            OnUnlockStarted.Invoke(itemId);
            Install(GetFirstUpgrade(itemId));
            OnUnlockCompleted.Invoke(itemId);
        }

        internal void Install(TUpgrade upgrade)
        {
            // Installs by the upgrade's own ItemId and skips every price and level check, so it
            // can jump straight to any level.
            SetInstalledUpgrade(upgrade.ItemId, upgrade.Id);
        }

        private TUpgrade GetLevel(string itemId, int level)
        {
            // Linear scan; when two upgrades share ItemId and Level, the first in the list is
            // used.
            return Upgrades.FirstOrDefault(upgrade => upgrade.ItemId == itemId && upgrade.Level == level);
        }
    }
}
