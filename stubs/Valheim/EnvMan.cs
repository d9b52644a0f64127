// Stand-in for the game's EnvMan: the time of day, turning with the world clock, the current weather, which changes on a fixed schedule unless forced, and a steady wind.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public List<EnvSetup> m_environments = new List<EnvSetup>();
    /// <summary>Seconds of world time per day.</summary>
    public long m_dayLengthSec = 1200;
    /// <summary>Seconds of world time each weather lasts before the schedule picks the next.</summary>
    public float m_environmentDuration = 120f;
    /// <summary>Seconds a change of weather takes to arrive.</summary>
    public float m_transitionTime = 3f;
    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f;
    public string m_debugEnv = "";
    /// <summary>Where the wind blows to, on the ground plane.</summary>
    public Vector3 m_windDir = new Vector3(0f, 0f, -1f);

    private EnvSetup m_currentEnv;
    private EnvSetup m_pendingEnv;
    private float m_transitionTimer;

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
        EnvSetup wanted = GetWantedEnvironment();
        if (wanted == m_currentEnv) { m_pendingEnv = null; return; }
        if (m_currentEnv == null) { m_currentEnv = wanted; return; }
        if (wanted != m_pendingEnv) { m_pendingEnv = wanted; m_transitionTimer = 0f; }
        m_transitionTimer += Time.deltaTime;
        if (m_transitionTimer >= m_transitionTime) { m_currentEnv = wanted; m_pendingEnv = null; }
    }

    /// <summary>The forced weather (m_debugEnv), else a raid's, else the schedule's.</summary>
    EnvSetup GetWantedEnvironment()
    {
        if (!string.IsNullOrEmpty(m_debugEnv))
        {
            EnvSetup forced = GetEnv(m_debugEnv);
            if (forced != null) return forced;
        }
        RandomEvent ev = RandEventSystem.instance ? RandEventSystem.instance.GetCurrentRandomEvent() : null;
        if (ev != null && !string.IsNullOrEmpty(ev.m_forceEnvironment))
        {
            EnvSetup raid = GetEnv(ev.m_forceEnvironment);
            if (raid != null) return raid;
        }
        float total = 0f;
        foreach (EnvSetup e in m_environments) if (e != null && e.m_default) total += Mathf.Max(0f, e.m_weight);
        if (total <= 0f) return null;
        long period = (long)Math.Floor(ZNet.Now / Math.Max(1f, m_environmentDuration));
        float pick = (float)new System.Random((int)(period & 0x7fffffff)).NextDouble() * total;
        EnvSetup last = null;
        foreach (EnvSetup e in m_environments)
        {
            if (e == null || !e.m_default) continue;
            last = e;
            pick -= Mathf.Max(0f, e.m_weight);
            if (pick < 0f) return e;
        }
        return last;
    }

    EnvSetup GetEnv(string name)
    {
        foreach (EnvSetup e in m_environments) if (e != null && e.m_name == name) return e;
        return null;
    }

    public Vector3 GetWindDir() => m_windDir.normalized;

    public EnvSetup GetCurrentEnvironment() => m_currentEnv ?? GetWantedEnvironment();

    /// <summary>Ends any weather transition now.</summary>
    public void ForceInstantEnvironmentSwitch()
    {
        m_currentEnv = GetWantedEnvironment();
        m_pendingEnv = null;
        m_transitionTimer = 0f;
    }

    /// <summary>0 at midnight, 0.5 at noon.</summary>
    public float GetDayFraction()
    {
        if (m_debugTimeOfDay) return m_debugTime;
        double day = Math.Max(1L, m_dayLengthSec);
        return (float)(ZNet.Now % day / day);
    }

    public bool IsDay() { float f = GetDayFraction(); return f >= 0.25f && f <= 0.75f; }
    public bool IsWet() => GetCurrentEnvironment()?.m_isWet ?? false;

    /// <summary>
    /// True when something solid (not part of self) is above point within distance: a roof.
    /// Casts upward past self's own colliders.
    /// </summary>
    internal static bool IsCovered(Vector3 point, float distance, GameObject self)
    {
        Vector3 from = point;
        float left = distance;
        for (int i = 0; i < 8 && left > 0f; i++)
        {
            if (!Physics.Raycast(from, Vector3.up, out RaycastHit hit, left)) return false;
            Transform t = hit.collider ? hit.collider.transform : null;
            bool own = self && t && (t == self.transform || t.IsChildOf(self.transform));
            if (!own) return true;
            float moved = hit.point.y - from.y + 0.01f;
            from = hit.point + Vector3.up * 0.01f;
            left -= Mathf.Max(0.01f, moved);
        }
        return false;
    }
}
