/*
 * Defines a skill by its type, the charge it needs, its boost, duration and icon.
 */
using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A car's charged skill.
    [Serializable]
    public class SkillDef
    {
        public string Id;
        public SkillType SkillType;
        public float ChargeTarget;
        public float Boost;
        public float Time;
        public string IconName;
    }
}
