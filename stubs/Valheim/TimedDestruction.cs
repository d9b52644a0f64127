// Stand-in for the game's TimedDestruction: removes its object once its timeout has passed (counted from Awake when it triggers on awake, else from Trigger).
using UnityEngine;

public partial class TimedDestruction : MonoBehaviour
{
    public bool m_triggerOnAwake = true;
    /// <summary>Seconds of game time.</summary>
    public float m_timeout = 1f;

    private bool m_triggered;
    private float m_elapsed;

    private void Awake()
    {
        if (m_triggerOnAwake) Trigger();
    }

    public void Trigger()
    {
        m_triggered = true;
        m_elapsed = 0f;
    }

    private void Update()
    {
        if (!m_triggered) return;
        m_elapsed += Time.deltaTime;
        if (m_elapsed < m_timeout) return;
        m_triggered = false;
        ZNetScene.Remove(gameObject);
    }
}
