using System;

namespace LordaraLib.SharedLogic.Modules
{
    // What a battle gives in a league: soft money (Ingame) on a victory, premium money (Real) on a premium player's
    // victory, chest coins (ChestMoney) always, honor points on a victory, and experience.
    [Serializable]
    public class BattleRevenueDef
    {
        public string Id;
        public int Ingame;
        public int Real;
        public int ChestMoney;
        public int HonorPoints;
        public int VictoryExp;
        public int DefeatExp;
    }
}
