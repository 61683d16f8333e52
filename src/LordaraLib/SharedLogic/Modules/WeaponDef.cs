/*
 * Serializable weapon data: its F3DFXType, CrosshairType and LockTime, on top of BaseItem's
 * fields.
 */
using System;
using DesertWars;

namespace LordaraLib.SharedLogic.Modules
{
    [Serializable]
    public class WeaponDef : BaseItem
    {
        public F3DFXType WeaponType;
        public CrosshairType CrosshairType;
        public float LockTime;
    }
}
