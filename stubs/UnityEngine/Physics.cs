// Stand-in for Unity's physics (UnityEngine: Rigidbody, Collider, Collision, Physics): bodies move by their velocity,
// overlaps of bounds send trigger and collision messages, no collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal Vector3 size = Vector3.one;
        public bool isTrigger;
        public bool enabled { get; set; } = true;

        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // The box here follows position and scale but ignores rotation; Unity's bounds
                // enclose the rotated collider.
                return new Bounds(transform.position, Vector3.Scale(size, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z))));
            }
        }

        internal Rigidbody body => GetComponentInParent<Rigidbody>();
    }

    public class Rigidbody : Component
    {
        internal Quaternion? nextRotation;
        public Vector3 velocity;
        public float mass = 1f;

        public void MoveRotation(Quaternion rotation)
        {
            nextRotation = rotation;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        internal static Dictionary<long, (Collider, Collider)> contacts = new Dictionary<long, (Collider, Collider)>();
        internal static HashSet<long> ignored = new HashSet<long>();

        private static long Pair(Collider a, Collider b) => a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add(Pair(a, b));
                contacts.Remove(Pair(a, b));
            }
            else
            {
                ignored.Remove(Pair(a, b));
            }
        }

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in Engine.bodies.Where(Engine.Live).ToList())
            {
                // Bodies move only by their velocity here, with no gravity or drag; a Unity
                // Rigidbody falls under gravity by default.
                rb.transform.position += rb.velocity * dt;
                if (rb.nextRotation.HasValue)
                {
                    rb.transform.rotation = rb.nextRotation.Value;
                    rb.nextRotation = null;
                }
            }
            Dictionary<long, (Collider, Collider)> now = new Dictionary<long, (Collider, Collider)>();
            List<(Collider, Rigidbody, Bounds)> all = Live().Select(c => (c, c.body, c.bounds)).ToList();
            foreach ((Collider a, Rigidbody rb, Bounds ab) in all.Where(x => !(x.Item2 is null)).ToList())
            {
                foreach ((Collider b, Rigidbody other, Bounds bb) in all)
                {
                    if (ReferenceEquals(other, rb) || !ab.Intersects(bb))
                    {
                        continue;
                    }
                    long pair = Pair(a, b);
                    if (!a.enabled || !b.enabled || a.destroyed || b.destroyed || now.ContainsKey(pair) || ignored.Contains(pair))
                    {
                        continue;
                    }
                    now[pair] = (a, b);
                    if (!contacts.ContainsKey(pair))
                    {
                        Enter(a, ab, b, bb);
                    }
                }
            }
            // Only the enter messages and OnTriggerExit are sent here; Unity also sends the Stay
            // messages and OnCollisionExit.
            foreach ((Collider a, Collider b) in contacts.Where(p => !now.ContainsKey(p.Key)).Select(p => p.Value))
            {
                if ((a.isTrigger || b.isTrigger) && Engine.Live(a) && a.enabled && Engine.Live(b) && b.enabled)
                {
                    Engine.SendTo(Receiver(a), "OnTriggerExit", b);
                    Engine.SendTo(Receiver(b), "OnTriggerExit", a);
                }
            }
            contacts = now;
        }

        // A body's messages go to the object holding the Rigidbody.
        private static GameObject Receiver(Collider c) => c.body != null ? c.body.gameObject : c.gameObject;

        private static void Enter(Collider a, Bounds ba, Collider b, Bounds bb)
        {
            if (a.isTrigger || b.isTrigger)
            {
                Engine.SendTo(Receiver(a), "OnTriggerEnter", b);
                Engine.SendTo(Receiver(b), "OnTriggerEnter", a);
                return;
            }
            Vector3 min = new Vector3(System.Math.Max(ba.min.x, bb.min.x), System.Math.Max(ba.min.y, bb.min.y), System.Math.Max(ba.min.z, bb.min.z));
            Vector3 max = new Vector3(System.Math.Min(ba.max.x, bb.max.x), System.Math.Min(ba.max.y, bb.max.y), System.Math.Min(ba.max.z, bb.max.z));
            Vector3 point = (min + max) / 2f;
            Vector3 normal = ba.center - bb.center;
            // The normal is flattened to the horizontal plane here and points from the other
            // collider's center toward this one's; Unity reports the true contact normal.
            normal.y = 0f;
            Engine.SendTo(Receiver(a), "OnCollisionEnter", Hit(b, point, normal.normalized));
            Engine.SendTo(Receiver(b), "OnCollisionEnter", Hit(a, point, -normal.normalized));
        }

        private static Collision Hit(Collider other, Vector3 point, Vector3 normal) =>
            new Collision { collider = other, contacts = new[] { new ContactPoint { point = point, normal = normal } } };

        private static IEnumerable<Collider> Live() => Engine.colliders.Where(c => Engine.Live(c) && c.enabled);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) =>
            Live().Where(c => c.bounds.Intersects(new Bounds(center, halfExtents * 2f))).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Live().Where(c =>
            {
                Bounds b = c.bounds;
                Vector3 closest = new Vector3(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y), Mathf.Clamp(position.z, b.min.z, b.max.z));
                return Vector3.Distance(closest, position) <= radius;
            }).ToArray();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 d = direction.normalized;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Live().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                // Slab test of the ray against the box.
                Bounds b = c.bounds;
                float near = 0f;
                float far = maxDistance;
                float[] o = { origin.x, origin.y, origin.z };
                float[] v = { d.x, d.y, d.z };
                float[] lo = { b.min.x, b.min.y, b.min.z };
                float[] hi = { b.max.x, b.max.y, b.max.z };
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (System.Math.Abs(v[i]) < 1e-6f)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i])
                        {
                            far = -1f;
                        }
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / v[i];
                    float t2 = (hi[i] - o[i]) / v[i];
                    near = System.Math.Max(near, System.Math.Min(t1, t2));
                    far = System.Math.Min(far, System.Math.Max(t1, t2));
                }
                if (near <= far)
                {
                    // A hit carries only the collider here; Unity's RaycastHit also gives the
                    // point, normal and distance.
                    hits.Add(new RaycastHit { collider = c });
                }
            }
            return hits.ToArray();
        }
    }
}
