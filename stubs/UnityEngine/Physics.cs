// Stand-in for UnityEngine.Physics and LayerMask: the world's gravity, the collider pairs told to ignore each other, rays
// cast against the box colliders and capsules overlapping them, and layer masks. The project's layer table is not here: the
// built-in layers keep their numbers and each other name takes the next user layer when first asked for.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);

        internal static readonly HashSet<(Collider, Collider)> Ignored = new HashSet<(Collider, Collider)>();

        static Physics() => Engine.Resetting += () =>
        {
            gravity = DefaultGravity;
            Ignored.Clear();
        };

        public static Vector3 gravity { get; set; } = DefaultGravity;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                Ignored.Add((collider1, collider2));
                Ignored.Add((collider2, collider1));
            }
            else
            {
                Ignored.Remove((collider1, collider2));
                Ignored.Remove((collider2, collider1));
            }
        }

        // The enabled box colliders of active objects in the mask, triggers only when asked: each with its centre in the world,
        // the rotation into its frame and its half size.
        static IEnumerable<(BoxCollider box, Vector3 center, Quaternion toLocal, Vector3 extents)> Boxes(int layerMask, bool triggers)
        {
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0 || box.isTrigger && !triggers)
                    continue;
                var t = box.transform;
                yield return (box, t.TransformPoint(box.center), Quaternion.Inverse(t.rotation), Vector3.Scale(box.size, t.lossyScale) * 0.5f);
            }
        }

        // The ray's hits on the enabled box colliders of active objects in the mask, nearest first up to the array's length.
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            foreach (var (box, center, toLocal, extents) in Boxes(layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore))
            {
                var localOrigin = toLocal * (origin - center);
                var localDirection = toLocal * direction.normalized;
                float near = 0f, far = maxDistance;
                var normal = Vector3.zero;
                for (int axis = 0; axis < 3 && near <= far; axis++)
                {
                    if (Mathf.Abs(localDirection[axis]) < 1e-6f)
                    {
                        if (Mathf.Abs(localOrigin[axis]) > extents[axis]) near = far + 1f;
                        continue;
                    }
                    float t1 = (-extents[axis] - localOrigin[axis]) / localDirection[axis], t2 = (extents[axis] - localOrigin[axis]) / localDirection[axis];
                    if (Mathf.Min(t1, t2) > near)
                    {
                        near = Mathf.Min(t1, t2);
                        normal = Vector3.zero;
                        normal[axis] = -Mathf.Sign(localDirection[axis]);
                    }
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                }
                if (near <= far) hits.Add(new RaycastHit { collider = box, distance = near, point = origin + direction.normalized * near, normal = box.transform.rotation * normal });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Mathf.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        // The enabled box colliders of active objects in the mask within radius of the segment point0-point1, triggers too,
        // up to the array's length.
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask)
        {
            int count = 0;
            foreach (var (box, center, toLocal, extents) in Boxes(layerMask, true))
            {
                if (count == results.Length) break;
                Vector3 a = toLocal * (point0 - center), b = toLocal * (point1 - center);
                // The distance from the box grows both ways from the segment's nearest point, so a ternary search finds it.
                float Distance(float s)
                {
                    var p = Vector3.Lerp(a, b, s);
                    return (p - Vector3.Max(-extents, Vector3.Min(extents, p))).magnitude;
                }
                float lo = 0f, hi = 1f;
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (Distance(m1) < Distance(m2)) hi = m2;
                    else lo = m1;
                }
                if (Distance((lo + hi) / 2f) <= radius) results[count++] = box;
            }
            return count;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        static readonly List<string> Layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        public static int NameToLayer(string layerName)
        {
            if (!Layers.Contains(layerName)) Layers.Add(layerName);
            return Layers.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var name in layerNames) mask |= 1 << NameToLayer(name);
            return mask;
        }
    }
}
