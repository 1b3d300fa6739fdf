// Stand-in for UnityEngine's Physics queries, RaycastHit and QueryTriggerInteraction: plain geometry against the enabled colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        internal Collider _collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => _collider;
        /// <summary>
        /// This always gives the collider's own transform. Unity gives the attached Rigidbody's
        /// transform when there is one, so the two differ for a collider on a child of a Rigidbody.
        /// </summary>
        public Transform transform => _collider != null ? _collider.transform : null;
        public Rigidbody rigidbody => _collider != null ? _collider.attachedRigidbody : null;
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        // The layer collision matrix: for each layer, the layers whose colliders it is not paired with.
        private static readonly int[] _ignoredLayers = new int[32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _ignoredLayers[layer1] |= 1 << layer2;
                _ignoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                _ignoredLayers[layer1] &= ~(1 << layer2);
                _ignoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        /// <summary>
        /// This lookup is private here, while Unity's GetIgnoreLayerCollision is public.
        /// </summary>
        private static bool GetIgnoreLayerCollision(int layer1, int layer2) => (_ignoredLayers[layer1] & (1 << layer2)) != 0;

        internal static List<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c.enabled && (triggers || !c.isTrigger) && (layerMask & (1 << c.gameObject.layer)) != 0)
                {
                    result.Add(c);
                }
            }
            return result;
        }

        private static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query, bool keepStartOverlaps)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f)
            {
                return hits;
            }
            foreach (Collider c in Candidates(layerMask, query))
            {
                ColliderShape shape = c.GetShape();
                if (shape.Cast(origin, dir, radius, maxDistance, out float distance, out Vector3 normal, out bool inside))
                {
                    Vector3 at = origin + dir * distance;
                    Vector3 point = radius > 0f ? shape.Closest(at) : at;
                    hits.Add(new RaycastHit { _collider = c, point = point, normal = normal, distance = distance });
                }
                else if (inside && keepStartOverlaps)
                {
                    // In this stub, a collider the sweep starts inside gets the nearest surface
                    // point to the origin as its point. Unity sets point to the zero vector for
                    // such hits, though it also uses distance 0 and a normal opposite the sweep.
                    hits.Add(new RaycastHit { _collider = c, point = shape.Closest(origin), normal = -dir, distance = 0f });
                }
            }
            // Hits come back sorted nearest first, so the NonAlloc variants keep the nearest hits
            // when the buffer is too small. Unity leaves the order of multi-hit results undefined.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static bool CastFirst(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            List<RaycastHit> hits = CastAll(origin, radius, direction, maxDistance, layerMask, query, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        private static int Fill<T>(List<T> items, T[] results)
        {
            int n = Math.Min(items.Count, results.Length);
            for (int i = 0; i < n; i++)
            {
                results[i] = items[i];
            }
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastFirst(origin, 0f, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastFirst(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastFirst(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(CastAll(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction, false), results);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastFirst(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(CastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true), results);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if ((c.GetShape().Closest(position) - position).sqrMagnitude <= radius * radius)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(new List<Collider>(OverlapSphere(position, radius, layerMask, queryTriggerInteraction)), results);
        }
    }
}
