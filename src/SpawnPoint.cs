/*
 * Draws a 0.5 m editor sphere at the spawn point and a 2 m line along its forward direction, in
 * yellow for Alpha and blue for any other team.
 */
using UnityEngine;

public partial class SpawnPoint : MonoBehaviour
{
    public TestPlugins.DesertWars.Protobuff.Team Team;

    private void OnDrawGizmos()
    {
        Gizmos.color = Team != TestPlugins.DesertWars.Protobuff.Team.Alpha ? Color.blue : Color.yellow;

        Gizmos.DrawSphere(transform.position, 0.5f);
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * 2f);
    }
}
