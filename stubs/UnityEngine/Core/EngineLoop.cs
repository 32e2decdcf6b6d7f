// Stand-in for the Unity engine: the host part. EngineLoop plays the engine's player loop (frames,
// lifecycle calls, coroutines, invokes, destruction, level loading) and takes the host's input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Both always report a finished load, unlike Unity, where isDone and progress follow the
        /// real operation.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal bool done, endOfFrame;
        internal int yieldFrame;
    }

    public static class EngineLoop
    {
        sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float at, repeat; }
        sealed class PendingDestroy { public Object target; public float at; }

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<InvokeEntry> invokes = new List<InvokeEntry>();
        static List<PendingDestroy> destroys = new List<PendingDestroy>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static int pendingLevel = -1;
        static float fixedAccumulator;

        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector3 mousePosition;

        /// <summary>Exceptions thrown by the game's code during frames (they are also logged).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>When true, Step throws once the frame is over if the game's code threw during it.</summary>
        public static bool ThrowExceptions = true;
        /// <summary>Everything written through Debug, in order.</summary>
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> OpenedURLs = new List<string>();
        public static bool QuitRequested;
        /// <summary>Called by Reset, for stand-ins outside this assembly that keep static state.</summary>
        public static event Action Resetting;

        public static void Reset()
        {
            foreach (GameObject go in gameObjects)
            {
                go.isDestroyed = true;
                foreach (Component c in go.components) c.isDestroyed = true;
            }
            gameObjects.Clear();
            coroutines = new List<Coroutine>();
            invokes = new List<InvokeEntry>();
            destroys = new List<PendingDestroy>();
            scenes.Clear();
            pendingLevel = -1;
            fixedAccumulator = 0f;
            keysHeld.Clear(); keysDown.Clear(); keysUp.Clear(); axes.Clear();
            mousePosition = Vector3.zero;
            Exceptions.Clear();
            ThrowExceptions = true;
            Log.Clear();
            OpenedURLs.Clear();
            QuitRequested = false;
            Random.seed = 0;
            foreach (MethodInfo m in ResetMethods()) m.Invoke(null, null);
            Resetting?.Invoke();
        }

        /// <summary>Every stand-in type's static state is cleared by its own <c>static void ResetStatics()</c>.</summary>
        static List<MethodInfo> ResetMethods()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => IsStandInAssembly(a.GetName().Name))
                    .SelectMany(a => a.GetTypes())
                    .Select(t => t.GetMethod("ResetStatics", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null))
                    .Where(m => m != null).ToList();
        }

        public static void AddScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        /// <summary>Builds a registered scene at once, as the engine does with the first scene.</summary>
        public static void StartScene(string name)
        {
            int index = SceneIndex(name);
            Application.loadedLevel = index;
            Application.loadedLevelName = name;
            scenes[index].Value?.Invoke();
        }

        internal static int SceneIndex(string name)
        {
            int i = scenes.FindIndex(s => s.Key == name);
            // A name that was never added is registered here with no builder, so loading it clears
            // the scene and builds nothing. Unity instead refuses a scene missing from the build
            // settings and logs an error.
            if (i < 0) { scenes.Add(new KeyValuePair<string, Action>(name, null)); i = scenes.Count - 1; }
            return i;
        }
        internal static void RequestLevel(int index) { pendingLevel = index; }
        internal static void RequestLevel(string name) { pendingLevel = SceneIndex(name); }

        // ---- input from the host ----
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && keysHeld.Add(key)) keysDown.Add(key);
            else if (!down && keysHeld.Remove(key)) keysUp.Add(key);
        }
        public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        /// <summary>Sets a legacy input axis such as "Mouse X", "Mouse Y" or "Mouse ScrollWheel".</summary>
        public static void SetAxis(string name, float value) { axes[name] = value; }
        /// <summary>Sets the display modes the platform reports in Screen.resolutions.</summary>
        public static void SetResolutions(params Resolution[] modes) { Screen.supported = modes; }
        /// <summary>Sends OnApplicationFocus to every active script, as the engine does when the window gains or loses focus.</summary>
        public static void SetFocus(bool focus) { foreach (MonoBehaviour mb in ActiveBehaviours()) CallMessage(mb, "OnApplicationFocus", focus); }

        // ---- frames ----
        public static void Run(float seconds) { Run(seconds, 1f / 60f); }
        public static void Run(float seconds, float deltaTime)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / deltaTime));
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        public static void Step(float deltaTime)
        {
            int errorsBefore = Exceptions.Count;
            Time.Advance(deltaTime);
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            int fixedSteps = 0;
            // Catch-up is capped at 8 fixed steps per frame, and the leftover stays in the
            // accumulator for later frames. Unity bounds catch-up through Time.maximumDeltaTime
            // instead.
            while (fixedAccumulator >= Time.fixedDeltaTime && fixedSteps < 8)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                fixedSteps++;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in ActiveBehaviours()) if (mb.started) CallIfActive(mb, "FixedUpdate");
                Time.inFixedStep = false;
            }
            RunStarts();
            foreach (MonoBehaviour mb in ActiveBehaviours()) if (mb.started) CallIfActive(mb, "Update");
            RunInvokes();
            RunCoroutines(false);
            RunStarts();
            foreach (MonoBehaviour mb in ActiveBehaviours()) if (mb.started) CallIfActive(mb, "LateUpdate");
            RunCoroutines(true);
            RunDestroys();
            if (pendingLevel >= 0) LoadPendingLevel();
            keysDown.Clear();
            keysUp.Clear();
            if (ThrowExceptions && Exceptions.Count > errorsBefore)
                throw new AggregateException("The game's code threw during a frame.", Exceptions.Skip(errorsBefore));
        }

        static void LoadPendingLevel()
        {
            int index = pendingLevel;
            pendingLevel = -1;
            foreach (GameObject go in gameObjects.ToArray())
                if (go.transform.parent == null && !go.keepOnLoad && !go.isDestroyed) DestroyNow(go);
            Application.loadedLevel = index;
            Application.loadedLevelName = scenes[index].Key;
            Time.timeSinceLevelLoad = 0f;
            scenes[index].Value?.Invoke();
            foreach (MonoBehaviour mb in ActiveBehaviours()) CallIfActive(mb, "OnLevelWasLoaded", index);
        }

        // ---- objects ----
        internal static IEnumerable<GameObject> AllGameObjects() { return gameObjects.Where(g => !g.isDestroyed).ToArray(); }

        internal static void Register(GameObject root, bool tree)
        {
            if (!gameObjects.Contains(root)) gameObjects.Add(root);
            if (tree) foreach (Transform c in root.transform.children) Register(c.gameObject, true);
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb && mb.enabledValue && !mb.isDestroyed) list.Add(mb);
            }
            return list;
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in ActiveBehaviours())
            {
                if (mb.started || !mb.awoken || !mb.isActiveAndEnabled || mb.isDestroyed) continue;
                mb.started = true;
                object result = CallMethod(mb, "Start", null, true);
                if (result is IEnumerator routine) StartCoroutine(mb, routine, null);
            }
        }

        /// <summary>Awake (once) and OnEnable for an object, a component or an asset.</summary>
        internal static void Awaken(Object target)
        {
            if (target is ScriptableObject so) { Call(so, "Awake"); Call(so, "OnEnable"); return; }
            if (!(target is MonoBehaviour mb) || mb.isDestroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabledValue && !mb.enabledCalled && mb.gameObject.activeInHierarchy && !mb.isDestroyed)
            {
                mb.enabledCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.enabledCalled) return;
            mb.enabledCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) Awaken(c);
            foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb) { Disable(mb); StopCoroutines(mb, x => true); }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (destroys.Any(d => ReferenceEquals(d.target, target) && d.at <= Time.time + delay)) return;
            destroys.Add(new PendingDestroy { target = target, at = Time.time + delay });
        }

        static void RunDestroys()
        {
            var due = destroys.Where(d => d.at <= Time.time).ToList();
            destroys = destroys.Where(d => d.at > Time.time).ToList();
            foreach (PendingDestroy d in due) if (!d.target.isDestroyed) DestroyNow(d.target);
        }

        internal static void DestroyNow(Object target)
        {
            if (target.isDestroyed) return;
            if (target is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) if (!(c is Transform)) DestroyComponent(c, active);
                go.isDestroyed = true;
                go.transform.isDestroyed = true;
                Transform parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform);
                gameObjects.Remove(go);
            }
            else if (target is Component c) DestroyComponent(c, c.gameObject != null && c.gameObject.activeInHierarchy);
            else target.isDestroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is Transform) return;
            if (c is MonoBehaviour mb)
            {
                if (active) Disable(mb);
                if (mb.awoken) Call(mb, "OnDestroy");
                StopCoroutines(mb, x => true);
                invokes.RemoveAll(i => i.owner == mb);
            }
            c.isDestroyed = true;
            c.gameObject?.components.Remove(c);
        }

        // ---- calls by name, as the engine makes them ----
        internal static bool IsStandIn(Type t) { return IsStandInAssembly(t.Assembly.GetName().Name); }
        static bool IsStandInAssembly(string name) { return name == "UnityEngine" || name == "Plugins"; }

        static MethodInfo FindMethod(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethod);
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }

        static void CallIfActive(MonoBehaviour mb, string name, object arg = null)
        {
            if (mb.isDestroyed || !mb.isActiveAndEnabled) return;
            if (arg == null) Call(mb, name); else CallMessage(mb, name, arg);
        }

        static void Call(Object target, string name) { CallMethod(target, name, null, true); }

        internal static object CallMethod(Object target, string name, object arg, bool quiet = false)
        {
            MethodInfo m = arg != null ? FindMethod(target.GetType(), name, 1) : null;
            object[] args = m != null ? new[] { arg } : null;
            if (m == null) { m = FindMethod(target.GetType(), name, 0); args = null; }
            if (m == null)
            {
                if (!quiet) Debug.LogError("Method " + name + " not found on " + target.GetType().Name);
                return null;
            }
            return Invoke(target, m, args);
        }

        internal static bool CallMessage(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 1);
            if (m != null && (arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
            {
                object result = Invoke(mb, m, new[] { arg });
                if (result is IEnumerator e) StartCoroutine(mb, e, name);
                return true;
            }
            m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return false;
            object r = Invoke(mb, m, null);
            if (r is IEnumerator e2) StartCoroutine(mb, e2, name);
            return true;
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- invokes ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = mb, method = method, at = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) { invokes.RemoveAll(i => i.owner == mb && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour mb, string method) { return invokes.Any(i => i.owner == mb && (method == null || i.method == method)); }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (i.at > Time.time || !invokes.Contains(i)) continue;
                if (i.owner.isDestroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                if (i.owner.gameObject.activeInHierarchy) CallMethod(i.owner, i.method, null);
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner && which(c)).ToArray()) { c.done = true; coroutines.Remove(c); }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); Finish(c); return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                c.endOfFrame = y is WaitForEndOfFrame;
                c.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
                c.yieldFrame = Time.frameCount;
                return;
            }
        }

        static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }

        static bool Ready(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case Coroutine other: return other.done;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                // The default covers null, WaitForFixedUpdate and any other object. It is ready at
                // once, and RunCoroutines holds it to a later frame, so a WaitForFixedUpdate
                // resumes after the next Update rather than after the next FixedUpdate as in
                // Unity.
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.endOfFrame != endOfFrame || c.owner.isDestroyed || !c.owner.gameObject.activeInHierarchy) continue;
                if ((endOfFrame || c.yieldFrame < Time.frameCount) && Ready(c)) Advance(c);
            }
        }
    }
}
