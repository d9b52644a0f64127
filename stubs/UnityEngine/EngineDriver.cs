// The stand-in's own driver (not a Unity name), used only by the host and the tests: runs frames, presses, holds and
// releases keys, aims the main camera, makes prefab assets and clears the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineDriver
    {
        /// <summary>Seconds of game time each frame advances (times Time.timeScale).</summary>
        public static float FrameStep = 0.05f;
        static readonly HashSet<KeyCode> pressOnce = new HashSet<KeyCode>(), holding = new HashSet<KeyCode>(), releasing = new HashSet<KeyCode>();
        static readonly List<(float at, Action action)> timers = new List<(float, Action)>();
        /// <summary>Called once per frame during the OnGUI phase, after the behaviours drew.</summary>
        public static event Action AfterGui;

        public static void Press(KeyCode key) => pressOnce.Add(key);
        public static void Hold(KeyCode key) { holding.Add(key); pressOnce.Add(key); }
        public static void Release(KeyCode key) { holding.Remove(key); releasing.Add(key); }

        /// <summary>Points the main camera at a world point from where it stands.</summary>
        public static void Aim(Vector3 point)
        {
            var cam = Camera.main;
            if (cam) cam.transform.LookAt(point);
        }

        /// <summary>Makes a GameObject a prefab asset: out of the scene, no messages, found by
        /// Resources.FindObjectsOfTypeAll but not by FindObjectsByType.</summary>
        public static GameObject Prefab(string name)
        {
            return new GameObject(name, asset: true, activeSelf: true);
        }

        internal static void Later(float seconds, Action action) => timers.Add((Time.time + seconds, action));

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void Frame()
        {
            float step = FrameStep;
            Time.frameCount++;
            Time.unscaledTime += step;
            Time.realtimeSinceStartup += step;
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;

            Input.down.Clear();
            Input.up.Clear();
            foreach (var k in pressOnce) Input.down.Add(k);
            foreach (var k in holding) Input.held.Add(k);
            foreach (var k in releasing) { Input.held.Remove(k); Input.up.Add(k); }
            foreach (var k in pressOnce) if (!holding.Contains(k)) releasing.Add(k);
            releasing.RemoveWhere(k => Input.up.Contains(k));
            pressOnce.Clear();

            foreach (var t in timers.Where(t => t.at <= Time.time).ToList()) { timers.Remove(t); Run(t.action); }

            Time.fixedDeltaTime = Time.deltaTime;
            Phase("FixedUpdate");
            Physics.Step(Time.fixedDeltaTime);
            foreach (var b in Behaviours()) if (!b.started && b.isActiveAndEnabled) { b.started = true; b.Send("Start"); }
            Phase("Update");
            foreach (var b in Behaviours()) if (b.isActiveAndEnabled) b.StepCoroutines();
            Phase("LateUpdate");
            GUI.BeginFrame();
            Phase("OnGUI");
            Run(AfterGui);
            ParticleSystem.StepAll();
            Object.FlushDestroyQueue();
        }

        static void Run(Action a)
        {
            if (a == null) return;
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        static List<MonoBehaviour> Behaviours() => Object.Live.OfType<MonoBehaviour>().Where(b => !b.destroyed && b.gameObject != null && !b.gameObject.IsAsset).ToList();

        static void Phase(string message)
        {
            foreach (var b in Behaviours())
            {
                if (!b.isActiveAndEnabled || !b.Has(message)) continue;
                if (message != "OnGUI" && message != "FixedUpdate" && !b.started) { b.started = true; b.Send("Start"); if (!b.isActiveAndEnabled) continue; }
                b.Send(message);
            }
        }

        /// <summary>Unloads the scene: its objects are destroyed (DontDestroyOnLoad ones stay), then
        /// activeSceneChanged fires.</summary>
        public static void LoadScene(string name)
        {
            foreach (var go in Object.Live.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null && !g.asset && !g.keepOnLoad).ToList())
                go.DestroyNow();
            SceneManagement.SceneManager.Switch(name);
        }

        /// <summary>Destroys every object, assets included, and resets time and input (for tests).</summary>
        public static void Reset()
        {
            foreach (var o in Object.Live.ToList()) if (o is GameObject g && g.transform.parent == null) g.DestroyNow();
            foreach (var o in Object.Live.ToList()) o.DestroyNow();
            Object.PendingDestroy.Clear();
            timers.Clear();
            pressOnce.Clear(); holding.Clear(); releasing.Clear();
            Input.held.Clear(); Input.down.Clear(); Input.up.Clear();
            Time.time = Time.unscaledTime = Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            AfterGui = null;
            GUI.BeginFrame();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "main" };
        public static event Action<Scene, Scene> activeSceneChanged;
        internal static void Switch(string name)
        {
            var old = active;
            active = new Scene { name = name };
            activeSceneChanged?.Invoke(old, active);
        }
    }
}
