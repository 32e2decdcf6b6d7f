// Stand-in for the Unity engine: the hidden object that steps moving Rigidbodies (FixedUpdate) and NavMeshAgents (Update).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Bodies move inside this FixedUpdate, among other scripts' FixedUpdate calls; Unity steps
    /// physics after all of them.
    /// </summary>
    internal sealed class SimulationDriver : MonoBehaviour
    {
        static SimulationDriver instance;

        /// <summary>Creates the driver on first use; it survives level loads.</summary>
        internal static void Ensure()
        {
            if (instance != null) return;
            var go = new GameObject("SimulationDriver");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SimulationDriver>();
        }

        static void ResetStatics() { instance = null; }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is Rigidbody body && !body.isDestroyed) body.Step(dt);
            }
        }

        void Update()
        {
            float dt = Time.deltaTime;
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is NavMeshAgent agent && agent.enabled && !agent.isDestroyed) agent.Step(dt);
            }
        }
    }
}
