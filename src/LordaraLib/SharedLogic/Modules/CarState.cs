using System;
using MessagePack;

namespace LordaraLib.SharedLogic.Modules
{
    // A car as the player has it: its installed upgrade and its main weapon with that weapon's upgrade.
    [Serializable]
    [MessagePackObject]
    public class CarState
    {
        [Key(0)] public string CarId;
        [Key(1)] public string UpgradeId;
        [Key(2)] public string MainWeaponId;
        [Key(3)] public string MainWeaponUpgradeId;
    }
}
