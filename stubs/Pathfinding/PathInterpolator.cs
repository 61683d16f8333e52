// Stand-in for the A* Pathfinding Project's PathInterpolator, with the studio's four-argument MoveToCircleIntersection2D: a
// position moving along a path of points (a segment and the fraction of it passed), and the path length left after it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding.Util
{
    public class PathInterpolator
    {
        // Slack for the boundary points found by the circle test.
        const float Epsilon = 0.01f;

        private List<Vector3> _path;
        private int _segment;
        private float _fraction;

        public bool valid => _path != null;

        public Vector3 position => Point(_segment, _fraction);

        public float remainingDistance
        {
            get
            {
                var distance = (1 - _fraction) * Length(_segment);
                for (var i = _segment + 1; i < _path.Count - 1; i++) distance += Length(i);
                return distance;
            }
        }

        // A null path leaves it invalid, as in the A* project.
        public void SetPath(List<Vector3> path)
        {
            _path = path == null ? null : new List<Vector3>(path);
            _segment = 0;
            _fraction = 0;
        }

        // Moves to the point of the path closest to the given one, searching from the current segment along the path in the
        // allowed directions until the path turns away.
        public void MoveToLocallyClosestPoint(Vector3 point, bool allowForwards = true, bool allowBackwards = true)
        {
            var best = _segment;
            var fraction = Mathf.Clamp(Closest(_segment, point), allowBackwards ? 0 : _fraction, allowForwards ? 1 : _fraction);
            var bestDistance = (Point(_segment, fraction) - point).sqrMagnitude;
            foreach (var step in new[] { 1, -1 })
            {
                if (step > 0 ? !allowForwards : !allowBackwards) continue;
                for (var i = _segment + step; i >= 0 && i < _path.Count - 1; i += step)
                {
                    var f = Closest(i, point);
                    var distance = (Point(i, f) - point).sqrMagnitude;
                    if (distance > bestDistance) break;
                    best = i;
                    fraction = f;
                    bestDistance = distance;
                }
            }
            _segment = best;
            _fraction = fraction;
        }

        // Moves ahead to the first point of the path that is at least radius from the centre and not behind the forward
        // direction, both judged in the plane; to the path's end when there is none.
        public void MoveToCircleIntersection2D(Vector3 circleCenter, float radius, IMovementPlane transform, Vector3 forward)
        {
            var center = transform.ToPlane(circleCenter);
            var ahead = transform.ToPlane(forward);
            for (var from = _fraction; _segment < _path.Count - 1; _segment++, from = 0)
            {
                var a = transform.ToPlane(_path[_segment]) - center;
                var d = transform.ToPlane(_path[_segment + 1]) - transform.ToPlane(_path[_segment]);
                foreach (var f in Boundaries(a, d, radius, ahead).Where(f => f >= from && f <= 1).Append(from).OrderBy(f => f))
                {
                    var q = a + d * f;
                    if (q.magnitude >= radius - Epsilon && Vector2.Dot(q, ahead) >= -Epsilon)
                    {
                        _fraction = f;
                        return;
                    }
                }
            }
            _segment = _path.Count - 2;
            _fraction = 1;
        }

        // Along a + d f: where it leaves the circle, and where it crosses the line through the centre across the forward
        // direction.
        static IEnumerable<float> Boundaries(Vector2 a, Vector2 d, float radius, Vector2 ahead)
        {
            float dd = Vector2.Dot(d, d), ad = Vector2.Dot(a, d), disc = ad * ad - dd * (Vector2.Dot(a, a) - radius * radius);
            if (dd > 0 && disc >= 0) yield return (-ad + Mathf.Sqrt(disc)) / dd;
            var df = Vector2.Dot(d, ahead);
            if (df != 0) yield return -Vector2.Dot(a, ahead) / df;
        }

        float Closest(int segment, Vector3 point)
        {
            var d = _path[segment + 1] - _path[segment];
            return d.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(point - _path[segment], d) / d.sqrMagnitude) : 0;
        }

        Vector3 Point(int segment, float fraction) => Vector3.Lerp(_path[segment], _path[segment + 1], fraction);

        float Length(int segment) => Vector3.Distance(_path[segment], _path[segment + 1]);
    }
}
