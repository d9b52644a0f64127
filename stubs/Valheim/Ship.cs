// Stand-in for the game's Ship: a boat on its Rigidbody that floats at the water level and is driven by its sail setting (with the wind) and rudder while a player steers it.
using UnityEngine;

public partial class Ship : MonoBehaviour
{
    public enum Speed
    {
        Stop,
        Back,
        Slow,
        Half,
        Full
    }

    /// <summary>Forward acceleration (m/s²) at full sail; half sail gives half.</summary>
    public float m_sailForceFactor = 4f;
    /// <summary>Acceleration (m/s²) when paddling (Slow forward, Back backward).</summary>
    public float m_backwardForce = 1.5f;
    /// <summary>Turn acceleration (rad/s²) at full rudder.</summary>
    public float m_stearForce = 0.6f;
    /// <summary>Extra turn acceleration per m/s of forward speed.</summary>
    public float m_stearVelForceFactor = 0.1f;
    /// <summary>Height of the waterline above the ship's origin.</summary>
    public float m_waterLevelOffset = 0.5f;
    /// <summary>Upward acceleration per metre the hull sits below its waterline.</summary>
    public float m_floatForce = 8f;
    public float m_damping = 1.5f;
    public float m_dampingSideway = 2f;
    public float m_dampingForward = 0.2f;
    public float m_angularDamping = 1f;
    /// <summary>Where the steering player stands, in the ship's space.</summary>
    public Vector3 m_controlPoint = new Vector3(0f, 1f, -2f);

    private Rigidbody m_body;
    private ZNetView m_nview;
    private Speed m_speed = Speed.Stop;
    static readonly Speed[] Order = { Speed.Back, Speed.Stop, Speed.Slow, Speed.Half, Speed.Full };
    private float m_rudderValue;
    private Player m_controller;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
    }

    /// <summary>The steering local player's keys: W/S step the sail setting, A/D hold the rudder.</summary>
    private void Update()
    {
        if (!m_controller || m_controller != Player.m_localPlayer) return;
        int step = ZInput.GetButtonDown("Forward") ? 1 : ZInput.GetButtonDown("Backward") ? -1 : 0;
        if (step != 0) m_speed = Order[Mathf.Clamp(System.Array.IndexOf(Order, m_speed) + step, 0, Order.Length - 1)];
        m_rudderValue = ZInput.GetButton("Left") ? 1f : ZInput.GetButton("Right") ? -1f : 0f;
    }

    private void FixedUpdate()
    {
        CustomFixedUpdate(Time.fixedDeltaTime);
    }

    /// <summary>The owner's physics step: buoyancy, sail or paddle thrust, rudder, then damping.</summary>
    private void CustomFixedUpdate(float fixedDeltaTime)
    {
        if (!m_body || !m_nview || !m_nview.IsValid() || !m_nview.IsOwner() || fixedDeltaTime <= 0f) return;
        float water = ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : 30f;
        Vector3 pos = m_body.position;
        Vector3 v = m_body.linearVelocity;
        Vector3 w = m_body.angularVelocity;
        bool inWater = pos.y < water + 0.5f;
        if (pos.y < water)
        {
            float depth = water - m_waterLevelOffset - pos.y;
            v.y += (-Physics.gravity.y + depth * m_floatForce) * fixedDeltaTime;
            v.y /= 1f + m_damping * fixedDeltaTime;
        }
        Vector3 forward = transform.forward;
        forward.y = 0f;
        forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
        Vector3 side = new Vector3(forward.z, 0f, -forward.x);
        float forwardSpeed = Vector3.Dot(v, forward);
        float sideSpeed = Vector3.Dot(v, side);
        if (inWater)
        {
            // A sail gets the whole force with the wind straight behind, a fifth against it.
            float wind = Mathf.Lerp(0.2f, 1f, (1f + Vector3.Dot(EnvMan.instance ? EnvMan.instance.GetWindDir() : forward, forward)) * 0.5f);
            float thrust = m_speed == Speed.Full ? m_sailForceFactor * wind
                : m_speed == Speed.Half ? m_sailForceFactor * 0.5f * wind
                : m_speed == Speed.Slow ? m_backwardForce
                : m_speed == Speed.Back ? -m_backwardForce : 0f;
            forwardSpeed += thrust * fixedDeltaTime;
            w.y += -m_rudderValue * (m_stearForce + m_stearVelForceFactor * Mathf.Abs(forwardSpeed)) * fixedDeltaTime;
            forwardSpeed /= 1f + m_dampingForward * fixedDeltaTime;
            sideSpeed /= 1f + m_dampingSideway * fixedDeltaTime;
            w /= 1f + m_angularDamping * fixedDeltaTime;
        }
        m_body.linearVelocity = forward * forwardSpeed + side * sideSpeed + Vector3.up * v.y;
        m_body.angularVelocity = w;
    }

    /// <summary>The steering player rides at the control point.</summary>
    private void LateUpdate()
    {
        if (!m_controller) { m_controller = null; return; }
        m_controller.transform.position = transform.TransformPoint(m_controlPoint);
    }

    public bool IsOwner() => m_nview && m_nview.IsValid() && m_nview.IsOwner();
    public Speed GetSpeedSetting() => m_speed;
    public float GetRudderValue() => m_rudderValue;

    /// <summary>E: the player takes the helm (and its ownership), or lets go.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !(user is Player player)) return false;
        if (m_controller == player)
        {
            m_controller = null;
            m_rudderValue = 0f;
            return true;
        }
        if (m_controller) return false;
        m_controller = player;
        if (m_nview && m_nview.IsValid()) m_nview.ClaimOwnership();
        return true;
    }

    public static Ship GetShipControlledBy(Player player)
    {
        if (!player) return null;
        foreach (Ship ship in FindObjectsByType<Ship>(FindObjectsSortMode.None))
            if (ship.m_controller == player) return ship;
        return null;
    }
}
