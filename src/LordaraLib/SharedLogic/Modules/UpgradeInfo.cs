namespace LordaraLib.SharedLogic.Modules
{
    // An upgrade level offered, running or finished.
    public struct UpgradeInfo
    {
        public readonly UpgradeDef Def;

        public UpgradeInfo(UpgradeDef def)
        {
            Def = def;
        }
    }
}
