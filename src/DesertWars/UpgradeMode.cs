namespace DesertWars
{
    // What the upgrade screen offers: buying the next level, the running upgrade's countdown, or the finished upgrade.
    public enum UpgradeMode
    {
        UpgradeBuy,
        UpgradeInProgress,
        UpgradeCompleted
    }
}
