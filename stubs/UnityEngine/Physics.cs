// Stand-in for UnityEngine's physics (rigidbodies, box colliders, contacts) and NavMeshAgent; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }

        /// <summary>Pushes away from the centre, lowered by upwardsModifier, fading to nothing at the radius.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 pos = transform.position;
            float distance = Vector3.Distance(pos, explosionPosition);
            if (explosionRadius > 0 && distance > explosionRadius) return;
            float scale = explosionRadius > 0 ? 1f - distance / explosionRadius : 1f;
            Vector3 dir = (pos - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            AddForce(dir * explosionForce * scale, mode);
        }

        internal bool HasBodyAbove()
        {
            for (var t = transform.parent; t != null; t = t.parent)
            {
                if (t.gameObject.GetComponent<Rigidbody>() != null) return true;
            }
            return false;
        }
    }

    public struct JointLimits
    {
        public float min, max;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 connectedAnchor;
    }

    public class HingeJoint : Joint
    {
        public JointLimits limits;
    }

    public struct Bounds
    {
        public Vector3 min, max;
        public Vector3 size { get { return max - min; } }
        public Vector3 ClosestPoint(Vector3 p) { return Vector3.Max(min, Vector3.Min(max, p)); }
        internal bool Touches(Bounds o, float eps)
        {
            return min.x <= o.max.x + eps && o.min.x <= max.x + eps && min.y <= o.max.y + eps && o.min.y <= max.y + eps && min.z <= o.max.z + eps && o.min.z <= max.z + eps;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds { min = transform.position, max = transform.position }; } }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
        internal bool Active { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
    }

    /// <summary>Its world box is the axis-aligned box around its eight transformed corners.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 h = size * 0.5f, lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (int i = 0; i < 8; i++)
                {
                    var p = transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                    lo = Vector3.Min(lo, p);
                    hi = Vector3.Max(hi, p);
                }
                return new Bounds { min = lo, max = hi };
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Collider thisCollider, otherCollider;
    }

    public class Collision
    {
        public readonly GameObject gameObject;
        public readonly ContactPoint[] contacts;
        /// <summary>
        /// Holds a single contact point, the centre of the overlap of the two boxes, where Unity
        /// reports the actual contact points.
        /// </summary>
        internal Collision(Collider self, Collider other, Vector3 point)
        {
            gameObject = other.gameObject;
            contacts = new[] { new ContactPoint { point = point, thisCollider = self, otherCollider = other } };
        }
    }

    public static class Physics
    {
        const float Gravity = -9.81f;
        internal const float Touch = 0.01f;
        const float Friction = 10f;
        internal static readonly Dictionary<(int, int), (Collider, Collider)> contacts = new Dictionary<(int, int), (Collider, Collider)>();

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return ActiveColliders().Where(c => Vector3.Distance(c.bounds.ClosestPoint(position), position) <= radius).ToArray();
        }

        static List<Collider> ActiveColliders() { return Host.components.OfType<Collider>().Where(c => c.Active).ToList(); }

        /// <summary>
        /// Rotation is never integrated, so angularVelocity and angularDrag have no effect, and
        /// joints are not enforced. The step only applies gravity and drag, rests bodies on top of
        /// colliders without a Rigidbody, and separates overlapping bodies sideways. Unity resolves
        /// contacts in every direction.
        /// </summary>
        internal static void Step(float dt)
        {
            var colliders = ActiveColliders();
            var solids = colliders.Where(c => !c.isTrigger).ToLookup(c => c.attachedRigidbody);
            var statics = solids[null].ToList();
            // A Rigidbody that has another Rigidbody above it in the hierarchy is skipped and only
            // follows its parent's transform. In Unity, each such body is simulated on its own.
            var bodies = Host.components.OfType<Rigidbody>().Where(rb => !rb.HasBodyAbove()).ToList();
            foreach (var rb in bodies)
            {
                if (!Free(rb)) continue;
                if (rb.useGravity) rb.velocity += new Vector3(0, Gravity * dt, 0);
                rb.velocity *= Mathf.Clamp01(1f - rb.drag * dt);
                rb.transform.position += rb.velocity * dt;
                Rest(rb, solids[rb].ToList(), statics, dt);
            }
            SendContacts(colliders);
            var solidBodies = bodies.Where(Free).Select(rb => (rb, own: solids[rb].Where(c => c.Active).ToList())).Where(p => p.own.Count > 0).ToList();
            if (Separate(solidBodies)) SendContacts(ActiveColliders());
        }

        static bool Free(Rigidbody rb) { return !rb.destroyed && !rb.isKinematic && rb.gameObject.activeInHierarchy; }

        static Bounds Box(List<Collider> own)
        {
            Bounds b = own[0].bounds;
            foreach (var c in own.Skip(1)) b = new Bounds { min = Vector3.Min(b.min, c.bounds.min), max = Vector3.Max(b.max, c.bounds.max) };
            return b;
        }

        /// <summary>Two bodies whose solid boxes overlap are pushed apart sideways, along the axis of least overlap, just past touching; the lighter moves further. Says whether any moved, as their contacts then end.</summary>
        static bool Separate(List<(Rigidbody rb, List<Collider> own)> bodies)
        {
            var boxes = bodies.Select(p => Box(p.own)).ToArray();
            bool moved = false;
            for (int i = 0; i < bodies.Count; i++)
            {
                for (int j = i + 1; j < bodies.Count; j++)
                {
                    Bounds a = boxes[i], b = boxes[j];
                    float right = b.max.x - a.min.x, left = a.max.x - b.min.x, front = b.max.z - a.min.z, back = a.max.z - b.min.z;
                    if (Math.Min(right, left) <= 0 || Math.Min(front, back) <= 0 || a.min.y >= b.max.y || b.min.y >= a.max.y) continue;
                    Vector3 push = Math.Min(right, left) < Math.Min(front, back) ? new Vector3(right < left ? right : -left, 0, 0) : new Vector3(0, 0, front < back ? front : -back);
                    push += push.normalized * 2 * Touch;
                    Rigidbody one = bodies[i].rb, other = bodies[j].rb;
                    float share = other.mass / (one.mass + other.mass);
                    one.transform.position += push * share;
                    other.transform.position -= push * (1 - share);
                    boxes[i] = new Bounds { min = a.min + push * share, max = a.max + push * share };
                    boxes[j] = new Bounds { min = b.min - push * (1 - share), max = b.max - push * (1 - share) };
                    moved = true;
                }
            }
            return moved;
        }

        /// <summary>A body on a solid collider without a Rigidbody is pushed out of it, stops falling and slides to a halt.</summary>
        static void Rest(Rigidbody rb, List<Collider> own, List<Collider> statics, float dt)
        {
            if (own.Count == 0) return;
            Bounds b = Box(own);
            foreach (var s in statics)
            {
                Bounds g = s.bounds;
                if (b.min.x >= g.max.x || g.min.x >= b.max.x || b.min.z >= g.max.z || g.min.z >= b.max.z) continue;
                float depth = g.max.y - b.min.y;
                if (depth < -Touch || depth > Math.Max(0.5f * b.size.y, Math.Abs(rb.velocity.y) * dt + 0.05f)) continue;
                if (depth > 0) rb.transform.position += new Vector3(0, depth, 0);
                float keep = Mathf.Clamp01(1f - Friction * dt);
                rb.velocity = new Vector3(rb.velocity.x * keep, Math.Max(rb.velocity.y, 0), rb.velocity.z * keep);
                return;
            }
        }

        /// <summary>
        /// Only OnCollisionEnter, OnCollisionExit and OnTriggerEnter are ever sent. Unity also
        /// sends OnCollisionStay, OnTriggerStay and OnTriggerExit, which this stub never raises.
        /// </summary>
        static void SendContacts(List<Collider> colliders)
        {
            var bounds = colliders.Select(c => c.bounds).ToArray();
            var bodies = colliders.Select(c => c.attachedRigidbody).ToArray();
            var touching = new HashSet<(int, int)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    if (bodies[i] == null && bodies[j] == null) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue;
                    if (!bounds[i].Touches(bounds[j], Touch)) continue;
                    var a = colliders[i]; var b = colliders[j];
                    var key = a.id < b.id ? (a.id, b.id) : (b.id, a.id);
                    touching.Add(key);
                    if (!contacts.ContainsKey(key))
                    {
                        contacts[key] = (a, b);
                        entered.Add((a, b));
                    }
                }
            }
            foreach (var key in contacts.Keys.Where(k => !touching.Contains(k)).ToList())
            {
                var (a, b) = contacts[key];
                contacts.Remove(key);
                if (!a.isTrigger && !b.isTrigger && a.Active && b.Active)
                {
                    SendToBody(a, "OnCollisionExit", new Collision(a, b, Mid(a.bounds, b.bounds)));
                    SendToBody(b, "OnCollisionExit", new Collision(b, a, Mid(a.bounds, b.bounds)));
                }
            }
            foreach (var (a, b) in entered)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    SendTrigger(a, b);
                    SendTrigger(b, a);
                }
                else
                {
                    Vector3 p = Mid(a.bounds, b.bounds);
                    SendToBody(a, "OnCollisionEnter", new Collision(a, b, p));
                    SendToBody(b, "OnCollisionEnter", new Collision(b, a, p));
                }
            }
        }

        static Vector3 Mid(Bounds a, Bounds b) { return (Vector3.Max(a.min, b.min) + Vector3.Min(a.max, b.max)) * 0.5f; }

        static void SendToBody(Collider self, string message, Collision collision)
        {
            var rb = self.attachedRigidbody;
            if (rb != null && self.Active && rb.gameObject.activeInHierarchy) rb.gameObject.SendMessage(message, collision);
        }

        static void SendTrigger(Collider self, Collider other)
        {
            if (!self.Active || !other.Active) return;
            self.gameObject.SendMessage("OnTriggerEnter", other);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject && rb.gameObject.activeInHierarchy) rb.gameObject.SendMessage("OnTriggerEnter", other);
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks its object on x/z toward the destination, facing the way it goes, while its box stands on a Ground collider's top, never off that top.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float acceleration = 8f;
        /// <summary>
        /// Never read here, whereas Unity places the transform baseOffset above the NavMesh
        /// surface.
        /// </summary>
        public float baseOffset;
        bool hasPath;
        Vector3 destination;

        /// <summary>
        /// Checks only that the agent is enabled and active. Unity also fails when the agent is not
        /// placed on a NavMesh.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogErrorFormat("SetDestination can only be called on an active agent.");
                return false;
            }
            destination = target;
            hasPath = true;
            return true;
        }

        /// <summary>
        /// Always returns true for any point. Unity's Warp can fail and return false.
        /// </summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
            return true;
        }

        /// <summary>
        /// No path is planned. The agent walks straight at constant speed, ignores acceleration and
        /// angularSpeed, snaps to face its heading, and keeps its height. Unity steers along the
        /// NavMesh, accelerates, turns at angularSpeed and follows the mesh height.
        /// </summary>
        internal static void StepAll(float dt)
        {
            var grounds = Host.components.OfType<Collider>().Where(c => c.Active && c.CompareTag("Ground")).Select(c => c.bounds).ToList();
            foreach (var agent in Host.components.OfType<NavMeshAgent>().ToList())
            {
                if (!agent.enabled || !agent.gameObject.activeInHierarchy) agent.hasPath = false;
                if (!agent.hasPath) continue;
                Vector3 pos = agent.transform.position;
                Vector3 to = agent.destination - pos;
                to.y = 0;
                float distance = to.magnitude;
                if (distance < 0.05f) { agent.hasPath = false; continue; }
                Bounds box = agent.GetComponent<Collider>().bounds;
                var under = grounds.Where(g => box.min.x < g.max.x && g.min.x < box.max.x && box.min.z < g.max.z && g.min.z < box.max.z && box.min.y >= g.max.y - Physics.Touch).ToList();
                if (under.Count == 0) continue;
                Vector3 next = pos + to / distance * Math.Min(agent.speed * dt, distance);
                Bounds g0 = under[0];
                next.x = Mathf.Clamp(next.x, g0.min.x, g0.max.x);
                next.z = Mathf.Clamp(next.z, g0.min.z, g0.max.z);
                if ((next - pos).sqrMagnitude < 1e-10f) { agent.hasPath = false; continue; }
                agent.transform.position = next;
                agent.transform.rotation = Quaternion.LookRotation(to);
            }
        }
    }
}
