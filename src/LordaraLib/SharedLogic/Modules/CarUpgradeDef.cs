/*
 * One upgrade level of a car, carrying the driving, damage, regeneration and barrier values that
 * level gives, plus its skill id.
 */
using System;

namespace LordaraLib.SharedLogic.Modules
{
    [Serializable]
    public class CarUpgradeDef : UpgradeDef
    {
        public float DamageKoeff;
        public string SkillId;
        public float MaxSpeedForward;
        public float RamDamageCoeff;
        public float Gravity;
        public float RegenPerSecond;
        public float RegenCooldown;
        public float MaxBarrierHealthPct;
    }
}
