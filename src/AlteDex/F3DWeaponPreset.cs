using System;
using DesertWars;
using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// A weapon model of the weapon view, by effect type.
    /// </summary>
    [Serializable]
    public class F3DWeaponPreset
    {
        public F3DFXType Type;
        public GameObject Prefab;
    }
}
