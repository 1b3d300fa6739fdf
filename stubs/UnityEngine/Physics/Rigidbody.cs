// Stand-in for UnityEngine's Rigidbody, FixedJoint and their enums: a body moved by its velocity each fixed step, no solver.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;
        public bool freezeRotation;
        public RigidbodyInterpolation interpolation;
        private Vector3 _pendingAcceleration;
        private Vector3? _pendingPosition;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void MovePosition(Vector3 position)
        {
            _pendingPosition = position;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float invMass = mass > 0f ? 1f / mass : 0f;
            switch (mode)
            {
                case ForceMode.Force:
                    _pendingAcceleration += force * invMass;
                    break;
                case ForceMode.Acceleration:
                    _pendingAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    velocity += force * invMass;
                    break;
                case ForceMode.VelocityChange:
                    velocity += force;
                    break;
            }
        }

        /// <summary>
        /// The position is ignored, so no torque results, unlike Unity, which also spins the body
        /// when the force acts off its centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 offset = transform.position - from;
            float dist = offset.magnitude;
            float scale = 1f;
            if (explosionRadius > 0f)
            {
                if (dist > explosionRadius)
                {
                    return;
                }
                scale = 1f - dist / explosionRadius;
            }
            Vector3 dir = dist > 1e-6f ? offset / dist : Vector3.up;
            AddForce(dir * explosionForce * scale, mode);
        }

        internal void Integrate(float dt)
        {
            if (_pendingPosition.HasValue)
            {
                transform.position = _pendingPosition.Value;
                _pendingPosition = null;
            }
            if (isKinematic)
            {
                _pendingAcceleration = Vector3.zero;
                return;
            }
            Vector3 acceleration = _pendingAcceleration + (useGravity ? Physics.gravity : Vector3.zero);
            _pendingAcceleration = Vector3.zero;
            velocity += acceleration * dt;
            if (drag > 0f)
            {
                velocity *= Mathf.Clamp01(1f - drag * dt);
            }
            // Only the position moves: nothing pushes colliding bodies apart and nothing rotates,
            // whereas Unity's solver resolves contacts and applies angular velocity.
            transform.position += velocity * dt;
        }
    }

    public class Joint : Component
    {
    }

    /// <summary>
    /// Holds nothing together in this stub, while a Unity FixedJoint locks its body to the
    /// connected one.
    /// </summary>
    public class FixedJoint : Joint
    {
    }
}
