namespace DesertWars
{
    // A comparer of DamagerInfos that Damageable keeps and does not use.
    public class DamagerInfoComparer
    {
    }
}
