using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A player level: the experience that takes the player from it to the next.
    [Serializable]
    public class ExperienceDef
    {
        public string Id;
        public int Level;
        public int NextLevelExp;
    }
}
