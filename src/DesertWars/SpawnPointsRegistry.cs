using System.Collections.Generic;
using System.Linq;
using TestPlugins.DesertWars.Protobuff;
using UnityEngine;

namespace DesertWars
{
    // The battle level's spawn points, which register here while their level is loaded: a team's cars start at its points,
    // in the order they registered, and pass through the colliders under them (the team's spawn area).
    public class SpawnPointsRegistry
    {
        private readonly List<SpawnPoint> _spawnPoints = new List<SpawnPoint>();

        public bool Initialized => _spawnPoints.Count > 0;

        public void Register(SpawnPoint spawnPoint)
        {
            _spawnPoints.Add(spawnPoint);
        }

        public void Unregister(SpawnPoint spawnPoint)
        {
            _spawnPoints.Remove(spawnPoint);
        }

        public Transform GetSpawnPoint(Team team, int index)
        {
            return _spawnPoints.Where(point => point.Team == team).ElementAt(index).transform;
        }

        public void SetupIgnoreCollision(GameObject car, Team team)
        {
            var areas = _spawnPoints.Where(point => point.Team == team).SelectMany(point => point.GetComponentsInChildren<Collider>());
            foreach (var area in areas)
            {
                foreach (var collider in car.GetComponentsInChildren<Collider>())
                {
                    Physics.IgnoreCollision(collider, area);
                }
            }
        }
    }
}
