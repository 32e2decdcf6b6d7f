// Stand-in for the Unity engine: physics queries (Physics, RaycastHit), answered from collider bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        Vector3 pointValue;
        Vector3 normalValue;
        float distanceValue;
        Collider colliderValue;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            pointValue = point;
            normalValue = normal;
            distanceValue = distance;
            colliderValue = collider;
        }

        public Vector3 point { get { return pointValue; } }
        public Vector3 normal { get { return normalValue; } }
        public float distance { get { return distanceValue; } }
        public Collider collider { get { return colliderValue; } }
        public Transform transform { get { return colliderValue != null ? colliderValue.transform : null; } }
    }

    /// <summary>Queries answered from collider world bounds; as in the engine, a ray starting inside a collider misses it.</summary>
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        static readonly bool[,] ignoredLayers = new bool[32, 32];
        static readonly HashSet<long> ignoredPairs = new HashSet<long>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        /// <summary>What QueryTriggerInteraction.UseGlobal means: triggers are hit by default.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        static void ResetStatics()
        {
            Array.Clear(ignoredLayers, 0, ignoredLayers.Length);
            ignoredPairs.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
            queriesHitTriggers = true;
        }

        // ---- collision settings ----
        public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                Debug.LogError("IgnoreLayerCollision: layer numbers must be between 0 and 31.");
                return;
            }
            ignoredLayers[layer1, layer2] = ignore;
            ignoredLayers[layer2, layer1] = ignore;
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return false;
            return ignoredLayers[layer1, layer2];
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) ignoredPairs.Add(PairKey(collider1, collider2)); else ignoredPairs.Remove(PairKey(collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return collider1 != null && collider2 != null && ignoredPairs.Contains(PairKey(collider1, collider2));
        }

        static long PairKey(Collider a, Collider b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
        }

        // ---- queries ----
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit hit;
            return Nearest(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hit);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Nearest(origin, direction, 0f, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, out hitInfo);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Nearest(ray.origin, ray.direction, 0f, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return Cast(ray.origin, ray.direction, 0f, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal).ToArray();
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Nearest(origin, direction, radius, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, out hitInfo);
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Nearest(ray.origin, ray.direction, radius, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
                if ((c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) found.Add(c);
            return found.ToArray();
        }

        // ---- helpers ----
        /// <summary>Enabled colliders on active objects, in scene order.</summary>
        internal static IEnumerable<Collider> LiveColliders()
        {
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is Collider col && col.enabled && !col.isDestroyed) yield return col;
            }
        }

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            bool hitTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !hitTriggers) continue;
                yield return c;
            }
        }

        static bool Nearest(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            bool any = false;
            foreach (RaycastHit hit in Cast(origin, direction, radius, maxDistance, layerMask, triggers))
            {
                if (!any || hit.distance < hitInfo.distance) hitInfo = hit;
                any = true;
            }
            return any;
        }

        /// <summary>Hits of a ray (radius 0) or a swept sphere, in scene order.</summary>
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask, triggers))
            {
                // Rays and sweeps meet the collider's axis-aligned bounds box, not its real shape
                // as in Unity. So hit normals always lie along a world axis.
                Bounds box = c.bounds;
                if ((box.ClosestPoint(origin) - origin).sqrMagnitude <= radius * radius) continue;
                Bounds swept = box;
                // Expanding by the diameter adds the radius on every side and gives square
                // corners. Near a box's edges this reports hits that a true sphere sweep, as in
                // Unity, would pass by.
                swept.Expand(radius * 2f);
                float distance;
                Vector3 normal;
                if (!RayBox(origin, dir, swept, out distance, out normal) || distance > maxDistance) continue;
                Vector3 point = radius > 0f ? box.ClosestPoint(origin + dir * distance) : origin + dir * distance;
                hits.Add(new RaycastHit(point, normal, distance, c));
            }
            return hits;
        }

        /// <summary>Slab test; false when the ray starts inside the box or misses it.</summary>
        static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 min = box.min, max = box.max;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = dir[i];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < min[i] || o > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
                if (t1 > tNear) { tNear = t1; axis = i; }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar) return false;
            }
            if (axis < 0 || tNear < 0f) return false;
            distance = tNear;
            normal[axis] = dir[axis] > 0f ? -1f : 1f;
            return true;
        }
    }
}
