// Stand-in for the Unity engine: the object model (Object, ScriptableObject, cloning by Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextInstanceId;
        internal int instanceId = ++nextInstanceId;
        internal bool isDestroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.isDestroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) EngineLoop.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) EngineLoop.DestroyNow(obj); }
        /// <summary>
        /// The flag is ignored in this stub; Unity refuses to destroy an asset unless it is true,
        /// while here any object not yet destroyed goes straight to EngineLoop.DestroyNow.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the given object's tree is marked, so a child or a component on a child
            // keeps its whole tree, unlike Unity, which only honours root objects and warns on the
            // rest.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }

        // ---- cloning ----
        static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var map0 = new Dictionary<object, object>();
                Object copy = (Object)NewInstance(original.GetType());
                map0[original] = copy;
                CopyFields(original, copy, map0, true);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) EngineLoop.Awaken(copy);
                return copy;
            }
            var map = new Dictionary<object, object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(sourceGo, map, pairs);
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map, EngineLoop.IsStandIn(pair.Key.GetType()));
            clone.name = sourceGo.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParentInternal(parent, worldSpace);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            EngineLoop.Register(clone, true);
            if (clone.activeInHierarchy) EngineLoop.Activate(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, false);
            go.activeSelfValue = src.activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            Transform st = src.transform;
            Transform dt = go.transform;
            if (st.GetType() != dt.GetType()) go.ReplaceTransform((Transform)NewInstance(st.GetType()));
            dt = go.transform;
            map[st] = dt;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            pairs.Add(new KeyValuePair<Component, Component>(st, dt));
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component cc = (Component)NewInstance(c.GetType());
                cc.attachedTo = go;
                go.components.Add(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st.children.ToArray())
            {
                GameObject childClone = CloneTree(child.gameObject, map, pairs);
                childClone.transform.SetParentInternal(dt, false);
            }
            return go;
        }

        internal static object NewInstance(Type t)
        {
            return Activator.CreateInstance(t, true);
        }

        static readonly HashSet<Type> CoreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(ScriptableObject), typeof(Transform) };

        static IEnumerable<FieldInfo> InstanceFields(Type t)
        {
            for (; t != null && !CoreTypes.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, bool allFields)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabledValue = b.enabledValue;
            foreach (FieldInfo f in InstanceFields(src.GetType()))
            {
                bool standIn = allFields || EngineLoop.IsStandIn(f.DeclaringType);
                if (!standIn && !IsSerialized(f)) continue;
                if (standIn && f.IsInitOnly && !f.FieldType.IsValueType) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, standIn, 0));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map, bool standIn, int depth)
        {
            // A null field stays null in the clone here, whereas Unity's serializer gives a null
            // field of a serializable class a fresh instance.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : value;
            if (depth > 7 || value is Delegate) return value;
            Type t = value.GetType();
            if (t.IsValueType) return value;
            if (map.TryGetValue(value, out object done)) return done;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, standIn, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, standIn, depth + 1));
                return copy;
            }
            // Dictionaries are deep-copied into the clone here, though Unity does not serialize
            // Dictionary fields, so a Unity clone keeps whatever value its own initializer gave.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (DictionaryEntry e in (IDictionary)value) copy[CopyValue(e.Key, map, standIn, depth + 1)] = CopyValue(e.Value, map, standIn, depth + 1);
                return copy;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = NewInstance(t);
                map[value] = copy;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (standIn || IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), map, standIn, depth + 1));
                return copy;
            }
            // Any other reference type falls through, so the clone shares the source's instance,
            // whereas Unity leaves a field it cannot serialize at the clone's initializer value.
            return value;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)NewInstance(type);
            EngineLoop.Awaken(so);
            return so;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
        /// <summary>
        /// Text is re-encoded as UTF-8 on each call, unlike Unity, which gives the asset's raw file
        /// bytes, so content that was not valid UTF-8 text can differ.
        /// </summary>
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text ?? ""); } }
    }
}
