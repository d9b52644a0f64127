// Stand-in for the game's StatusEffect: a named effect on a character that lasts m_ttl seconds (0: until removed) and changes how fast health and stamina come back.
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{
    /// <summary>Display name ("$token" localized).</summary>
    public string m_name = "";
    /// <summary>Seconds the effect lasts; 0 lasts until it is removed.</summary>
    public float m_ttl;
    /// <summary>Seconds a guardian power must rest after use.</summary>
    public float m_cooldown;
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;

    protected float m_time;

    /// <summary>The stable hash of the prefab (asset) name, the key ObjectDB and SEMan use.</summary>
    public int NameHash() => name.GetStableHashCode();

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public void ResetTime() => m_time = 0f;

    public bool IsDone() => m_ttl > 0f && m_time >= m_ttl;

    public float GetRemaningTime() => m_ttl > 0f ? Mathf.Max(0f, m_ttl - m_time) : 0f;

    /// <summary>A live copy for one character, keeping the asset's name.</summary>
    public StatusEffect Clone()
    {
        StatusEffect copy = Instantiate(this);
        copy.name = name;
        return copy;
    }
}
