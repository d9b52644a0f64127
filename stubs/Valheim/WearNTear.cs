// Stand-in for the game's WearNTear: a building piece's health in its ZDO, lowered by hits and by wear while wet (rain without a roof, or under water); at 0 the piece breaks and drops its materials.
using UnityEngine;

public partial class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    /// <summary>When false the piece wears while it is wet.</summary>
    public bool m_noRoofWear = true;
    /// <summary>Share of m_health lost per second while wet.</summary>
    public float m_wetWearPerSecond = 0.01f;

    private ZNetView m_nview;
    private Piece m_piece;
    private float m_updateTimer;
    private bool m_destroyed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner() && !m_nview.GetZDO().Has(ZDOVars.s_health))
            m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
    }

    /// <summary>Once a second of game time, the owner applies weather wear.</summary>
    private void Update()
    {
        m_updateTimer += Time.deltaTime;
        if (m_updateTimer < 1f) return;
        float elapsed = m_updateTimer;
        m_updateTimer = 0f;
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        if (!m_noRoofWear && IsWet()) ApplyDamage(m_health * m_wetWearPerSecond * elapsed);
    }

    /// <summary>Rain on an uncovered piece, or a piece below the water line.</summary>
    public bool IsWet()
    {
        Vector3 pos = transform.position;
        if (ZoneSystem.instance && pos.y < ZoneSystem.instance.m_waterLevel) return true;
        return EnvMan.instance && EnvMan.instance.IsWet() && !EnvMan.IsCovered(pos + Vector3.up * 0.1f, 100f, gameObject);
    }

    public void Damage(HitData hit)
    {
        if (hit == null || !m_nview || !m_nview.IsValid()) return;
        ApplyDamage(Destructible.TotalDamage(hit));
    }

    /// <summary>Lowers health; true when the piece broke.</summary>
    public bool ApplyDamage(float damage)
    {
        if (m_destroyed || !Destructible.Hurt(m_nview, m_health, damage)) return false;
        Break();
        return true;
    }

    /// <summary>Restores full health; false when it was not damaged.</summary>
    public bool Repair()
    {
        if (!m_nview || !m_nview.IsValid() || GetHealth() >= m_health) return false;
        m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        return true;
    }

    public float GetHealth() => m_nview && m_nview.IsValid() ? Destructible.Health(m_nview, m_health) : m_health;

    /// <summary>Breaks the piece: it drops its materials and is removed.</summary>
    public void Remove()
    {
        if (!m_destroyed) Break();
    }

    void Break()
    {
        m_destroyed = true;
        if (m_piece) m_piece.DropResources();
        DropOnDestroyed drops = GetComponent<DropOnDestroyed>();
        if (drops) drops.OnDestroyed();
        ZNetScene.Remove(gameObject);
    }
}
