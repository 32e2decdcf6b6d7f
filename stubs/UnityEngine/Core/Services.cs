// Stand-in for the Unity engine: Time, Application, PlayerPrefs, Debug, Resources, Screen, Cursor,
// QualitySettings, SystemInfo and LayerMask, as the host simulates them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static float deltaTimeValue;
        internal static bool inFixedStep;
        public static float time { get; internal set; }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : deltaTimeValue; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This advances only by the simulated frame deltas passed to Advance, not by wall-clock
        /// time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        /// <summary>
        /// This returns the last scaled frame delta unsmoothed, unlike Unity, which averages it
        /// over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTimeValue; } }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            deltaTimeValue = Mathf.Min(dt, maximumDeltaTime) * timeScale;
            time += deltaTimeValue;
            timeSinceLevelLoad += deltaTimeValue;
        }

        static void ResetStatics()
        {
            deltaTimeValue = 0f; inFixedStep = false; time = 0f; unscaledDeltaTime = 0f; unscaledTime = 0f;
            realtimeSinceStartup = 0f; timeSinceLevelLoad = 0f; fixedTime = 0f; fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f; timeScale = 1f; frameCount = 0;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public static int loadedLevel { get; internal set; }
        public static string loadedLevelName { get; internal set; } = "";
        /// <summary>
        /// isPlaying, isEditor, version and platform are fixed in this stub, where Unity reports
        /// the real state, the project's version and the platform the player runs on.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get { return "1.0"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string persistentDataPath
        {
            get
            {
                // The PERSISTENT_DATA_PATH environment variable sets the folder; otherwise a fixed
                // folder under local application data is used, not Unity's company and product
                // path.
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GamePersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void LoadLevel(string name) { EngineLoop.RequestLevel(name); }
        public static void LoadLevel(int index) { EngineLoop.RequestLevel(index); }
        public static void Quit() { EngineLoop.QuitRequested = true; }
        /// <summary>
        /// The URL is only recorded in EngineLoop.OpenedURLs, and nothing is opened, unlike Unity,
        /// which hands it to the system.
        /// </summary>
        public static void OpenURL(string url) { EngineLoop.OpenedURLs.Add(url); }

        /// <summary>Cameras draw nothing here, so the screenshot is a blank PNG of the screen's size times the factor.</summary>
        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int factor = Mathf.Max(1, superSize);
            string full = Path.IsPathRooted(filename) ? filename : Path.Combine(Directory.GetCurrentDirectory(), filename);
            File.WriteAllBytes(full, Png.Encode(Screen.width * factor, Screen.height * factor, null));
        }

        static void ResetStatics() { loadedLevel = 0; loadedLevelName = ""; targetFrameRate = -1; }
    }

    /// <summary>A minimal PNG writer (RGBA, 8 bits a channel) for screenshots and EncodeToPNG.</summary>
    internal static class Png
    {
        public static byte[] Encode(int width, int height, byte[] rgbaTopDown)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                if (rgbaTopDown != null) raw.Write(rgbaTopDown, y * width * 4, width * 4);
                else raw.Write(new byte[width * 4], 0, width * 4);
            }
            var compressed = new MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(compressed, System.IO.Compression.CompressionLevel.Fastest, true))
                raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, width); WriteInt(header, 4, height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in head.Skip(4).Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            WriteInt(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values persist in a tab-separated text file in persistentDataPath, not in the registry
        /// or preferences store that Unity uses.
        /// </summary>
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    string path = Path.Combine(Application.persistentDataPath, FileName);
                    if (File.Exists(path))
                        foreach (string line in File.ReadAllLines(path))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length != 3) continue;
                            string key = Uri.UnescapeDataString(parts[1]), text = Uri.UnescapeDataString(parts[2]);
                            if (parts[0] == "i") values[key] = int.Parse(text, CultureInfo.InvariantCulture);
                            else if (parts[0] == "f") values[key] = float.Parse(text, CultureInfo.InvariantCulture);
                            else values[key] = text;
                        }
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            var lines = Values.Select(kv =>
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string text = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                return type + "\t" + Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(text);
            });
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, FileName), lines);
        }

        static void ResetStatics() { values = null; }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        static void Write(string level, object message)
        {
            string line = level + (message == null ? "Null" : message.ToString());
            EngineLoop.Log.Add(line);
            Console.Out.WriteLine(line);
        }
        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context object is ignored here; in Unity it links the log entry to that object in
        /// the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }
        /// <summary>
        /// The draw methods and Break do nothing in this stub, whereas Unity draws lines in the
        /// editor and pauses it on Break.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }
    }

    public static class Resources
    {
        /// <summary>Loads a text resource: a file under a Resources folder beside the running program.</summary>
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
            // Any requested type that TextAsset cannot be assigned to gives null, unlike Unity,
            // which also loads textures, prefabs and other assets.
            if (file == null || !type.IsAssignableFrom(typeof(TextAsset))) return null;
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
        /// <summary>
        /// Nothing is unloaded, unlike in Unity; only a new AsyncOperation is returned.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        static readonly Resolution[] standard =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        internal static Resolution[] supported = standard;
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static float dpi { get { return 96f; } }
        public static Resolution[] resolutions { get { return (Resolution[])supported.Clone(); } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        /// <summary>
        /// The preferred refresh rate is ignored, and currentResolution always reports 60 Hz.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
        static void ResetStatics() { width = 1920; height = 1080; fullScreen = true; supported = standard; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        static void ResetStatics() { lockState = CursorLockMode.None; visible = true; }
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int masterTextureLimit { get; set; }
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        static void ResetStatics() { vSyncCount = 1; masterTextureLimit = 0; antiAliasing = 0; shadows = ShadowQuality.All; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These are fixed values except the operating system and processor count, which come from
        /// .NET, unlike Unity, which queries the real device.
        /// </summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.OpenGLCore; } }
        public static int graphicsMemorySize { get { return 2048; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return "Simulated processor"; } }
        public static int systemMemorySize { get { return 8192; } }
        public static string deviceUniqueIdentifier { get { return "stand-in-device"; } }
    }

    public struct LayerMask
    {
        static Dictionary<string, int> layers;
        int mask;

        public int value { get { return mask; } set { mask = value; } }
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { mask = intVal }; }

        /// <summary>The game's layer names, read from ProjectSettings/Layers.txt beside the build output.</summary>
        static Dictionary<string, int> Layers
        {
            get
            {
                // With no Layers.txt, every name gives -1 and GetMask gives 0, unlike Unity, where
                // built-in layers such as Default at 0 always exist.
                if (layers == null)
                {
                    layers = new Dictionary<string, int>();
                    string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt");
                    if (File.Exists(path))
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int space = line.IndexOf(' ');
                            if (space > 0 && int.TryParse(line.Substring(0, space), out int index)) layers[line.Substring(space + 1).Trim()] = index;
                        }
                }
                return layers;
            }
        }

        public static int NameToLayer(string layerName) { return layerName != null && Layers.TryGetValue(layerName, out int i) ? i : -1; }
        public static string LayerToName(int layer) { return Layers.FirstOrDefault(kv => kv.Value == layer).Key ?? ""; }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLCore = 17 }
}
