/*
 * Kinds of notification: unlocks, upgrades, league, quests, levels, offer screens and available
 * upgrades.
 */
namespace LordaraLib.SharedLogic.Modules
{
    // What a notification shows.
    public enum NotificationType
    {
        ItemUnlocked,
        UpgradeCompleted,
        NextLeague,
        QuestCompleted,
        Levelup,
        OfferScreen,
        UPGRADE_AVAILABLE
    }
}
