// Stand-in for the Unity engine: Shader (names, property ids, global values and keywords) and Material (kept properties).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        static readonly HashSet<string> globalKeywords = new HashSet<string>();

        Shader() { }

        /// <summary>Every name finds a shader (there are no shader assets); the same name gives the same shader.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!shaders.TryGetValue(name, out Shader s) || s == null)
            {
                s = new Shader { name = name };
                shaders[name] = s;
            }
            return s;
        }

        /// <summary>Ids stay the same for the life of the process, as in the engine.</summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name] = id;
                }
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { globals[nameID] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals[nameID] = value; }
        public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = (Vector4)value; }
        public static void SetGlobalColor(int nameID, Color value) { globals[nameID] = (Vector4)value; }
        public static void SetGlobalTexture(string name, Texture value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { globals[nameID] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { globals[nameID] = value; }

        public static float GetGlobalFloat(string name) { return GetGlobalFloat(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { return globals.TryGetValue(nameID, out object v) && v is float f ? f : 0f; }
        public static Vector4 GetGlobalVector(string name) { return GetGlobalVector(PropertyToID(name)); }
        public static Vector4 GetGlobalVector(int nameID) { return globals.TryGetValue(nameID, out object v) && v is Vector4 f ? f : Vector4.zero; }
        public static Color GetGlobalColor(string name) { return GetGlobalVector(name); }
        public static Color GetGlobalColor(int nameID) { return GetGlobalVector(nameID); }
        public static Texture GetGlobalTexture(string name) { return GetGlobalTexture(PropertyToID(name)); }
        public static Texture GetGlobalTexture(int nameID) { return globals.TryGetValue(nameID, out object v) ? v as Texture : null; }
        public static Matrix4x4 GetGlobalMatrix(string name) { return GetGlobalMatrix(PropertyToID(name)); }
        public static Matrix4x4 GetGlobalMatrix(int nameID) { return globals.TryGetValue(nameID, out object v) && v is Matrix4x4 m ? m : Matrix4x4.identity; }

        public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return globalKeywords.Contains(keyword); }

        static void ResetStatics()
        {
            shaders.Clear();
            globals.Clear();
            globalKeywords.Clear();
        }
    }

    public class Material : Object
    {
        Dictionary<int, object> properties = new Dictionary<int, object>();
        List<string> keywords = new List<string>();
        /// <summary>The renderer that made this material as its own copy (Renderer.material).</summary>
        internal Renderer instanceOwner;

        Material() { }
        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<int, object>(source.properties);
            keywords = new List<string>(source.keywords);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// This is true only once the property has been set on this material, while Unity answers
        /// from the properties its shader declares.
        /// </summary>
        public bool HasProperty(string name) { return properties.ContainsKey(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return properties.ContainsKey(nameID); }

        public void SetFloat(string name, float value) { properties[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { properties[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        /// <summary>
        /// A property that was never set gives 0 here, where Unity gives the default value declared
        /// by the shader.
        /// </summary>
        public float GetFloat(int nameID) { return properties.TryGetValue(nameID, out object v) && v is float f ? f : 0f; }

        public void SetVector(string name, Vector4 value) { properties[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { properties[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return properties.TryGetValue(nameID, out object v) && v is Vector4 f ? f : Vector4.zero; }
        public void SetColor(string name, Color value) { SetVector(name, value); }
        public void SetColor(int nameID, Color value) { SetVector(nameID, value); }
        public Color GetColor(string name) { return GetVector(name); }
        public Color GetColor(int nameID) { return GetVector(nameID); }

        public void SetTexture(string name, Texture value) { properties[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { properties[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return properties.TryGetValue(nameID, out object v) ? v as Texture : null; }

        public void SetMatrix(string name, Matrix4x4 value) { properties[Shader.PropertyToID(name)] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { properties[nameID] = value; }
        public Matrix4x4 GetMatrix(string name) { return GetMatrix(Shader.PropertyToID(name)); }
        public Matrix4x4 GetMatrix(int nameID) { return properties.TryGetValue(nameID, out object v) && v is Matrix4x4 m ? m : Matrix4x4.identity; }

        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }
}
