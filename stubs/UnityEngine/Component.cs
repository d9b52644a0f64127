// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the component searches, the
// enabled flag and the messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI,
// OnDisable, OnDestroy) that EngineDriver's frame loop sends.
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
        public string tag { get => owner.tag; set => owner.tag = value; }
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public bool CompareTag(string t) => owner.tag == t;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => owner.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => owner.GetComponentsInParent<T>();
        public void SendMessage(string method) => owner.SendMessage(method);
        public void SendMessage(string method, object value) => owner.SendMessage(method, value);

        internal override void DestroyNow()
        {
            if (destroyed) return;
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

        internal void Receive(string method, object value)
        {
            for (var t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (m == null) continue;
                try { m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                return;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            coroutines.Add(routine);
            StepCoroutine(routine);
            return new Coroutine(routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) coroutines.Remove(routine.routine); }
        public void StopAllCoroutines() => coroutines.Clear();

        /// <summary>One step per frame; a WaitForSeconds holds the routine until its time.</summary>
        internal void StepCoroutines()
        {
            foreach (var r in coroutines.ToArray()) StepCoroutine(r);
        }

        void StepCoroutine(IEnumerator r)
        {
            if (r.Current is WaitForSeconds w && Time.time < w.until) return;
            if (r.Current is WaitForSecondsRealtime wr && Time.realtimeSinceStartup < wr.until) return;
            bool more;
            try { more = r.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) coroutines.Remove(r);
        }

        public void Invoke(string method, float time) => EngineDriver.Later(time, () => { if (this) Receive(method, null); });
        public void CancelInvoke() { }
        public static void print(object message) => Debug.Log(message);
    }

    public sealed class Coroutine { internal readonly IEnumerator routine; internal Coroutine(IEnumerator r) { routine = r; } }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float until; public WaitForSeconds(float seconds) { until = Time.time + seconds; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal readonly float until; public WaitForSecondsRealtime(float seconds) { until = Time.realtimeSinceStartup + seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
