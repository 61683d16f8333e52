/*
 * In the editor, draws a translucent sphere of radius 3 at the spawn point, colored by pickable
 * type.
 */
using UnityEngine;
using TestPlugins.DesertWars.Protobuff;

public partial class CubeSpawnPoint : MonoBehaviour
{
    public PickableType type;

    public void OnDrawGizmos()
    {
        Color col = Color.white;
        if (type == PickableType.PickableHealth)
        {
            col = Color.green;
        }
        if (type == PickableType.BlueBox)
        {
            col = Color.yellow;
        }
        if (type == PickableType.Ammo)
        {
            col = Color.red;
        }
        if (type == PickableType.RedBox)
        {
            col = Color.blue;
        }

        // Types that match no branch stay white; an alpha of 0.65 lets the scene show through.
        col.a = 0.65f;

        Gizmos.color = col;

        Gizmos.DrawSphere(transform.position, 3.0f);
    }
}
