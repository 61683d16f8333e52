using System;
using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// A named aiming mode of the turret: whether the HUD's target area shows, and which turret controller aims.
    /// </summary>
    [Serializable]
    public class F3DTurretPreset
    {
        public string Name;
        public bool TargetAreaActive;
        public Behaviour TurretController;
    }
}
