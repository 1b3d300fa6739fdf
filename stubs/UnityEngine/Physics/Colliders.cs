// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider and CapsuleCollider.
// Each shape is held in world space as an oriented box swept by a sphere radius.
using System;

namespace UnityEngine
{
    internal struct ColliderShape
    {
        public Vector3 center;
        public Quaternion rotation;
        public Vector3 half;
        public float radius;

        public Vector3 ClosestCore(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - center);
            local.x = Mathf.Clamp(local.x, -half.x, half.x);
            local.y = Mathf.Clamp(local.y, -half.y, half.y);
            local.z = Mathf.Clamp(local.z, -half.z, half.z);
            return center + rotation * local;
        }

        public Vector3 Closest(Vector3 p)
        {
            Vector3 q = ClosestCore(p);
            Vector3 d = p - q;
            return d.sqrMagnitude <= radius * radius ? p : q + d.normalized * radius;
        }

        public Bounds GetBounds()
        {
            Vector3 ax = rotation * new Vector3(half.x, 0f, 0f);
            Vector3 ay = rotation * new Vector3(0f, half.y, 0f);
            Vector3 az = rotation * new Vector3(0f, 0f, half.z);
            Vector3 e = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z)) + Vector3.one * radius;
            return new Bounds(center, e * 2f);
        }

        // Casts a sphere of the given radius (0 for a ray) along a unit direction; false if it misses or starts inside.
        public bool Cast(Vector3 origin, Vector3 dir, float castRadius, float maxDistance, out float distance, out Vector3 normal, out bool startsInside)
        {
            distance = 0f;
            normal = Vector3.zero;
            float r = radius + castRadius;
            Quaternion inv = Quaternion.Inverse(rotation);
            Vector3 o = inv * (origin - center);
            Vector3 d = inv * dir;
            float t0 = 0f, t1 = maxDistance;
            int enterAxis = -1;
            float enterSign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float h = half[i] + r;
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -h || o[i] > h)
                    {
                        startsInside = false;
                        return false;
                    }
                    continue;
                }
                float a = (-h - o[i]) / d[i];
                float b = (h - o[i]) / d[i];
                float sign = -1f;
                if (a > b)
                {
                    (a, b) = (b, a);
                    sign = 1f;
                }
                if (a > t0)
                {
                    t0 = a;
                    enterAxis = i;
                    enterSign = sign;
                }
                t1 = Math.Min(t1, b);
                if (t0 > t1)
                {
                    startsInside = false;
                    return false;
                }
            }
            startsInside = Gap(origin, r) <= 0f;
            if (startsInside)
            {
                return false;
            }
            if (r <= 0f)
            {
                if (enterAxis < 0)
                {
                    return false;
                }
                Vector3 n = Vector3.zero;
                n[enterAxis] = enterSign;
                normal = rotation * n;
                distance = t0;
                return true;
            }
            float lo = t0, hi = t1;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f;
                float m2 = hi - (hi - lo) / 3f;
                if (Gap(origin + dir * m1, r) < Gap(origin + dir * m2, r))
                {
                    hi = m2;
                }
                else
                {
                    lo = m1;
                }
            }
            float tMin = (lo + hi) * 0.5f;
            if (Gap(origin + dir * tMin, r) > 1e-5f)
            {
                return false;
            }
            lo = t0;
            hi = tMin;
            for (int i = 0; i < 40; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (Gap(origin + dir * mid, r) > 0f)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            distance = hi;
            Vector3 at = origin + dir * hi;
            normal = (at - ClosestCore(at)).normalized;
            if (normal.sqrMagnitude < 0.5f)
            {
                normal = -dir;
            }
            return true;
        }

        private float Gap(Vector3 p, float r) => (p - ClosestCore(p)).magnitude - r;

        // Distance between the two shapes' surfaces (0 or less when they overlap), with the nearest core points.
        public static float Distance(ColliderShape a, ColliderShape b, out Vector3 onA, out Vector3 onB)
        {
            onA = a.center;
            onB = b.ClosestCore(onA);
            for (int i = 0; i < 24; i++)
            {
                Vector3 next = a.ClosestCore(onB);
                if ((next - onA).sqrMagnitude < 1e-12f)
                {
                    break;
                }
                onA = next;
                onB = b.ClosestCore(onA);
            }
            return (onA - onB).magnitude - a.radius - b.radius;
        }
    }

    public class Collider : Component
    {
        private bool _enabled = true;
        private bool _isTrigger;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool isTrigger
        {
            get => _isTrigger;
            set => _isTrigger = value;
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Bounds bounds => GetShape().GetBounds();

        internal virtual ColliderShape GetShape()
        {
            Transform t = transform;
            // A collider that does not override this is treated here as a box filling its
            // transform's lossy scale. Unity gives the plain Collider base class no shape of its
            // own.
            return new ColliderShape { center = t.position, rotation = t.rotation, half = Abs(t.lossyScale) * 0.5f };
        }

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override ColliderShape GetShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            return new ColliderShape
            {
                center = t.position + t.rotation * Vector3.Scale(center, s),
                rotation = t.rotation,
                half = Abs(Vector3.Scale(size, s)) * 0.5f
            };
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override ColliderShape GetShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            return new ColliderShape
            {
                center = t.position + t.rotation * Vector3.Scale(center, s),
                rotation = t.rotation,
                radius = Math.Abs(radius) * MaxAbs(s)
            };
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override ColliderShape GetShape()
        {
            Transform t = transform;
            Vector3 s = Abs(t.lossyScale);
            int axis = Mathf.Clamp(direction, 0, 2);
            float axisScale = s[axis];
            s[axis] = 0f;
            float r = Math.Abs(radius) * MaxAbs(s);
            Vector3 half = Vector3.zero;
            half[axis] = Math.Max(0f, Math.Abs(height) * axisScale * 0.5f - r);
            return new ColliderShape
            {
                center = t.position + t.rotation * Vector3.Scale(center, t.lossyScale),
                rotation = t.rotation,
                half = half,
                radius = r
            };
        }
    }
}
