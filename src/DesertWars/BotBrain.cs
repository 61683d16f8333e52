using System.Linq;
using UnityEngine;

namespace DesertWars
{
    // A bot's mind: while on, it picks the car the bot drives at, the nearest living enemy it can see.
    public class BotBrain : MonoBehaviour
    {
        public enum TargetType
        {
            None,
            Car
        }

        private CarScript _car;

        public CarScript TargetCar { get; private set; }
        public TargetType CurrenTargetType { get; private set; }

        private void Awake()
        {
            _car = GetComponent<CarScript>();
        }

        private void Update()
        {
            TargetCar = _car.Enemies.Where(e => e.damageable.isAlive && !e.IsInvisible)
                .OrderBy(e => (e.transform.position - transform.position).sqrMagnitude)
                .FirstOrDefault();
            CurrenTargetType = TargetCar != null ? TargetType.Car : TargetType.None;
        }
    }
}
