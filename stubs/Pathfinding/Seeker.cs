// Stand-in for the A* Pathfinding Project's Seeker, on an open, flat level: the path asked for runs straight from start to
// end over the level's graph, and it is reported through pathCallback on the next frame unless the request is cancelled.
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;

        private ABPath _pending;

        public void StartPath(Vector3 start, Vector3 end)
        {
            _pending = new ABPath
            {
                originalStartPoint = start,
                vectorPath = { start, end },
                path = { new GraphNode(LevelGraph.Level), new GraphNode(LevelGraph.Level) }
            };
        }

        public void CancelCurrentPathRequest()
        {
            _pending = null;
        }

        private void Update()
        {
            if (_pending == null) return;
            var p = _pending;
            _pending = null;
            pathCallback?.Invoke(p);
        }
    }
}
