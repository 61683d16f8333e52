using System;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The one upgrade that may run at a time: bought with the item's tokens and soft money, it is installed when its
    // Duration has passed, or at once when sped up with premium money.
    public class UpgradesModule : SharedLogicModule<UpgradesModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public string UpgradeId;
            public DateTime StartTime;
        }

        private readonly SharedTime _time;
        private readonly MoneyModule _money;
        private readonly CarsModule _cars;
        private readonly WeaponsModule _weapons;

        public UpgradesModule(Definitions defs, ModuleState state, SharedTime time, MoneyModule money, CarsModule cars, WeaponsModule weapons) : base(defs, state)
        {
            _time = time;
            _money = money;
            _cars = cars;
            _weapons = weapons;
        }

        public ModuleEvent<UpgradeInfo> OnUpgradeStarted { get; } = new ModuleEvent<UpgradeInfo>();
        public ModuleEvent<UpgradeInfo> OnUpgradeFinished { get; } = new ModuleEvent<UpgradeInfo>();
        // Another upgrade is running: the one asked for is not started.
        public ModuleEvent<UpgradeInfo> OnUpgradeConflict { get; } = new ModuleEvent<UpgradeInfo>();

        public UpgradeInfo? CurrentUpgrade => State.UpgradeId == null ? null : new UpgradeInfo(GetDef(State.UpgradeId));

        public TimeSpan RemainUpgradeTime(DateTime now)
        {
            return State.UpgradeId == null ? TimeSpan.Zero : State.StartTime.AddSeconds(GetDef(State.UpgradeId).Duration) - now;
        }

        // One premium coin for each minute left, a started minute counting whole.
        public int GetPriceForReducingByMoney(DateTime now)
        {
            return (int)Math.Ceiling(Math.Max(0, RemainUpgradeTime(now).TotalMinutes));
        }

        // Starts the item's next level.
        public void BuyUpgrade(string upgradeId)
        {
            var def = GetDef(upgradeId);
            if (State.UpgradeId != null)
            {
                OnUpgradeConflict.Invoke(new UpgradeInfo(def));
                return;
            }
            var installed = def is CarUpgradeDef ? (UpgradeDef)_cars.GetUpgrade(def.ItemId) : _weapons.GetUpgrade(def.ItemId);
            if (installed == null || def.Level != installed.Level + 1 || _money.Tokens(def.ItemId) < def.TokenPrice)
            {
                Debug.LogError("Can't buy the upgrade " + upgradeId);
                return;
            }
            if (!_money.TryToSpend(def.IngamePrice, 0, def.ItemId))
            {
                return;
            }
            State.UpgradeId = upgradeId;
            State.StartTime = _time.Now;
            _money.SpendTokens(def.ItemId, def.TokenPrice);
            OnUpgradeStarted.Invoke(new UpgradeInfo(def));
        }

        public void SpeedUpUpgrade()
        {
            if (State.UpgradeId != null && _money.TryToSpend(0, GetPriceForReducingByMoney(_time.Now), State.UpgradeId))
            {
                Finish();
            }
        }

        // Run by the timer check: installs the running upgrade once its time is over.
        public void Update(DateTime now)
        {
            if (State.UpgradeId != null && RemainUpgradeTime(now) <= TimeSpan.Zero)
            {
                Finish();
            }
        }

        private void Finish()
        {
            var def = GetDef(State.UpgradeId);
            State.UpgradeId = null;
            if (def is CarUpgradeDef)
            {
                _cars.Install((CarUpgradeDef)def);
            }
            else
            {
                _weapons.Install((WeaponUpgradeDef)def);
            }
            OnUpgradeFinished.Invoke(new UpgradeInfo(def));
        }

        private UpgradeDef GetDef(string upgradeId)
        {
            CarUpgradeDef car;
            return Defs.CarUpgradeDefDict.TryGetValue(upgradeId, out car) ? car : Defs.WeaponUpgradeDefDict[upgradeId];
        }
    }
}
