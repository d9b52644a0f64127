// Stand-in for the game's SEMan: the status effects active on one character, added by name hash from ObjectDB, timed out each update, removed one by one or all at once.
using System.Collections.Generic;
using UnityEngine;

public partial class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    /// <summary>Adds the ObjectDB effect with that name hash, or with resetTime restarts the
    /// one already active. Null when ObjectDB has no such effect.</summary>
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int level = -1)
    {
        StatusEffect active = GetStatusEffect(nameHash);
        if (active != null)
        {
            if (resetTime) active.ResetTime();
            return active;
        }
        StatusEffect asset = ObjectDB.instance ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return asset ? AddStatusEffect(asset, resetTime, itemLevel, skillLevel) : null;
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        if (!statusEffect) return null;
        StatusEffect active = GetStatusEffect(statusEffect.NameHash());
        if (active != null)
        {
            if (resetTime) active.ResetTime();
            return active;
        }
        StatusEffect copy = statusEffect.Clone();
        m_statusEffects.Add(copy);
        return copy;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_statusEffects)
            if (se && se.NameHash() == nameHash) return se;
        return null;
    }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect se = GetStatusEffect(nameHash);
        if (se == null) return false;
        m_statusEffects.Remove(se);
        Object.Destroy(se);
        return true;
    }

    public void RemoveAllStatusEffects(bool quiet = false)
    {
        foreach (StatusEffect se in m_statusEffects) if (se) Object.Destroy(se);
        m_statusEffects.Clear();
    }

    /// <summary>Advances every effect and drops the ones whose time ran out.</summary>
    public void Update(float dt)
    {
        for (int i = m_statusEffects.Count - 1; i >= 0; i--)
        {
            StatusEffect se = m_statusEffects[i];
            if (!se)
            {
                m_statusEffects.RemoveAt(i);
                continue;
            }
            se.UpdateStatusEffect(dt);
            if (!se.IsDone()) continue;
            m_statusEffects.RemoveAt(i);
            Object.Destroy(se);
        }
    }

    internal float HealthRegenMultiplier()
    {
        float m = 1f;
        foreach (StatusEffect se in m_statusEffects) if (se) m *= se.m_healthRegenMultiplier;
        return m;
    }

    internal float StaminaRegenMultiplier()
    {
        float m = 1f;
        foreach (StatusEffect se in m_statusEffects) if (se) m *= se.m_staminaRegenMultiplier;
        return m;
    }
}
