using System;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's level and experience, from finished upgrades and battles, and the victories counted for matchmaking: a player
    // with fewer than 3 victories is a noob, and the tier is the active car's rating (its hit points and its main weapon's damage)
    // in steps of 500.
    public class ExperienceModule : SharedLogicModule<ExperienceModule.ModuleState>
    {
        private const int NoobVictories = 3;
        private const int TierRating = 500;

        [Serializable]
        public class ModuleState
        {
            public int Level = 1;
            // The experience gained in the current level.
            public int Exp;
            public int MatchesWon;
        }

        private readonly CarsModule _cars;

        public ExperienceModule(Definitions defs, ModuleState state, CarsModule cars, UpgradesModule upgrades) : base(defs, state)
        {
            _cars = cars;
            upgrades.OnUpgradeFinished.Subscribe(upgrade => AddExp(upgrade.Def.ExpGain));
        }

        public ModuleEvent OnExperienceChanged { get; } = new ModuleEvent();
        // The new level.
        public ModuleEvent<int> OnLevelUp { get; } = new ModuleEvent<int>();

        public int Level => State.Level;
        public int Exp => State.Exp;
        public int NextLevelExp => Defs.ExperienceDefs.Find(def => def.Level == State.Level).NextLevelExp;
        public int MatchesWon => State.MatchesWon;
        public bool IsNoob => State.MatchesWon < NoobVictories;
        public int TotalCurrentCarRating => _cars.CurrentCarUpgrade.HitPoints + Mathf.RoundToInt(_cars.CurrentWeaponUpgrade.Damage);
        public int CurrentCarRatingOffset => TotalCurrentCarRating % TierRating;
        public int Tier => TotalCurrentCarRating / TierRating;

        // A battle's experience; a victory also counts towards the matchmaking.
        public void AddBattleExp(bool victory, int exp)
        {
            if (victory)
            {
                State.MatchesWon++;
            }
            AddExp(exp);
        }

        // Levels up while the experience reaches the next level's, up to the last level defined.
        private void AddExp(int exp)
        {
            State.Exp += exp;
            while (State.Exp >= NextLevelExp && Defs.ExperienceDefs.Exists(def => def.Level == State.Level + 1))
            {
                State.Exp -= NextLevelExp;
                State.Level++;
                OnLevelUp.Invoke(State.Level);
            }
            OnExperienceChanged.Invoke();
        }
    }
}
