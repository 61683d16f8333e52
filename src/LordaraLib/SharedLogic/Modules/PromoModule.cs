using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // Applies a promo code the server accepted: the function it returned names what the code gives, "reward" the
    // reward of the id in parameter, "chest" the rewards of the chest of the tag in parameter.
    public class PromoModule
    {
        private readonly Definitions _defs;
        private readonly MoneyModule _money;

        public PromoModule(Definitions defs, MoneyModule money)
        {
            _defs = defs;
            _money = money;
        }

        public void UsePromo(string code, string function, string parameter)
        {
            switch (function)
            {
                case "reward":
                    _money.GiveReward(_defs.ChestsRewardDefDict[parameter]);
                    break;
                case "chest":
                    _money.GiveChestRewards(parameter);
                    break;
                default:
                    Debug.LogError("The promo code " + code + " has an unknown function " + function);
                    break;
            }
        }
    }
}
