// Stand-in for the game's ZNet: the network session, here always the server, with this peer's uid, the world's name and the world clock.
using System;
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>The world's name; the host sets it.</summary>
    public string m_worldName = "World";
    /// <summary>Seconds of world time; advances with game time each frame.</summary>
    public double m_netTime;

    long m_uid = 1L;
    bool m_isServer = true;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        m_netTime += Time.deltaTime;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool IsServer() => m_isServer;
    public string GetWorldName() => m_worldName;
    public long GetUID() => m_uid;

    /// <summary>The world clock for callers that may run without a ZNet (then game time).</summary>
    internal static double Now => instance ? instance.m_netTime : Time.time;
    internal static long NowTicks => (long)(Now * TimeSpan.TicksPerSecond);
}
