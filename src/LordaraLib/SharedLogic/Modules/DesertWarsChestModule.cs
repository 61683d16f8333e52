using System.Collections.Generic;
using System.Linq;

namespace LordaraLib.SharedLogic.Modules
{
    // The chests by tag; a chest bought in the shop opens at once for its premium price.
    public class DesertWarsChestModule
    {
        private readonly Definitions _defs;
        private readonly MoneyModule _money;

        public DesertWarsChestModule(Definitions defs, MoneyModule money)
        {
            _defs = defs;
            _money = money;
        }

        public ChestDef GetChestByTag(string tag)
        {
            return _defs.ChestDefs.First(def => def.Tag == tag);
        }

        // The chest's rewards, or null when the premium money is short.
        public List<ChestsRewardDef> BuyChestByTag(string tag)
        {
            var def = GetChestByTag(tag);
            return _money.TryToSpend(0, def.ImmediatelyOpenCost, def.Id) ? _money.GiveChestRewards(tag) : null;
        }
    }
}
