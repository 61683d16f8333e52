/*
 * Definition of a car, with its model name and physics tweaks.
 */
using System;

namespace LordaraLib.SharedLogic.Modules
{
    [Serializable]
    public class CarDef : BaseItem
    {
        /// <summary>
        /// Only cars with this set are offered by CarsModule.HasCarReadyForUnlock.
        /// </summary>
        public bool IsInGame;
        public bool CanBeBought;
        public string ModelName;
        public float WheelRadiusOverride;
        public bool ApplyRotationToWheelVisuals;
        public float MassCenterOffset;
    }
}
