// Stand-in for the A* Pathfinding Project's paths: the points and graph nodes a path runs through, kept while it is claimed;
// when its last claim is released, its data goes back to the pool (the lists are emptied).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public List<GraphNode> path = new List<GraphNode>();

        private readonly List<object> _claims = new List<object>();

        public void Claim(object o)
        {
            _claims.Add(o);
        }

        public void Release(object o)
        {
            _claims.Remove(o);
            if (_claims.Count > 0) return;
            vectorPath.Clear();
            path.Clear();
        }
    }

    // A path from a start point to an end point; error when none was found.
    public class ABPath : Path
    {
        public bool error;
        public Vector3 originalStartPoint;
    }
}
