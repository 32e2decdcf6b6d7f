// Stand-in for the Unity engine: Rigidbody, joints and the collision message argument (Collision, ContactPoint).
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    /// <summary>Keeps its values; a moving non-kinematic body is stepped each fixed step, with no collision response.</summary>
    public class Rigidbody : Component
    {
        Vector3 velocityValue;
        Vector3 angularVelocityValue;
        float massValue = 1f;
        bool useGravityValue = true;
        bool isKinematicValue;
        RigidbodyConstraints constraintsValue;
        RigidbodyInterpolation interpolationValue;
        CollisionDetectionMode collisionDetectionModeValue;

        public Vector3 velocity { get { return velocityValue; } set { velocityValue = value; SimulationDriver.Ensure(); } }
        public Vector3 angularVelocity { get { return angularVelocityValue; } set { angularVelocityValue = value; } }
        public float mass { get { return massValue; } set { massValue = value; } }
        public bool useGravity { get { return useGravityValue; } set { useGravityValue = value; } }
        public bool isKinematic { get { return isKinematicValue; } set { isKinematicValue = value; } }
        public RigidbodyConstraints constraints { get { return constraintsValue; } set { constraintsValue = value; } }
        public bool freezeRotation
        {
            get { return (constraintsValue & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set { constraintsValue = value ? constraintsValue | RigidbodyConstraints.FreezeRotation : constraintsValue & ~RigidbodyConstraints.FreezeRotation; }
        }
        public RigidbodyInterpolation interpolation { get { return interpolationValue; } set { interpolationValue = value; } }
        public CollisionDetectionMode collisionDetectionMode { get { return collisionDetectionModeValue; } set { collisionDetectionModeValue = value; } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        /// <summary>
        /// This is always the transform's position here. Unity computes the centre of mass from the
        /// attached colliders unless it is set.
        /// </summary>
        public Vector3 worldCenterOfMass { get { return transform.position; } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematicValue) return;
            // Velocity changes at once here. In Unity, added forces are applied during the next
            // simulation step, so velocity reads unchanged until then.
            velocity = velocityValue + VelocityChange(force, mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            if (isKinematicValue) return;
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematicValue) return;
            // The change is scaled by mass alone, not by the inertia tensor as in Unity, and
            // rotation constraints are not applied.
            angularVelocityValue += VelocityChange(torque, mode);
        }

        public void AddRelativeTorque(Vector3 torque) { AddRelativeTorque(torque, ForceMode.Force); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform.TransformDirection(torque), mode); }

        /// <summary>The body never sleeps here, so there is nothing to wake.</summary>
        public void WakeUp() { }

        Vector3 VelocityChange(Vector3 amount, ForceMode mode)
        {
            float inverseMass = massValue > 0f ? 1f / massValue : 0f;
            switch (mode)
            {
                case ForceMode.Impulse: return amount * inverseMass;
                case ForceMode.VelocityChange: return amount;
                case ForceMode.Acceleration: return amount * Time.fixedDeltaTime;
                default: return amount * (inverseMass * Time.fixedDeltaTime);
            }
        }

        /// <summary>One fixed step: position += velocity * dt, then velocity += gravity * dt when useGravity.</summary>
        internal void Step(float dt)
        {
            // A body at rest is skipped, so gravity alone never starts it falling, unlike in
            // Unity. Angular velocity is also never applied to the rotation.
            if (isKinematicValue || velocityValue == Vector3.zero) return;
            Vector3 v = velocityValue;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            // Position moves before gravity is added, so each step uses the old velocity. Unity
            // adds gravity to the velocity first.
            transform.position += v * dt;
            if (useGravityValue) v += Physics.gravity * dt;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            velocityValue = v;
        }
    }

    public struct SoftJointLimit
    {
        float limitValue;
        public float limit { get { return limitValue; } set { limitValue = value; } }
    }

    /// <summary>Joints keep their values; nothing is constrained.</summary>
    public class Joint : Component
    {
        Rigidbody connectedBodyValue;
        Vector3 anchorValue;
        Vector3 axisValue = Vector3.right;
        Vector3 connectedAnchorValue;
        float breakForceValue = Mathf.Infinity;
        bool enablePreprocessingValue = true;

        public Rigidbody connectedBody { get { return connectedBodyValue; } set { connectedBodyValue = value; } }
        public Vector3 anchor { get { return anchorValue; } set { anchorValue = value; } }
        public Vector3 axis { get { return axisValue; } set { axisValue = value; } }
        public Vector3 connectedAnchor { get { return connectedAnchorValue; } set { connectedAnchorValue = value; } }
        public float breakForce { get { return breakForceValue; } set { breakForceValue = value; } }
        public bool enablePreprocessing { get { return enablePreprocessingValue; } set { enablePreprocessingValue = value; } }
    }

    public class FixedJoint : Joint
    {
    }

    public class CharacterJoint : Joint
    {
        Vector3 swingAxisValue = Vector3.up;
        SoftJointLimit lowTwistLimitValue = new SoftJointLimit { limit = -20f };
        SoftJointLimit highTwistLimitValue = new SoftJointLimit { limit = 70f };
        SoftJointLimit swing1LimitValue = new SoftJointLimit { limit = 40f };
        SoftJointLimit swing2LimitValue = new SoftJointLimit { limit = 40f };

        public Vector3 swingAxis { get { return swingAxisValue; } set { swingAxisValue = value; } }
        public SoftJointLimit lowTwistLimit { get { return lowTwistLimitValue; } set { lowTwistLimitValue = value; } }
        public SoftJointLimit highTwistLimit { get { return highTwistLimitValue; } set { highTwistLimitValue = value; } }
        public SoftJointLimit swing1Limit { get { return swing1LimitValue; } set { swing1LimitValue = value; } }
        public SoftJointLimit swing2Limit { get { return swing2LimitValue; } set { swing2LimitValue = value; } }
    }

    public struct ContactPoint
    {
        Vector3 pointValue;
        Vector3 normalValue;
        Collider thisColliderValue;
        Collider otherColliderValue;

        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            pointValue = point;
            normalValue = normal;
            thisColliderValue = thisCollider;
            otherColliderValue = otherCollider;
        }

        public Vector3 point { get { return pointValue; } }
        public Vector3 normal { get { return normalValue; } }
        public Collider thisCollider { get { return thisColliderValue; } }
        public Collider otherCollider { get { return otherColliderValue; } }
    }

    /// <summary>The argument of OnCollisionEnter/Stay/Exit; whoever plays the engine's part builds it.</summary>
    public class Collision
    {
        public Collider collider { get; set; }
        public Vector3 relativeVelocity { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
    }
}
