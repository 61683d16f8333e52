using System.Linq;
using TestPlugins.DesertWars.Protobuff;
using UnityEngine;

namespace DesertWars
{
    // The loaded battle level's spawn points: a team's cars start at its points, in the level's order, and pass through the
    // colliders under them (the team's spawn area).
    public class SpawnPointsRegistry
    {
        public bool Initialized => Object.FindObjectsOfType<SpawnPoint>().Length > 0;

        private static SpawnPoint[] TeamPoints(Team team)
        {
            return Object.FindObjectsOfType<SpawnPoint>().Where(point => point.Team == team).ToArray();
        }

        public Transform GetSpawnPoint(Team team, int index)
        {
            return TeamPoints(team)[index].transform;
        }

        public void SetupIgnoreCollision(GameObject car, Team team)
        {
            foreach (var area in TeamPoints(team).SelectMany(point => point.GetComponentsInChildren<Collider>()))
            {
                foreach (var collider in car.GetComponentsInChildren<Collider>())
                {
                    Physics.IgnoreCollision(collider, area);
                }
            }
        }
    }
}
