// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: component searches, the enabled flag, coroutines
// and the messages (Awake, OnEnable, Start, Update...) that EngineDriver's frame loop sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public bool CompareTag(string t) => owner.tag == t;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole GameObject, while Unity refuses to
            // destroy a Transform, logs an error and leaves both in place.
            if (this is Transform) { owner?.DestroyNow(); return; }
            TearDown();
            owner?.components.Remove(this);
        }

        /// <summary>OnDisable/OnDestroy for behaviours, then the object is gone.</summary>
        internal virtual void TearDown()
        {
            if (destroyed) return;
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        bool enabledSelf = true;
        internal bool awoken, enabledCalled, started;
        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (owner == null || !owner.activeInHierarchy) return;
                if (value) BecameActive(); else if (enabledCalled) { enabledCalled = false; Send("OnDisable"); }
            }
        }
        public bool isActiveAndEnabled => enabledSelf && owner != null && owner.activeInHierarchy && !destroyed;

        internal void BecameActive()
        {
            if (destroyed) return;
            if (!awoken) { awoken = true; Send("Awake"); if (destroyed) return; }
            if (enabledSelf && !enabledCalled && owner.activeInHierarchy) { enabledCalled = true; Send("OnEnable"); }
        }

        internal void BecameInactive()
        {
            if (enabledCalled) { enabledCalled = false; Send("OnDisable"); }
        }

        internal override void TearDown()
        {
            if (destroyed) return;
            if (enabledCalled) { enabledCalled = false; Send("OnDisable"); }
            if (awoken) Send("OnDestroy");
            base.TearDown();
        }

        internal virtual void Send(string message) { }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        internal static MethodInfo Message(Type type, string name)
        {
            lock (messages)
            {
                if (messages.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) break;
                }
                return messages[(type, name)] = m;
            }
        }

        internal bool Has(string message) => Message(GetType(), message) != null;

        internal override void Send(string message)
        {
            var m = Message(GetType(), message);
            if (m == null) return;
            try { var r = m.Invoke(this, null); if (r is IEnumerator e) StartCoroutine(e); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // This stub starts the routine even when the object is inactive or the behaviour is
            // disabled, while Unity logs an error and returns null for an inactive object. The
            // returned Coroutine is a new empty object that is not linked to the routine.
            if (routine == null) return null;
            coroutines.Add(routine);
            StepCoroutine(routine);
            return new Coroutine();
        }

        /// <summary>One step per frame.</summary>
        internal void StepCoroutines()
        {
            foreach (var r in coroutines.ToArray()) StepCoroutine(r);
        }

        /// <summary>
        /// Each frame gives a routine exactly one MoveNext and ignores what it yielded. A
        /// WaitForSeconds, a WaitUntil or a nested coroutine therefore delays it by one frame only,
        /// while in Unity they hold the routine until the wait is over.
        /// </summary>
        void StepCoroutine(IEnumerator r)
        {
            bool more;
            try { more = r.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) coroutines.Remove(r);
        }
    }

    public sealed class Coroutine { }
}
