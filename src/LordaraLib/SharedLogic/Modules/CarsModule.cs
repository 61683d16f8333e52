/*
 * Keeps the player's cars on top of ItemsModule's unlock and upgrade rules: a car counts as
 * unlocked once it has a CarState in State.Cars carrying an upgrade id. Unlocking goes through
 * ItemsModule.Unlock, which calls back into SetInstalledUpgrade to create that CarState. Weapon
 * questions are forwarded to the WeaponsModule passed in, while each car stores only its main
 * weapon id. SetActiveCar and SetActiveWeapon change state first and then raise OnCarChanged or
 * OnWeaponChanged. Most readers of the active car expect ActiveCarId to name a car already in
 * State.Cars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's cars: the active one, and each unlocked car with its installed upgrade and main weapon.
    public class CarsModule : ItemsModule<CarUpgradeDef, CarsModule.ModuleState>
    {
        /// <summary>
        /// Cars gains one entry per car unlocked; ActiveCarId should name one of them, as the
        /// active-car readers below look it up there.
        /// </summary>
        [Serializable]
        public class ModuleState
        {
            public string ActiveCarId;
            public List<CarState> Cars = new List<CarState>();
        }

        /// <summary>
        /// Used to check that a weapon is unlocked and to read a weapon's definition and installed
        /// upgrade.
        /// </summary>
        private readonly WeaponsModule _weapons;

        public CarsModule(Definitions defs, ModuleState state, MoneyModule money, WeaponsModule weapons) : base(defs, state, money)
        {
            _weapons = weapons;
        }

        public ModuleEvent<string> OnCarChanged { get; } = new ModuleEvent<string>();
        public ModuleEvent<string> OnWeaponChanged { get; } = new ModuleEvent<string>();

        /// <summary>
        /// Tells ItemsModule where car upgrade levels live: the list for level searches, the
        /// dictionary for id lookups, so Definitions.OnAfterDeserialize must have run.
        /// </summary>
        protected override List<CarUpgradeDef> Upgrades => Defs.CarUpgradeDefs;
        protected override Dictionary<string, CarUpgradeDef> UpgradeDict => Defs.CarUpgradeDefDict;

        public string ActiveCarId => State.ActiveCarId;

        // A copy of the active car's state, with its main weapon's installed upgrade.
        public CarState ActiveCarClone
        {
            // Builds a new CarState on each read, so changing the result leaves the stored car
            // untouched. MainWeaponUpgradeId is null when the weapon has no installed upgrade, and
            // a missing active car throws NullReferenceException.
            get
            {
                var car = GetCar(ActiveCarId);
                return new CarState
                {
                    CarId = car.CarId,
                    UpgradeId = car.UpgradeId,
                    MainWeaponId = car.MainWeaponId,
                    MainWeaponUpgradeId = _weapons.GetUpgrade(car.MainWeaponId)?.Id
                };
            }
        }

        /// <summary>
        /// These three read through the active car on every call, so they follow SetActiveCar and
        /// SetActiveWeapon without caching.
        /// </summary>
        public WeaponDef CurrentMainWeapon => _weapons.GetDefById(GetMainWeaponIdbyCarId(ActiveCarId));
        public CarUpgradeDef CurrentCarUpgrade => GetUpgrade(ActiveCarId);
        public WeaponUpgradeDef CurrentWeaponUpgrade => _weapons.GetUpgrade(GetMainWeaponIdbyCarId(ActiveCarId));

        public bool IsCarUnlocked(string carId)
        {
            return IsUnlocked(carId);
        }

        public string GetMainWeaponIdbyCarId(string carId)
        {
            // Throws NullReferenceException for a car with no CarState, that is, a locked one.
            return GetCar(carId).MainWeaponId;
        }

        public bool IsWeaponEquippedOnCurrentCar(string weaponId)
        {
            return GetMainWeaponIdbyCarId(ActiveCarId) == weaponId;
        }

        public bool HasCarReadyForUpgrade()
        {
            // Checks every defined car, IsInGame or not; ItemsModule skips the locked ones.
            return HasReadyForUpgrade(Defs.CarDefs.Select(def => def.Id));
        }

        // The cars of the game that have the tokens to be unlocked.
        public string[] HasCarReadyForUnlock()
        {
            // Returns, in CarDefs order, the ids of cars that are in the game, still locked and
            // have tokens for their Level 0 upgrade; an empty array when none.
            return HasReadyForUnlock(Defs.CarDefs.Where(def => def.IsInGame).Select(def => def.Id));
        }

        public void SetActiveCar(string carId)
        {
            // A locked car is refused with a logged error and no event, leaving the active car as
            // it was.
            if (!IsCarUnlocked(carId))
            {
                Debug.LogError("Can't drive the locked car " + carId);
                return;
            }
            State.ActiveCarId = carId;
            OnCarChanged.Invoke(carId);
        }

        public void UnlockCar(string carId)
        {
            Unlock(carId);
        }

        // The weapon goes on the active car.
        public void SetActiveWeapon(string weaponId)
        {
            // Only the weapon's unlock is checked; the active car must exist in State.Cars or the
            // assignment below throws.
            if (!_weapons.IsWeaponUnlocked(weaponId))
            {
                Debug.LogError("Can't equip the locked weapon " + weaponId);
                return;
            }
            GetCar(ActiveCarId).MainWeaponId = weaponId;
            OnWeaponChanged.Invoke(weaponId);
        }

        protected override string InstalledUpgradeId(string itemId)
        {
            // Null, which reads as locked, when the car has no CarState.
            return GetCar(itemId)?.UpgradeId;
        }

        // A newly unlocked car gets the active car's weapon.
        protected override void SetInstalledUpgrade(string itemId, string upgradeId)
        {
            var car = GetCar(itemId);
            if (car == null)
            {
                // Example: with the active car carrying weapon w, unlocking car c adds CarState
                // {c, w} and then sets its upgrade id. GetMainWeaponIdbyCarId needs an existing
                // active car here.
                car = new CarState { CarId = itemId, MainWeaponId = GetMainWeaponIdbyCarId(ActiveCarId) };
                State.Cars.Add(car);
            }
            car.UpgradeId = upgradeId;
        }

        private CarState GetCar(string carId)
        {
            // Linear search; the first entry with that id wins, and null comes back when none
            // matches.
            return State.Cars.FirstOrDefault(car => car.CarId == carId);
        }
    }
}
