// Stand-in for the Unity engine: colliders (Collider, BoxCollider, SphereCollider, MeshCollider, CharacterController).
using System;

namespace UnityEngine
{
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Collider : Component
    {
        bool enabledValue = true;
        bool isTriggerValue;

        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
        public bool isTrigger { get { return isTriggerValue; } set { isTriggerValue = value; } }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// <summary>The world axis-aligned box around the collider.</summary>
        public Bounds bounds { get { return WorldBounds(); } }

        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

        /// <summary>
        /// Bounds are computed here even when the collider or its object is disabled, whereas Unity
        /// gives empty bounds then.
        /// </summary>
        internal virtual Bounds WorldBounds() { return BoxToWorld(Vector3.zero, Vector3.one); }

        /// <summary>A local box (center, size) placed by the transform's position, rotation and lossyScale.</summary>
        internal Bounds BoxToWorld(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Matrix4x4 m = Matrix4x4.TRS(t.position, t.rotation, t.lossyScale);
            Vector3 e = size * 0.5f;
            var extents = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(center), extents * 2f);
        }

        internal Vector3 WorldPoint(Vector3 local)
        {
            Transform t = transform;
            return Matrix4x4.TRS(t.position, t.rotation, t.lossyScale).MultiplyPoint3x4(local);
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 centerValue = Vector3.zero;
        Vector3 sizeValue = Vector3.one;

        public Vector3 center { get { return centerValue; } set { centerValue = value; } }
        public Vector3 size { get { return sizeValue; } set { sizeValue = value; } }

        internal override Bounds WorldBounds() { return BoxToWorld(centerValue, sizeValue); }
    }

    public class SphereCollider : Collider
    {
        Vector3 centerValue = Vector3.zero;
        float radiusValue = 0.5f;

        public Vector3 center { get { return centerValue; } set { centerValue = value; } }
        public float radius { get { return radiusValue; } set { radiusValue = value; } }

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radiusValue * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(WorldPoint(centerValue), Vector3.one * (r * 2f));
        }
    }

    public class MeshCollider : Collider
    {
        Mesh sharedMeshValue;
        bool convexValue;

        public Mesh sharedMesh { get { return sharedMeshValue; } set { sharedMeshValue = value; } }
        public bool convex { get { return convexValue; } set { convexValue = value; } }

        internal override Bounds WorldBounds()
        {
            if (sharedMeshValue == null) return BoxToWorld(Vector3.zero, Vector3.one);
            Bounds local = sharedMeshValue.bounds;
            return BoxToWorld(local.center, local.size);
        }
    }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    /// <summary>An upright capsule; a downward Move stops on top of the solid collider bounds it would pass into.</summary>
    public class CharacterController : Collider
    {
        const float TopTolerance = 0.001f;

        Vector3 centerValue = Vector3.zero;
        float radiusValue = 0.5f;
        float heightValue = 2f;
        float slopeLimitValue = 45f;
        bool isGroundedValue;
        Vector3 velocityValue;

        public Vector3 center { get { return centerValue; } set { centerValue = value; } }
        public float radius { get { return radiusValue; } set { radiusValue = value; } }
        public float height { get { return heightValue; } set { heightValue = value; } }
        public float slopeLimit { get { return slopeLimitValue; } set { slopeLimitValue = value; } }
        public bool isGrounded { get { return isGroundedValue; } }
        public Vector3 velocity { get { return velocityValue; } }

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radiusValue * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            float halfHeight = Mathf.Max(heightValue * Mathf.Abs(s.y) * 0.5f, r);
            return new Bounds(WorldPoint(centerValue), new Vector3(r * 2f, halfHeight * 2f, r * 2f));
        }

        /// <summary>
        /// Only downward motion meets other colliders, and only their bounds' tops; sideways and
        /// upward motion passes through everything, slopeLimit is never read and no step offset or
        /// skin width applies, unlike Unity, whose capsule sweep blocks motion in every direction
        /// and reports Sides and Above. OnControllerColliderHit is likewise sent only for the
        /// ground collider here, not for each collider touched.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return CollisionFlags.None;
            Transform t = transform;
            Vector3 start = t.position;
            Vector3 target = start + motion;
            CollisionFlags flags = CollisionFlags.None;
            Collider ground = null;
            Bounds before = bounds;
            if (motion.y < 0f)
            {
                float bottomBefore = before.min.y;
                float bottomAfter = bottomBefore + motion.y;
                float minX = before.min.x + motion.x, maxX = before.max.x + motion.x;
                float minZ = before.min.z + motion.z, maxZ = before.max.z + motion.z;
                float top = float.NegativeInfinity;
                foreach (Collider c in Physics.LiveColliders())
                {
                    if (c.isTrigger || c.transform.IsChildOf(t)) continue;
                    if (Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer) || Physics.GetIgnoreCollision(this, c)) continue;
                    Bounds b = c.bounds;
                    if (bottomBefore < b.max.y - TopTolerance || bottomAfter > b.max.y) continue;
                    if (minX >= b.max.x || maxX <= b.min.x || minZ >= b.max.z || maxZ <= b.min.z) continue;
                    if (b.max.y > top)
                    {
                        top = b.max.y;
                        ground = c;
                    }
                }
                if (ground != null)
                {
                    target.y = start.y + (top - bottomBefore);
                    flags |= CollisionFlags.Below;
                }
            }
            t.position = target;
            velocityValue = Time.deltaTime > 0f ? (target - start) / Time.deltaTime : Vector3.zero;
            isGroundedValue = ground != null;
            if (ground != null)
            {
                Bounds gb = ground.bounds;
                Vector3 centerNow = bounds.center;
                var hit = new ControllerColliderHit
                {
                    controller = this,
                    collider = ground,
                    point = new Vector3(Mathf.Clamp(centerNow.x, gb.min.x, gb.max.x), gb.max.y, Mathf.Clamp(centerNow.z, gb.min.z, gb.max.z)),
                    normal = Vector3.up
                };
                gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            }
            return flags;
        }
    }
}
