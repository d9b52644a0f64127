// Stand-in for the game's RandEventSystem: raids; its timer starts one now and then near the player, a started one runs for its duration and ends.
using System.Collections.Generic;
using UnityEngine;

public partial class RandEventSystem : MonoBehaviour
{
    public static RandEventSystem instance;

    /// <summary>Seconds of game time between tries to start a random event.</summary>
    public float m_eventIntervalMin = 300f;
    /// <summary>Percent chance each try starts one.</summary>
    public float m_eventChance = 25f;
    public List<RandomEvent> m_events = new List<RandomEvent>();

    private RandomEvent m_randomEvent;
    private float m_eventTimer;
    private int m_tries;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        if (m_randomEvent != null)
        {
            m_randomEvent.m_time += dt;
            if (m_randomEvent.m_time >= m_randomEvent.m_duration) EndEvent();
            return;
        }
        m_eventTimer += dt;
        if (m_eventTimer < m_eventIntervalMin) return;
        m_eventTimer = 0f;
        // The same try number always gives the same roll, so runs repeat.
        m_tries++;
        float roll = (float)new System.Random(m_tries).NextDouble() * 100f;
        if (roll <= m_eventChance) StartRandomEvent();
    }

    public static bool HaveActiveEvent() => instance && instance.m_randomEvent != null;

    public RandomEvent GetCurrentRandomEvent() => m_randomEvent;

    public void ResetRandomEvent() => EndEvent();

    /// <summary>Starts the named event at pos; an unknown name starts nothing.</summary>
    public void SetRandomEventByName(string name, Vector3 pos)
    {
        foreach (RandomEvent ev in m_events)
        {
            if (ev == null || ev.m_name != name) continue;
            SetRandomEvent(ev.Clone(), pos);
            return;
        }
        Debug.LogWarning("Random event not found: " + name);
    }

    /// <summary>The timer's pick: the next enabled random event in turn, at the local player.</summary>
    private void StartRandomEvent()
    {
        var candidates = new List<RandomEvent>();
        foreach (RandomEvent ev in m_events) if (ev != null && ev.m_enabled && ev.m_random) candidates.Add(ev);
        if (candidates.Count == 0) return;
        RandomEvent pick = candidates[(m_tries - 1 + candidates.Count) % candidates.Count];
        Vector3 pos = Player.m_localPlayer ? Player.m_localPlayer.transform.position : Vector3.zero;
        SetRandomEvent(pick.Clone(), pos);
    }

    void SetRandomEvent(RandomEvent ev, Vector3 pos)
    {
        if (m_randomEvent != null) EndEvent();
        ev.m_pos = pos;
        ev.m_time = 0f;
        m_randomEvent = ev;
        if (!string.IsNullOrEmpty(ev.m_startMessage)) Debug.Log(Localization.instance.Localize(ev.m_startMessage));
    }

    void EndEvent()
    {
        if (m_randomEvent == null) return;
        if (!string.IsNullOrEmpty(m_randomEvent.m_endMessage)) Debug.Log(Localization.instance.Localize(m_randomEvent.m_endMessage));
        m_randomEvent = null;
        m_eventTimer = 0f;
    }
}
