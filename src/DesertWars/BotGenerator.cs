using System.Collections.Generic;
using System.Linq;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // The bots that fill a room: each drives a car of the game, at one of its upgrades, with a weapon at one of its upgrades,
    // picked at random.
    public class BotGenerator
    {
        private readonly Definitions _defs = ContainerHolder.Container.Resolve<Definitions>();

        public List<CarState> GenerateBots(int count)
        {
            var cars = _defs.CarUpgradeDefs.Where(upgrade => _defs.CarDefDict[upgrade.ItemId].IsInGame).ToList();
            var weapons = _defs.WeaponUpgradeDefs;
            var bots = new List<CarState>();
            for (var i = 0; i < count; i++)
            {
                var car = cars[Random.Range(0, cars.Count)];
                var weapon = weapons[Random.Range(0, weapons.Count)];
                bots.Add(new CarState { CarId = car.ItemId, UpgradeId = car.Id, MainWeaponId = weapon.ItemId, MainWeaponUpgradeId = weapon.Id });
            }
            return bots;
        }
    }
}
