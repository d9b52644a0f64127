// Stand-in for the game's GameCamera: puts the main camera at the local player's eye, looking where the player looks, above the water; or flies it freely.
using UnityEngine;

public partial class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    /// <summary>How far above the water surface the camera stays.</summary>
    public float m_minWaterDistance = 0.3f;
    public float m_fov = 65f;
    /// <summary>Distance behind the eye; 0 is first person.</summary>
    public float m_distance;
    public float m_minDistance;
    public float m_maxDistance = 6f;
    public float m_maxDistanceBoat = 6f;
    public float m_freeFlySpeed = 20f;

    private bool m_freeFly;
    private Camera m_camera;
    private Quaternion m_lastRotation;
    private bool m_placed;

    private void Awake()
    {
        instance = this;
        m_camera = GetComponentInChildren<Camera>();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void LateUpdate()
    {
        UpdateCamera(Time.deltaTime);
    }

    public static bool InFreeFly() => instance && instance.m_freeFly;

    public void ToggleFreeFly()
    {
        m_freeFly = !m_freeFly;
    }

    private void UpdateCamera(float dt)
    {
        Player player = Player.m_localPlayer;
        if (!player) return;
        // The camera rendering the view: this object's, else the main camera, which follows it.
        Camera camera = m_camera ? m_camera : Camera.main;
        Transform view = camera ? camera.transform : transform;
        // A camera turned by someone else since the last frame turns the player's look with it.
        if (m_placed && Quaternion.Angle(view.rotation, m_lastRotation) > 0.01f) player.SetLookDir(view.forward);
        Vector3 look = player.GetLookDir();
        Quaternion rotation = Quaternion.LookRotation(look.sqrMagnitude > 1e-6f ? look : Vector3.forward);
        Vector3 pos;
        if (m_freeFly)
        {
            Vector3 move = Vector3.zero;
            if (ZInput.GetButton("Forward")) move += Vector3.forward;
            if (ZInput.GetButton("Backward")) move += Vector3.back;
            if (ZInput.GetButton("Right")) move += Vector3.right;
            if (ZInput.GetButton("Left")) move += Vector3.left;
            if (ZInput.GetButton("Jump")) move += Vector3.up;
            if (ZInput.GetButton("Crouch")) move += Vector3.down;
            float speed = m_freeFlySpeed * (ZInput.GetButton("Run") ? 3f : 1f);
            pos = transform.position + rotation * move.normalized * speed * dt;
        }
        else
        {
            Transform eye = player.m_eye ? player.m_eye : player.transform;
            float max = player.GetControlledShip() ? m_maxDistanceBoat : m_maxDistance;
            float distance = Mathf.Clamp(m_distance, m_minDistance, Mathf.Max(m_minDistance, max));
            pos = eye.position - rotation * Vector3.forward * distance;
        }
        if (ZoneSystem.instance) pos.y = Mathf.Max(pos.y, ZoneSystem.instance.m_waterLevel + m_minWaterDistance);
        transform.SetPositionAndRotation(pos, rotation);
        if (view != transform && !view.IsChildOf(transform)) view.SetPositionAndRotation(pos, rotation);
        m_lastRotation = view.rotation;
        m_placed = true;
        if (camera) camera.fieldOfView = m_fov;
    }
}
