// Stand-in for UnityEngine's Collision and ContactPoint, and the fixed physics step: moves rigidbodies, then
// sends trigger and collision enter/stay/exit messages for overlapping collider pairs (one of them with a
// Rigidbody, their layers not ignoring each other), then the playing particle systems' collisions.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
        public float separation { get; internal set; }
    }

    public class Collision
    {
        private readonly ContactPoint[] _contacts;

        internal Collision(Collider self, Collider other, ContactPoint contact)
        {
            collider = other;
            _contacts = new[] { contact };
            Rigidbody mine = self.attachedRigidbody;
            Rigidbody theirs = other.attachedRigidbody;
            relativeVelocity = (mine != null ? mine.velocity : Vector3.zero) - (theirs != null ? theirs.velocity : Vector3.zero);
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 relativeVelocity { get; }
        /// <summary>
        /// Each collision here carries exactly one contact point, while Unity reports every point
        /// where the two colliders touch.
        /// </summary>
        public ContactPoint[] contacts => (ContactPoint[])_contacts.Clone();
        public ContactPoint GetContact(int index) => _contacts[index];
    }

    public static partial class Physics
    {
        private sealed class PairState
        {
            public Collider a;
            public Collider b;
            public bool trigger;
        }

        private static Dictionary<(int, int), PairState> _pairs = new Dictionary<(int, int), PairState>();

#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Register()
        {
            EngineLoop.PhysicsStep = Step;
        }
#pragma warning restore CA2255

        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                body.Integrate(dt);
            }
            List<Collider> colliders = Candidates(AllLayers, QueryTriggerInteraction.Collide);
            int count = colliders.Count;
            ColliderShape[] shapes = new ColliderShape[count];
            Bounds[] bounds = new Bounds[count];
            Rigidbody[] bodies = new Rigidbody[count];
            for (int i = 0; i < count; i++)
            {
                shapes[i] = colliders[i].GetShape();
                bounds[i] = shapes[i].GetBounds();
                bodies[i] = colliders[i].attachedRigidbody;
            }
            Dictionary<(int, int), PairState> current = new Dictionary<(int, int), PairState>();
            for (int i = 0; i < count; i++)
            {
                Collider a = colliders[i];
                ColliderShape shapeA = shapes[i];
                Rigidbody bodyA = bodies[i];
                for (int j = i + 1; j < count; j++)
                {
                    Collider b = colliders[j];
                    Rigidbody bodyB = bodies[j];
                    if (!bounds[i].Intersects(bounds[j]) || a.gameObject == b.gameObject || (bodyA != null && bodyA == bodyB) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer))
                    {
                        continue;
                    }
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (bodyA == null && bodyB == null)
                    {
                        continue;
                    }
                    // Any non-trigger pair with a rigidbody gets collision messages here,
                    // including kinematic against static and kinematic against kinematic pairs,
                    // which send no collision messages in Unity by default.
                    ColliderShape shapeB = shapes[j];
                    float gap = ColliderShape.Distance(shapeA, shapeB, out Vector3 onA, out Vector3 onB);
                    if (gap > 1e-4f)
                    {
                        continue;
                    }
                    (int, int) key = Key(a, b);
                    bool entered = !_pairs.TryGetValue(key, out PairState state);
                    if (entered)
                    {
                        state = new PairState { a = a, b = b, trigger = trigger };
                    }
                    current[key] = state;
                    string phase = entered ? "Enter" : "Stay";
                    if (state.trigger)
                    {
                        SendTrigger(state, phase);
                    }
                    else
                    {
                        Vector3 normal = (onA - onB).normalized;
                        if (normal.sqrMagnitude < 0.5f)
                        {
                            normal = (shapeA.center - shapeB.center).normalized;
                        }
                        if (normal.sqrMagnitude < 0.5f)
                        {
                            normal = Vector3.up;
                        }
                        Vector3 point = (onA - normal * shapeA.radius + onB + normal * shapeB.radius) * 0.5f;
                        SendCollision(state, phase, point, normal, gap);
                    }
                }
            }
            Dictionary<(int, int), PairState> previous = _pairs;
            _pairs = current;
            foreach (KeyValuePair<(int, int), PairState> old in previous)
            {
                if (current.ContainsKey(old.Key))
                {
                    continue;
                }
                PairState state = old.Value;
                if (state.trigger)
                {
                    SendTrigger(state, "Exit");
                }
                else
                {
                    Vector3 pa = state.a.transform != null ? state.a.transform.position : Vector3.zero;
                    Vector3 pb = state.b.transform != null ? state.b.transform.position : Vector3.zero;
                    // An exit collision gets one made-up contact between the two transform
                    // positions here, whereas Unity's exit collision reports no contact points.
                    SendCollision(state, "Exit", (pa + pb) * 0.5f, (pa - pb).normalized, 0f);
                }
            }
            ParticleSystem.Collide();
        }

        private static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID();
            int y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        private static void SendTrigger(PairState state, string phase)
        {
            Send(state.a, "OnTrigger" + phase, state.b);
            Send(state.b, "OnTrigger" + phase, state.a);
        }

        private static void SendCollision(PairState state, string phase, Vector3 point, Vector3 normal, float separation)
        {
            if (state.a != null)
            {
                ContactPoint ca = new ContactPoint { point = point, normal = normal, thisCollider = state.a, otherCollider = state.b, separation = separation };
                Send(state.a, "OnCollision" + phase, new Collision(state.a, state.b, ca));
            }
            if (state.b != null)
            {
                ContactPoint cb = new ContactPoint { point = point, normal = -normal, thisCollider = state.b, otherCollider = state.a, separation = separation };
                Send(state.b, "OnCollision" + phase, new Collision(state.b, state.a, cb));
            }
        }

        private static void Send(Collider target, string message, object argument)
        {
            if (target == null || target.gameObject == null)
            {
                return;
            }
            GameObject own = target.gameObject;
            own.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = target.attachedRigidbody;
            if (body != null && body.gameObject != own)
            {
                body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
