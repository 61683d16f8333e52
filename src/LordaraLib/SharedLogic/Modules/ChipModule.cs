using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's chips: each copy, its chip definition and the car it is installed on, if any.
    public class ChipModule : SharedLogicModule<ChipModule.ModuleState>
    {
        [Serializable]
        public class Chip
        {
            public string InstanceId;
            public string ChipId;
            public string CarId;
        }

        [Serializable]
        public class ModuleState
        {
            public List<Chip> Chips = new List<Chip>();
        }

        public ChipModule(Definitions defs, ModuleState state) : base(defs, state)
        {
        }

        public IList<Chip> Chips => State.Chips;

        public string GetInstalledChipCarId(string instanceId)
        {
            return State.Chips.First(chip => chip.InstanceId == instanceId).CarId;
        }
    }
}
