using System;

namespace LordaraLib.SharedLogic.Modules
{
    // How long after an ad reward of the type the next one opens.
    [Serializable]
    public class FreeStuffDef
    {
        public FreeStuffModule.CooldownTypes CooldownType;
        public int AdsCooldownSeconds;
    }
}
