// Stand-in for the A* Pathfinding Project's movement plane: a graph's plane, here the world's XZ plane (the identity
// transform), on which a point or direction is judged in 2D.
using UnityEngine;

namespace Pathfinding.Util
{
    public interface IMovementPlane
    {
        Vector2 ToPlane(Vector3 p);
    }

    public class GraphTransform : IMovementPlane
    {
        public static readonly GraphTransform identityTransform = new GraphTransform();

        public Vector2 ToPlane(Vector3 p) => new Vector2(p.x, p.z);
    }
}
