using UnityEngine;

// A path through its points in order; positions are spaced by arc length, t running from 0 at the first point to 1 at the last.
public class Spline : MonoBehaviour
{
    [SerializeField] private Transform[] _points;

    public float GetArcLength()
    {
        var length = 0f;
        for (var i = 1; i < _points.Length; i++)
        {
            length += Vector3.Distance(_points[i - 1].position, _points[i].position);
        }
        return length;
    }

    public Vector3 GetPosition(float t)
    {
        var remaining = Mathf.Clamp01(t) * GetArcLength();
        for (var i = 1; i < _points.Length; i++)
        {
            var segment = Vector3.Distance(_points[i - 1].position, _points[i].position);
            if (remaining <= segment && segment > 0f)
            {
                return Vector3.Lerp(_points[i - 1].position, _points[i].position, remaining / segment);
            }
            remaining -= segment;
        }
        return _points[_points.Length - 1].position;
    }
}
