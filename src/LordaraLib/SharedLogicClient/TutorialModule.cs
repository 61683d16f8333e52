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

        public TutorialModule(Definitions defs, ModuleState state) : base(defs, state)
        {
        }

        public bool WentToBattleWithShotgun => State.WentToBattleWithShotgun;
        public bool TutorialMissionFinished => State.TutorialMissionFinished;
        public bool FirstBattleFinished => State.FirstBattleFinished;
        public bool LookedAtCareerGoals => State.LookedAtCareerGoals;

        public void SetTutorialMissionFinished()
        {
            State.TutorialMissionFinished = true;
        }
    }
}
