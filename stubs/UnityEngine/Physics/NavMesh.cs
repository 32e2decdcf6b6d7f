// Stand-in for the Unity engine: navigation (NavMeshAgent, NavMeshObstacle, NavMesh, NavMeshPath, NavMeshHit).
using System;

namespace UnityEngine
{
    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0,
        LowQualityObstacleAvoidance = 1,
        MedQualityObstacleAvoidance = 2,
        GoodQualityObstacleAvoidance = 3,
        HighQualityObstacleAvoidance = 4
    }

    public struct OffMeshLinkData
    {
        internal Vector3 endPosValue;
        public Vector3 endPos { get { return endPosValue; } }
    }

    public struct NavMeshHit
    {
        Vector3 positionValue;
        internal NavMeshHit(Vector3 position) { positionValue = position; }
        public Vector3 position { get { return positionValue; } }
    }

    /// <summary>A straight path: every point counts as on the navmesh.</summary>
    public sealed class NavMeshPath
    {
        internal Vector3[] cornersValue = new Vector3[0];
    }

    public static class NavMesh
    {
        /// <summary>Every point is on the navmesh, so the answer is the point given.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // Unity returns false when no navmesh lies within maxDistance of the point. Here
            // maxDistance and areaMask are ignored, and the hit is always the source position.
            hit = new NavMeshHit(sourcePosition);
            return true;
        }
    }

    /// <summary>
    /// This stub has no members. Unity's NavMeshObstacle has shape, size and carving settings and
    /// can cut holes in the navmesh.
    /// </summary>
    public class NavMeshObstacle : Behaviour
    {
    }

    /// <summary>Each frame with a path, nextPosition moves straight towards the destination at the agent's speed.</summary>
    public class NavMeshAgent : Behaviour
    {
        float speedValue = 3.5f;
        float accelerationValue = 8f;
        float angularSpeedValue = 120f;
        float stoppingDistanceValue;
        float radiusValue = 0.5f;
        float heightValue = 2f;
        float baseOffsetValue;
        int areaMaskValue = -1;
        int avoidancePriorityValue = 50;
        bool autoBrakingValue = true;
        bool autoRepathValue = true;
        bool autoTraverseOffMeshLinkValue = true;
        ObstacleAvoidanceType obstacleAvoidanceTypeValue = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        bool updatePositionValue = true;
        bool updateRotationValue = true;
        Vector3 destinationValue;
        bool hasPathValue;
        Vector3 velocityValue;
        Vector3 nextPositionValue;
        bool placed;
        bool onOffMeshLink;
        OffMeshLinkData offMeshLinkData;

        public float speed { get { return speedValue; } set { speedValue = value; } }
        public float acceleration { get { return accelerationValue; } set { accelerationValue = value; } }
        public float angularSpeed { get { return angularSpeedValue; } set { angularSpeedValue = value; } }
        public float stoppingDistance { get { return stoppingDistanceValue; } set { stoppingDistanceValue = value; } }
        public float radius { get { return radiusValue; } set { radiusValue = value; } }
        public float height { get { return heightValue; } set { heightValue = value; } }
        public float baseOffset { get { return baseOffsetValue; } set { baseOffsetValue = value; } }
        public int areaMask { get { return areaMaskValue; } set { areaMaskValue = value; } }
        public int avoidancePriority { get { return avoidancePriorityValue; } set { avoidancePriorityValue = value; } }
        public bool autoBraking { get { return autoBrakingValue; } set { autoBrakingValue = value; } }
        public bool autoRepath { get { return autoRepathValue; } set { autoRepathValue = value; } }
        public bool autoTraverseOffMeshLink { get { return autoTraverseOffMeshLinkValue; } set { autoTraverseOffMeshLinkValue = value; } }
        public ObstacleAvoidanceType obstacleAvoidanceType { get { return obstacleAvoidanceTypeValue; } set { obstacleAvoidanceTypeValue = value; } }
        public bool updateRotation { get { return updateRotationValue; } set { updateRotationValue = value; } }
        public bool updatePosition
        {
            get { return updatePositionValue; }
            set
            {
                if (updatePositionValue && !value) { nextPositionValue = transform.position; placed = true; }
                updatePositionValue = value;
            }
        }

        public Vector3 destination { get { return destinationValue; } set { SetDestination(value); } }
        public Vector3 velocity { get { return velocityValue; } set { velocityValue = value; } }

        /// <summary>The agent's simulated position; with updatePosition it is the transform's position.</summary>
        public Vector3 nextPosition
        {
            get
            {
                if (updatePositionValue) return transform.position;
                if (!placed) { nextPositionValue = transform.position; placed = true; }
                return nextPositionValue;
            }
            set
            {
                nextPositionValue = value;
                placed = true;
                if (updatePositionValue) transform.position = value;
            }
        }

        public bool isOnOffMeshLink { get { return onOffMeshLink; } }
        public OffMeshLinkData currentOffMeshLinkData { get { return offMeshLinkData; } }

        public bool SetDestination(Vector3 target)
        {
            destinationValue = target;
            hasPathValue = true;
            SimulationDriver.Ensure();
            // This always succeeds, and the path is ready at once. Unity returns false when the
            // agent is not on a navmesh, and it may compute the path over later frames
            // (pathPending).
            return true;
        }

        /// <summary>Always finds the straight path from nextPosition to the target.</summary>
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.cornersValue = new[] { nextPosition, targetPosition };
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.cornersValue.Length == 0) return false;
            return SetDestination(path.cornersValue[path.cornersValue.Length - 1]);
        }

        /// <summary>Host: puts the agent on an off-mesh link ending at endPos (it waits there until CompleteOffMeshLink).</summary>
        public void EnterOffMeshLink(Vector3 endPos)
        {
            onOffMeshLink = true;
            offMeshLinkData = new OffMeshLinkData { endPosValue = endPos };
        }

        public void CompleteOffMeshLink()
        {
            if (!onOffMeshLink) return;
            onOffMeshLink = false;
            nextPosition = offMeshLinkData.endPosValue;
            offMeshLinkData = default(OffMeshLinkData);
        }

        internal void Step(float dt)
        {
            if (!hasPathValue || onOffMeshLink || dt <= 0f) return;
            Vector3 from = nextPosition;
            Vector3 to = destinationValue - from;
            float distance = to.magnitude;
            float room = distance - stoppingDistanceValue;
            if (room <= 0f || speedValue <= 0f)
            {
                velocityValue = Vector3.zero;
                return;
            }
            Vector3 direction = to / distance;
            // The agent moves at full speed from the first step and stops exactly at
            // stoppingDistance. Unlike in Unity, acceleration, autoBraking, radius and obstacle
            // avoidance have no effect.
            float step = Mathf.Min(speedValue * dt, room);
            velocityValue = direction * (step / dt);
            nextPosition = from + direction * step;
            if (updateRotationValue)
            {
                var flat = new Vector3(direction.x, 0f, direction.z);
                // The facing snaps to the movement direction at once, whereas Unity limits the
                // turn by angularSpeed.
                if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}
