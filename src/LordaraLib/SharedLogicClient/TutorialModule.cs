/*
 * Keeps four tutorial flags in the serialized ModuleState. The setters only ever turn a flag on
 * and the properties read it back, so the tutorial can check them in any order.
 */
using System;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;

namespace LordaraLib.SharedLogicClient
{
    // How far the player is through the tutorial.
    public class TutorialModule : SharedLogicModule<TutorialModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public bool WentToBattleWithShotgun;
            public bool TutorialMissionFinished;
            public bool FirstBattleFinished;
            public bool LookedAtCareerGoals;
        }

        private readonly CarsModule _cars;

        public TutorialModule(Definitions defs, ModuleState state, CarsModule cars) : base(defs, state)
        {
            _cars = cars;
        }

        public bool WentToBattleWithShotgun => State.WentToBattleWithShotgun;
        public bool TutorialMissionFinished => State.TutorialMissionFinished;
        public bool FirstBattleFinished => State.FirstBattleFinished;
        public bool LookedAtCareerGoals => State.LookedAtCareerGoals;

        public void SetTutorialMissionFinished()
        {
            State.TutorialMissionFinished = true;
        }

        // A battle started: the player went with the ShotGun if it is the active car's main weapon.
        public void SetWentToBattle()
        {
            // The |= keeps an earlier true, so one battle with the ShotGun is enough even when
            // later battles use another weapon. The id has to match exactly, including case.
            State.WentToBattleWithShotgun |= _cars.CurrentMainWeapon.Id == "ShotGun";
        }

        public void SetFirstBattleFinished()
        {
            State.FirstBattleFinished = true;
        }

        public void SetLookedAtCareerGoals()
        {
            State.LookedAtCareerGoals = true;
        }
    }
}
