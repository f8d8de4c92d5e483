// Part of the stand-in for Unity's engine: physics queries (Raycast, Linecast) against box colliders,
// trigger-enter messages, and the Collider, BoxCollider and Rigidbody components. There is no simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Collide is missing here; UseGlobal lets rays hit triggers, which is what Unity does with its
    /// default queriesHitTriggers.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static Physics() => Engine.Resetting += touching.Clear;

        static IEnumerable<Collider> Live() =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy);

        /// <summary>
        /// Only a collider that overrides Intersect can be hit, and here that is only BoxCollider;
        /// in Unity every collider shape answers rays.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            direction = direction.normalized;
            if (direction == Vector3.zero) return false;
            bool triggers = queryTriggerInteraction != QueryTriggerInteraction.Ignore;
            bool found = false;
            foreach (Collider c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && !triggers) continue;
                if (c.Intersect(origin, direction, out float t, out Vector3 n) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = origin + direction * t, normal = n, distance = t, collider = c };
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// This overload takes no trigger setting, unlike Unity's, so it always uses UseGlobal.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        // Called by the frame loop after each fixed step: sends OnTriggerEnter to both objects when a
        // collider's bounds start overlapping a trigger's bounds and one of them has a Rigidbody.
        internal static void ProcessTriggers()
        {
            // Only entries are reported, from the overlap of axis-aligned bounds; Unity tests the
            // colliders' real shapes and also sends OnTriggerStay and OnTriggerExit.
            Collider[] all = Live().ToArray();
            Bounds[] box = all.Select(c => c.bounds).ToArray();
            Rigidbody[] body = all.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    if (!all[i].isTrigger && !all[j].isTrigger || body[i] == null && body[j] == null || body[i] == body[j]) continue;
                    if (!box[i].Intersects(box[j])) continue;
                    var pair = all[i].GetInstanceID() < all[j].GetInstanceID() ? (all[i], all[j]) : (all[j], all[i]);
                    now.Add(pair);
                    if (!touching.Contains(pair)) entered.Add(pair);
                }
            touching = now;
            foreach (var (a, b) in entered)
            {
                if (a == null || b == null) continue;
                a.gameObject.SendMessage("OnTriggerEnter", b);
                b.gameObject.SendMessage("OnTriggerEnter", a);
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>
        /// A plain collider here has a zero-size box at its position; in Unity the bounds enclose
        /// the collider's shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody r = t.GetComponent<Rigidbody>();
                    if (r != null) return r;
                }
                return null;
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        // The world axis-aligned box around a local box placed by the transform.
        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
        {
            Matrix4x4 m = t.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(center + Vector3.Scale(size * 0.5f,
                    new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }

        // Distance along a normalized world ray to the surface, and the world normal there.
        internal virtual bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0; normal = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => WorldBounds(transform, center, size);

        // Slab test in the box's local space; an affine map keeps the ray parameter, so t is the
        // world distance. A ray starting inside the box does not hit it, as in Unity.
        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0; normal = Vector3.zero;
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(origin) - center, d = w2l.MultiplyVector(direction);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float h = Math.Abs(size[i]) * 0.5f;
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -h || o[i] > h) return false;
                    continue;
                }
                float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                float s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0) return false;
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            // Normals map with the transpose of the world-to-local matrix.
            normal = new Vector3(w2l[0, 0] * n.x + w2l[1, 0] * n.y + w2l[2, 0] * n.z,
                w2l[0, 1] * n.x + w2l[1, 1] * n.y + w2l[2, 1] * n.z,
                w2l[0, 2] * n.x + w2l[1, 2] * n.y + w2l[2, 2] * n.z).normalized;
            distance = tmin;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public Vector3 centerOfMass;

        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// The transform moves at once here; in Unity MovePosition takes effect in the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
    }
}
