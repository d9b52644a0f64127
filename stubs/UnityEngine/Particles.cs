// Stand-in for UnityEngine's ParticleSystem (with its main, collision and trigger modules), TrailRenderer and
// LineRenderer: settings kept as values and a play/stop lifetime measured in game time; nothing is drawn or moved.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1 }
    public enum ParticleSystemStopAction { None = 0 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0 }

    /// <summary>A looping system that starts the first frame it is on an active scene object and emits 10
    /// particles a second (game time times simulationSpeed), each living startLifetime.constantMax seconds.
    /// Stop ends the emission and drops the particles.</summary>
    public sealed class ParticleSystem : Component
    {
        internal static readonly List<ParticleSystem> All = new List<ParticleSystem>();

        [SerializeField] float m_Duration = 5f;
        [SerializeField] MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] float m_SimulationSpeed = 1f;
        [SerializeField] ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
        [SerializeField] ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        [SerializeField] ParticleSystemStopAction m_StopAction = ParticleSystemStopAction.None;
        /// <summary>
        /// Collision and trigger settings are only stored here, and no particle ever touches a
        /// collider. So OnParticleCollision is never sent, even with sendCollisionMessages on,
        /// whereas Unity sends it when particles hit colliders on the collidesWith layers.
        /// </summary>
        [SerializeField] bool m_CollisionEnabled;
        [SerializeField] bool m_SendCollisionMessages;
        [SerializeField] LayerMask m_CollidesWith = -1;
        [SerializeField] bool m_TriggerEnabled;

        bool started, playing;
        float age, stopAge = float.PositiveInfinity, clearedAge = float.NegativeInfinity, lastSeen;

        public ParticleSystem() { All.Add(this); }

        public MainModule main => new MainModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public TriggerModule trigger => new TriggerModule(this);

        public bool isPlaying { get { Advance(); return playing; } }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.Advance();
                ps.started = true;
                ps.stopAge = Mathf.Min(ps.stopAge, ps.age);
                ps.playing = false;
                ps.clearedAge = ps.age;
            }
        }

        public void Clear(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.Advance();
                ps.clearedAge = ps.age;
            }
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.Advance();
                if (ps.playing || ps.Count > 0) return true;
            }
            return false;
        }

        IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            yield return this;
            if (!withChildren || owner == null) yield break;
            foreach (var ps in owner.GetComponentsInChildren<ParticleSystem>(true))
                if (ps != this) yield return ps;
        }

        /// <summary>Particles emitted within the last lifetime, after the last Clear.</summary>
        int Count
        {
            get
            {
                if (!started) return 0;
                float from = Mathf.Max(0f, Mathf.Max(clearedAge, age - Mathf.Max(0f, m_StartLifetime.constantMax)));
                float to = Mathf.Min(stopAge, age);
                return to <= from ? 0 : Mathf.Min(1000, Mathf.CeilToInt(10f * (to - from)));
            }
        }

        /// <summary>Brings the system's age up to the current game time.</summary>
        void Advance()
        {
            float now = Time.time;
            if (!started)
            {
                if (owner == null || !owner.activeInHierarchy) return;
                started = playing = true;
            }
            else age += Mathf.Max(0f, now - lastSeen) * Mathf.Max(0f, m_SimulationSpeed);
            lastSeen = now;
        }

        /// <summary>EngineDriver calls it at the end of a frame, so systems start when first seen.</summary>
        internal static void StepAll()
        {
            All.RemoveAll(ps => ps.destroyed);
            foreach (var ps in All.ToArray())
                if (!ps.destroyed && ps.owner != null && ps.owner.activeInHierarchy) ps.Advance();
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] float m_ConstantMax;

            public MinMaxCurve(float constant) { m_ConstantMax = constant; }

            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.m_Duration; set => ps.m_Duration = Mathf.Max(0.05f, value); }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public float simulationSpeed { get => ps.m_SimulationSpeed; set { ps.Advance(); ps.m_SimulationSpeed = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.m_SimulationSpace; set => ps.m_SimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => ps.m_ScalingMode; set => ps.m_ScalingMode = value; }
            public ParticleSystemStopAction stopAction { get => ps.m_StopAction; set => ps.m_StopAction = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem ps;
            internal CollisionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_CollisionEnabled; set => ps.m_CollisionEnabled = value; }
            public bool sendCollisionMessages { get => ps.m_SendCollisionMessages; set => ps.m_SendCollisionMessages = value; }
            public LayerMask collidesWith { get => ps.m_CollidesWith; set => ps.m_CollidesWith = value; }
        }

        public struct TriggerModule
        {
            readonly ParticleSystem ps;
            internal TriggerModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_TriggerEnabled; set => ps.m_TriggerEnabled = value; }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] float m_Time = 5f;

        /// <summary>Seconds a trail point lasts.</summary>
        public float time { get => m_Time; set => m_Time = value; }

        /// <summary>Drops the trail's points (the stand-in records none).</summary>
        public void Clear() { }
    }

    public sealed class LineRenderer : Renderer
    {
    }
}
