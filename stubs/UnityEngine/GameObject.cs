// Stand-in for UnityEngine.GameObject: components, activation, hierarchy searches and the prefab (asset) flag.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Cube = 3 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        /// <summary>A prefab: outside the scene, its behaviours get no messages.</summary>
        internal bool asset;
        internal bool keepOnLoad;
        /// <summary>
        /// A plain field that takes any value here. Unity's layer property rejects values outside 0
        /// to 31 with an error.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag, while Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, true) { }
        public GameObject(string name, params Type[] components) : this(name, false, true)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset, bool activeSelf)
        {
            this.name = name;
            this.asset = asset;
            active = activeSelf;
            AttachUnawoken(typeof(Transform));
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active) return false;
                var p = transform.parent;
                return p == null ? !IsAsset : p.gameObject.activeInHierarchy;
            }
        }
        internal bool IsAsset { get { var t = transform; while (t.parent != null) t = t.parent; return t.gameObject.asset; } }

        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (!was && now) Activate();
            else if (was && !now) Deactivate();
        }

        /// <summary>Awake (once) and OnEnable for each behaviour that just became active.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray()) if (c is Behaviour b && !b.destroyed) b.BecameActive();
            foreach (Transform child in transform.Children().ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (Transform child in transform.Children().ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Deactivate();
            foreach (var c in components.ToArray()) if (c is Behaviour b && !b.destroyed) b.BecameInactive();
        }

        internal Component AttachUnawoken(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type)) throw new ArgumentException(type + " is not a Component.");
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            c.name = name;
            if (components.Count > 0 && c is Transform) components[0] = c; else components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                var rt = new RectTransform();
                rt.owner = this;
                rt.name = name;
                transform.ReplaceWith(rt);
                components[0] = rt;
                return rt;
            }
            var c = AttachUnawoken(type);
            if (c is Behaviour b && activeInHierarchy) b.BecameActive();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(includeInactive).SelectMany(g => g.components).Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy && !IsAsset) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null && !(c is Object o && !o)) return c;
            }
            return default;
        }

        /// <summary>This object and its descendants, depth first; inactive ones only when asked
        /// (the root itself is always included, as Unity does for the object searched from).</summary>
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (destroyed) yield break;
            if (!includeInactive && !activeInHierarchy && !IsAsset) yield break;
            yield return this;
            foreach (Transform child in transform.Children().ToArray())
            {
                if (!includeInactive && !child.gameObject.activeSelf) continue;
                foreach (var g in child.gameObject.Walk(includeInactive)) yield return g;
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) Deactivate();
            foreach (Transform child in transform.Children().ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) c.TearDown();
            transform.SetParentRaw(null);
            base.DestroyNow();
        }
    }
}
