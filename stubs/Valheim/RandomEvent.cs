// Stand-in for the game's RandomEvent: one kind of raid, by name, with its length, the weather it brings and, while running, where and how long it has run.
using System;
using UnityEngine;

[Serializable]
public partial class RandomEvent
{
    public string m_name = "";
    public bool m_enabled = true;
    /// <summary>Whether the timer may start it on its own.</summary>
    public bool m_random = true;
    /// <summary>Seconds of game time the event lasts.</summary>
    public float m_duration = 60f;
    public string m_forceEnvironment = "";
    public string m_startMessage = "";
    public string m_endMessage = "";

    [NonSerialized] public Vector3 m_pos;
    [NonSerialized] public float m_time;

    public RandomEvent Clone() => (RandomEvent)MemberwiseClone();
}
