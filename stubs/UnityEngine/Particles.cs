// Stand-in for UnityEngine's ParticleSystem (with its main, emission, collision and trigger
// modules), TrailRenderer and LineRenderer: settings kept as values and a play/stop lifetime
// measured in game time; no particles are drawn or moved.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    /// <summary>A system plays for its duration (for ever when looping), measured in game time
    /// times simulationSpeed, emitting rateOverTime particles a second that each live
    /// startLifetime.constantMax seconds. Stop ends the emission (StopEmittingAndClear also drops
    /// the particles); the system stays alive while particles remain. A system with playOnAwake
    /// starts the first time it is seen on an active scene object. When a system has finished,
    /// its stopAction runs at the end of that frame.</summary>
    public sealed class ParticleSystem : Component
    {
        internal static readonly List<ParticleSystem> All = new List<ParticleSystem>();

        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_Looping = true;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] MinMaxCurve m_StartSpeed = 5f;
        [SerializeField] MinMaxCurve m_StartSize = 1f;
        [SerializeField] float m_SimulationSpeed = 1f;
        [SerializeField] ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
        [SerializeField] Transform m_CustomSimulationSpace;
        [SerializeField] ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        [SerializeField] ParticleSystemStopAction m_StopAction = ParticleSystemStopAction.None;
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] MinMaxCurve m_RateOverTime = 10f;
        [SerializeField] bool m_CollisionEnabled;
        [SerializeField] bool m_SendCollisionMessages;
        [SerializeField] LayerMask m_CollidesWith = -1;
        [SerializeField] bool m_TriggerEnabled;

        bool started, playing, paused, stopActionDone;
        float age, stopAge = float.PositiveInfinity, clearedAge = float.NegativeInfinity, lastSeen;

        public ParticleSystem() { All.Add(this); }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public TriggerModule trigger => new TriggerModule(this);

        public bool isPlaying { get { Advance(); return playing && !paused; } }
        public bool isPaused { get { Advance(); return paused; } }
        public bool isStopped { get { Advance(); return !playing && !paused; } }
        public bool isEmitting { get { Advance(); return Emitting; } }
        public int particleCount { get { Advance(); return Count; } }

        /// <summary>Seconds into the current cycle.</summary>
        public float time
        {
            get { Advance(); return m_Looping && m_Duration > 0f ? age % m_Duration : Mathf.Min(age, m_Duration); }
            set { Advance(); age = Mathf.Max(0f, value); }
        }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren)) ps.PlaySelf();
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Family(withChildren)) ps.StopSelf(stopBehavior);
        }

        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.Advance();
                if (ps.playing) ps.paused = true;
            }
        }

        /// <summary>Drops the live particles; emission goes on.</summary>
        public void Clear() => Clear(true);
        public void Clear(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.Advance();
                ps.clearedAge = ps.age;
            }
        }

        /// <summary>True while emitting or while particles remain.</summary>
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.Advance();
                if (ps.Emitting || ps.Count > 0) return true;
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

        void PlaySelf()
        {
            Advance();
            if (paused) { paused = false; return; }
            if (playing) return;
            started = playing = true;
            stopActionDone = false;
            age = 0f;
            stopAge = float.PositiveInfinity;
            clearedAge = float.NegativeInfinity;
            lastSeen = Time.time;
        }

        void StopSelf(ParticleSystemStopBehavior behavior)
        {
            Advance();
            if (!started) { started = true; stopActionDone = true; }
            stopAge = Mathf.Min(stopAge, age);
            playing = paused = false;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) clearedAge = age;
        }

        float Lifetime => Mathf.Max(0f, m_StartLifetime.constantMax);
        float EmitEnd => m_Looping ? stopAge : Mathf.Min(stopAge, m_Duration);
        bool Emitting => playing && !paused && age < EmitEnd;

        /// <summary>Particles emitted within the last lifetime, after the last Clear.</summary>
        int Count
        {
            get
            {
                if (!started || !m_EmissionEnabled) return 0;
                float rate = m_RateOverTime.constantMax;
                float from = Mathf.Max(0f, Mathf.Max(clearedAge, age - Lifetime));
                float to = Mathf.Min(EmitEnd, age);
                if (rate <= 0f || to <= from) return 0;
                return Mathf.Min(m_MaxParticles, Mathf.CeilToInt(rate * (to - from)));
            }
        }

        /// <summary>Brings the system's age up to the current game time.</summary>
        void Advance()
        {
            float now = Time.time;
            if (!started)
            {
                if (!m_PlayOnAwake || owner == null || !owner.activeInHierarchy) return;
                started = playing = true;
                lastSeen = now;
                return;
            }
            if (!paused) age += Mathf.Max(0f, now - lastSeen) * Mathf.Max(0f, m_SimulationSpeed);
            lastSeen = now;
            if (playing && !m_Looping && age >= m_Duration && Count == 0) playing = false;
        }

        /// <summary>Runs the stop action of each system that finished; EngineDriver calls it at the end of a frame.</summary>
        internal static void StepAll()
        {
            All.RemoveAll(ps => ps.destroyed);
            foreach (var ps in All.ToArray())
            {
                if (ps.destroyed || ps.owner == null || !ps.owner.activeInHierarchy) continue;
                ps.Advance();
                if (!ps.started || ps.playing || ps.paused || ps.stopActionDone || ps.Count > 0) continue;
                ps.stopActionDone = true;
                switch (ps.m_StopAction)
                {
                    case ParticleSystemStopAction.Destroy: Destroy(ps.gameObject); break;
                    case ParticleSystemStopAction.Disable: ps.gameObject.SetActive(false); break;
                    case ParticleSystemStopAction.Callback: ps.gameObject.SendMessage("OnParticleSystemStopped"); break;
                }
            }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_ConstantMin;
            [SerializeField] float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
            }
            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
            }

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.m_Duration; set => ps.m_Duration = Mathf.Max(0.05f, value); }
            public bool loop { get => ps.m_Looping; set => ps.m_Looping = value; }
            public bool playOnAwake { get => ps.m_PlayOnAwake; set => ps.m_PlayOnAwake = value; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.m_StartSpeed; set => ps.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => ps.m_StartSize; set => ps.m_StartSize = value; }
            public float simulationSpeed { get => ps.m_SimulationSpeed; set { ps.Advance(); ps.m_SimulationSpeed = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.m_SimulationSpace; set => ps.m_SimulationSpace = value; }
            public Transform customSimulationSpace { get => ps.m_CustomSimulationSpace; set => ps.m_CustomSimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => ps.m_ScalingMode; set => ps.m_ScalingMode = value; }
            public ParticleSystemStopAction stopAction { get => ps.m_StopAction; set => ps.m_StopAction = value; }
            public int maxParticles { get => ps.m_MaxParticles; set => ps.m_MaxParticles = Mathf.Max(0, value); }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
            public float rateOverTimeMultiplier { get => ps.m_RateOverTime.constantMax; set { var c = ps.m_RateOverTime; c.constantMax = value; ps.m_RateOverTime = c; } }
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
        [SerializeField] bool m_Emitting = true;
        [SerializeField] bool m_Autodestruct;
        [SerializeField] float m_MinVertexDistance = 0.1f;
        [SerializeField] float m_WidthMultiplier = 1f;

        /// <summary>Seconds a trail point lasts.</summary>
        public float time { get => m_Time; set => m_Time = value; }
        public bool emitting { get => m_Emitting; set => m_Emitting = value; }
        public bool autodestruct { get => m_Autodestruct; set => m_Autodestruct = value; }
        public float minVertexDistance { get => m_MinVertexDistance; set => m_MinVertexDistance = value; }
        public float widthMultiplier { get => m_WidthMultiplier; set => m_WidthMultiplier = value; }

        /// <summary>Drops the trail's points (the stand-in records none).</summary>
        public void Clear() { }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        [SerializeField] bool m_UseWorldSpace = true;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_StartWidth = 1f;
        [SerializeField] float m_EndWidth = 1f;
        [SerializeField] float m_WidthMultiplier = 1f;
        [SerializeField] Color m_StartColor = Color.white;
        [SerializeField] Color m_EndColor = Color.white;

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                var list = new Vector3[Mathf.Max(0, value)];
                Array.Copy(m_Positions, list, Math.Min(list.Length, m_Positions.Length));
                m_Positions = list;
            }
        }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
        public float widthMultiplier { get => m_WidthMultiplier; set => m_WidthMultiplier = value; }
        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }
    }
}
