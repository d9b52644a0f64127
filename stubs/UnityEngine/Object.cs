// Stand-in for UnityEngine.Object: the object registry, null-equality of destroyed objects, end-of-frame Destroy,
// Instantiate (a GameObject with its children and its components' serialized fields) and the object searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public class Object
    {
        static int nextId;
        internal static readonly List<Object> Live = new List<Object>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        readonly int id;
        internal bool destroyed;
        string objectName = "";

        public Object()
        {
            id = ++nextId;
            Live.Add(this);
        }

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => ReferenceEquals(this, other);

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) { EngineDriver.Later(t, () => Destroy(obj)); return; }
            if (!PendingDestroy.Contains(obj)) PendingDestroy.Add(obj);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored here, so any live object, a prefab asset included, is
        /// destroyed at once. Unity refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }
        /// <summary>Nothing here unloads a scene.</summary>
        public static void DontDestroyOnLoad(Object target) { var go = target as GameObject ?? (target as Component)?.gameObject; if (go) go.keepOnLoad = true; }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            Live.Remove(this);
        }

        internal static void FlushDestroyQueue()
        {
            while (PendingDestroy.Count > 0)
            {
                var batch = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (var o in batch) if (!o.destroyed) o.DestroyNow();
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : original is Component c ? c.gameObject : null;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = CopyHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            var t = clone.transform;
            if (parent != null) t.SetParent(parent, worldStays);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            clone.Activate();
            return original is GameObject ? clone : map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, asset: false, activeSelf: source.activeSelf);
            if (source.transform is RectTransform) copy.AddComponent(typeof(RectTransform));
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            source.transform.CopyPoseTo(copy.transform);
            map[source.transform] = copy.transform;
            foreach (var comp in source.components)
            {
                if (comp is Transform) continue;
                map[comp] = copy.AttachUnawoken(comp.GetType());
            }
            foreach (Transform child in source.transform)
            {
                var childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Fields copied on Instantiate: public or [SerializeField], not [NonSerialized],
        /// declared below the stand-in's own base types.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                        // Auto-property backing fields are always skipped here, even when the
                        // property carries [field: SerializeField]. Unity does serialize such a
                        // field and would copy it into the clone.
                        if (f.Name.Contains("k__BackingField")) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        list.Add(f);
                    }
                return fieldCache[type] = list.ToArray();
            }
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, DeepCopy(f.GetValue(from), map, 0));
        }

        static object DeepCopy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (depth > 12) return value;
            if (type.IsArray)
            {
                var src = (Array)value;
                var dst = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(DeepCopy(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)value;
                var dst = (IList)Activator.CreateInstance(type);
                foreach (var item in src) dst.Add(DeepCopy(item, map, depth + 1));
                return dst;
            }
            if (type.IsValueType)
            {
                foreach (var f in SerializedFields(type)) f.SetValue(value, DeepCopy(f.GetValue(value), map, depth + 1));
                return value;
            }
            if (type.IsSerializable && !(value is Delegate))
            {
                object copy;
                try { copy = Activator.CreateInstance(type, true); }
                catch { copy = RuntimeHelpers.GetUninitializedObject(type); }
                foreach (var f in SerializedFields(type)) f.SetValue(copy, DeepCopy(f.GetValue(value), map, depth + 1));
                return copy;
            }
            // A reference to a class without [Serializable] is handed back as is here, so the
            // clone's field points at the same instance as the original's. Unity does not
            // serialize such a field, so the clone keeps the value its own constructor or field
            // initializer sets.
            return value;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>Scene objects only: prefab assets are never returned.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = Live.OfType<T>().Where(o => !o.destroyed && InScene(o, inactive == FindObjectsInactive.Include));
            if (sortMode == FindObjectsSortMode.InstanceID) found = found.OrderBy(o => o.GetInstanceID());
            return found.ToArray();
        }

        static bool InScene(Object o, bool includeInactive)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null) return false;
            if (go.IsAsset) return false;
            return includeInactive || go.activeInHierarchy;
        }
    }
}
