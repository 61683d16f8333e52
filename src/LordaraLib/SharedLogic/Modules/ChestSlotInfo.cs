using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A chest slot: the chest it holds, and while the chest opens, the ticks of the time it is open.
    [Serializable]
    public struct ChestSlotInfo
    {
        public bool HasChest;
        public string ChestTag;
        public bool IsOpening;
        public long OpenEndTimeStamp;
    }
}
