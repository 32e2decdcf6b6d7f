// Stand-in for the Unity engine: lights, light probes and the scene's render settings (kept values; nothing is lit).
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;
        public int cullingMask { get; set; } = -1;
    }

    public sealed class LightProbeGroup : Behaviour
    {
        Vector3[] positions = new Vector3[0];

        public Vector3[] probePositions
        {
            get { return (Vector3[])positions.Clone(); }
            set { positions = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }
    }

    /// <summary>Baked light probe data. There is no baking here: the host makes one from probe positions and sets LightmapSettings.lightProbes.</summary>
    public sealed class LightProbes : Object
    {
        Vector3[] positionsValue;
        SphericalHarmonicsL2[] probes;

        LightProbes() : this(new Vector3[0]) { }
        public LightProbes(Vector3[] positions)
        {
            positionsValue = positions == null ? new Vector3[0] : (Vector3[])positions.Clone();
            probes = new SphericalHarmonicsL2[positionsValue.Length];
        }

        public Vector3[] positions { get { return (Vector3[])positionsValue.Clone(); } }
        public int count { get { return positionsValue.Length; } }

        /// <summary>A copy, as in the engine: changes take effect once the array is assigned back.</summary>
        public SphericalHarmonicsL2[] bakedProbes
        {
            get { return (SphericalHarmonicsL2[])probes.Clone(); }
            set
            {
                if (value == null || value.Length != count)
                {
                    Debug.LogError("bakedProbes: the array must hold one probe for each of the " + count + " positions.");
                    return;
                }
                probes = (SphericalHarmonicsL2[])value.Clone();
            }
        }
    }

    public static class LightmapSettings
    {
        /// <summary>No probes are baked in until the host sets some.</summary>
        public static LightProbes lightProbes { get; set; } = new LightProbes(new Vector3[0]);

        static void ResetStatics() { lightProbes = new LightProbes(new Vector3[0]); }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        static void ResetStatics() { ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Nine spherical-harmonics coefficients for each of red, green and blue.</summary>
    public struct SphericalHarmonicsL2
    {
        [InlineArray(27)]
        struct Coefficients
        {
            float first;
        }

        Coefficients values;

        public float this[int rgb, int coefficient]
        {
            get { return values[Index(rgb, coefficient)]; }
            set { values[Index(rgb, coefficient)] = value; }
        }

        static int Index(int rgb, int coefficient)
        {
            if (rgb < 0 || rgb > 2 || coefficient < 0 || coefficient > 8) throw new IndexOutOfRangeException("Invalid index!");
            return rgb * 9 + coefficient;
        }

        /// <summary>Adds a uniform colour to the constant (first) coefficient of each channel.</summary>
        public void AddAmbientLight(Color color)
        {
            this[0, 0] += color.r;
            this[1, 0] += color.g;
            this[2, 0] += color.b;
        }
    }
}
