// Stand-in for the Unity engine: CullingGroup, which reports distance bands from its reference point each frame (everything counts as visible).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }

    public struct CullingGroupEvent
    {
        readonly int indexValue, currentBand, previousBand;
        readonly bool visibleNow, visibleBefore;

        internal CullingGroupEvent(int index, bool isVisible, bool wasVisible, int currentDistance, int previousDistance)
        {
            indexValue = index;
            visibleNow = isVisible;
            visibleBefore = wasVisible;
            currentBand = currentDistance;
            previousBand = previousDistance;
        }

        public int index { get { return indexValue; } }
        public bool isVisible { get { return visibleNow; } }
        public bool wasVisible { get { return visibleBefore; } }
        public bool hasBecomeVisible { get { return visibleNow && !visibleBefore; } }
        public bool hasBecomeInvisible { get { return !visibleNow && visibleBefore; } }
        public int currentDistance { get { return currentBand; } }
        public int previousDistance { get { return previousBand; } }
    }

    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        static readonly List<CullingGroup> live = new List<CullingGroup>();
        static GameObject driver;

        BoundingSphere[] spheres;
        int count;
        float[] distances;
        Vector3 referencePoint;
        Transform referenceTransform;
        bool[] visible = new bool[0];
        int[] bands = new int[0];
        bool disposed;

        /// <summary>The first group makes a hidden object kept across levels whose LateUpdate evaluates every live group.</summary>
        public CullingGroup()
        {
            live.Add(this);
            if (driver == null)
            {
                driver = new GameObject("CullingGroup driver");
                driver.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(driver);
                driver.AddComponent<CullingGroupDriver>();
            }
        }

        public bool enabled { get; set; } = true;
        /// <summary>
        /// This camera is never read in this stub, whereas Unity tests the spheres against its view
        /// to decide visibility.
        /// </summary>
        public Camera targetCamera { get; set; }
        public StateChanged onStateChanged { get; set; }

        /// <summary>The group keeps the array itself, so later changes to its spheres are seen.</summary>
        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            spheres = array;
            count = array != null ? array.Length : 0;
        }

        public void SetBoundingSphereCount(int count) { this.count = Math.Max(0, count); }
        public void SetBoundingDistances(float[] distances) { this.distances = distances == null ? null : (float[])distances.Clone(); }
        public void SetDistanceReferencePoint(Vector3 point) { referencePoint = point; referenceTransform = null; }
        public void SetDistanceReferencePoint(Transform transform) { referenceTransform = transform; }

        public bool IsVisible(int index) { return index >= 0 && index < count; }
        public int GetDistance(int index) { return index >= 0 && index < bands.Length ? bands[index] : 0; }

        public void Dispose()
        {
            disposed = true;
            live.Remove(this);
            onStateChanged = null;
        }

        int Band(float distance)
        {
            if (distances == null) return 0;
            for (int i = 0; i < distances.Length; i++)
                if (distance <= distances[i]) return i;
            return distances.Length;
        }

        /// <summary>Works out each sphere's band and reports the spheres whose band or visibility changed.</summary>
        void Evaluate()
        {
            if (disposed || !enabled || spheres == null) return;
            if (visible.Length < spheres.Length)
            {
                Array.Resize(ref visible, spheres.Length);
                Array.Resize(ref bands, spheres.Length);
            }
            Vector3 reference = referenceTransform != null ? referenceTransform.position : referencePoint;
            int n = Math.Min(count, spheres.Length);
            for (int i = n; i < visible.Length; i++) { visible[i] = false; bands[i] = 0; }
            for (int i = 0; i < n && !disposed; i++)
            {
                BoundingSphere s = spheres[i];
                int band = Band(Math.Max(0f, Vector3.Distance(s.position, reference) - s.radius));
                bool wasVisible = visible[i];
                int previousBand = bands[i];
                visible[i] = true;
                bands[i] = band;
                if (!wasVisible || band != previousBand) onStateChanged?.Invoke(new CullingGroupEvent(i, true, wasVisible, band, previousBand));
            }
        }

        internal static void EvaluateAll()
        {
            foreach (CullingGroup group in live.ToArray()) group.Evaluate();
        }

        static void ResetStatics()
        {
            live.Clear();
            driver = null;
        }
    }

    sealed class CullingGroupDriver : MonoBehaviour
    {
        void LateUpdate() { CullingGroup.EvaluateAll(); }
    }
}
