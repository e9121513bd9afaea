// Stand-in for the Unity engine, written for this project (not Unity's code): sphere and box colliders,
// rigidbodies that move their transform, and the sphere queries the game makes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // Distance along a ray to the shape grown by radius, or -1; 0 when the start is inside.
        internal virtual float Sweep(Vector3 origin, float radius, Vector3 direction, float max) => -1f;

        internal static float Scale(Transform t)
        {
            var s = t.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        Vector3 WorldCenter => transform.TransformPoint(center);
        float WorldRadius => radius * Scale(transform);

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2 * WorldRadius));

        internal override float Sweep(Vector3 origin, float r, Vector3 direction, float max)
        {
            var total = WorldRadius + r;
            var offset = origin - WorldCenter;
            var c = Vector3.Dot(offset, offset) - total * total;
            if (c <= 0) return 0;
            var b = Vector3.Dot(offset, direction);
            var disc = b * b - c;
            if (b > 0 || disc < 0) return -1;
            var t = -b - Mathf.Sqrt(disc);
            return t <= max ? t : -1;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
            }
        }

        /// <summary>
        /// The box is treated as its axis-aligned bounds grown by r on each side, so rotation and
        /// the rounded edges of the swept sphere are ignored. Unity tests against the exact shape.
        /// </summary>
        internal override float Sweep(Vector3 origin, float r, Vector3 direction, float max)
        {
            var box = bounds;
            box.Expand(2 * r);
            if (box.Contains(origin)) return 0;
            float near = 0, far = max;
            for (int i = 0; i < 3; i++) {
                if (Mathf.Abs(direction[i]) < 1e-8f) {
                    if (origin[i] < box.min[i] || origin[i] > box.max[i]) return -1;
                    continue;
                }
                var t1 = (box.min[i] - origin[i]) / direction[i];
                var t2 = (box.max[i] - origin[i]) / direction[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) return -1;
            }
            return near;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 position
        {
            get => transform.position;
            // The transform moves at once. In Unity, setting Rigidbody.position updates the
            // transform only after the next physics step.
            set => transform.position = value;
        }


    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics
    {
        static IEnumerable<Collider> Active() =>
            Engine.SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<Collider>()).Where(c => c.enabled);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = ~0)
        {
            int n = 0;
            foreach (var collider in Active()) {
                if (n >= results.Length) break;
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (collider.Sweep(position, radius, Vector3.right, 0) == 0) results[n++] = collider;
            }
            return n;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = ~0)
        {
            direction = direction.normalized;
            int n = 0;
            foreach (var collider in Active()) {
                if (n >= results.Length) break;
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                var distance = collider.Sweep(origin, radius, direction, maxDistance);
                if (distance < 0) continue;
                var point = distance == 0 ? Vector3.zero : origin + direction * distance;
                results[n++] = new RaycastHit { collider = collider, distance = distance, point = point };
            }
            return n;
        }
    }
}
