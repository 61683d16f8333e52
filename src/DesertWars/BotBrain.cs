using System.Linq;
using UnityEngine;

namespace DesertWars
{
    // A bot's mind: while on, it picks the car the bot drives at, the nearest living enemy it can see, and the car's path
    // follower chases it.
    public class BotBrain : MonoBehaviour
    {
        public enum TargetType
        {
            None,
            Car
        }

        private CarScript _car;
        private VehiclePath _path;

        public CarScript TargetCar { get; private set; }
        public TargetType CurrentTargetType { get; private set; }

        private void Awake()
        {
            _car = GetComponent<CarScript>();
            _path = GetComponent<VehiclePath>();
        }

        // The car's driver and path follower are off until a mind drives it; the follower woke before the mind was added.
        private void OnEnable()
        {
            GetComponent<VehicleBotInput>().enabled = true;
            _path._botBrain = this;
            _path.enabled = true;
        }

        private void Update()
        {
            TargetCar = _car.Enemies.Where(e => e.damageable.isAlive && !e.IsInvisible)
                .OrderBy(e => (e.transform.position - transform.position).sqrMagnitude)
                .FirstOrDefault();
            CurrentTargetType = TargetCar != null ? TargetType.Car : TargetType.None;
            _path.target = TargetCar != null ? TargetCar.transform : null;
        }
    }
}
