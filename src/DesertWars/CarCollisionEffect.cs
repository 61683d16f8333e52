using System;
using UnityEngine;

namespace DesertWars
{
    // The debris effect of a car type's collisions.
    [Serializable]
    public class CarCollisionEffect
    {
        public CarType CarType;
        public Transform Effect;
    }
}
