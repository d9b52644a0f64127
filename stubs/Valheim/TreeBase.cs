// Stand-in for the game's TreeBase: a standing tree that chopping fells, leaving a log and its drops.
using UnityEngine;

public partial class TreeBase : MonoBehaviour
{
    public float m_health = 40f;
    public int m_minToolTier;
    public DropTable m_dropWhenDestroyed = new DropTable();
    /// <summary>The fallen log spawned when the tree is felled.</summary>
    public GameObject m_logPrefab;

    private ZNetView m_nview;
    private bool m_destroyed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void Damage(HitData hit)
    {
        if (m_destroyed || hit == null || !m_nview || !m_nview.IsValid()) return;
        if (hit.m_toolTier < m_minToolTier || hit.m_damage.m_chop <= 0f) return;
        float health = Destructible.Health(m_nview, m_health) - hit.m_damage.m_chop;
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health > 0f) return;
        m_destroyed = true;
        if (m_dropWhenDestroyed != null) m_dropWhenDestroyed.DropItems(transform.position + Vector3.up);
        if (m_logPrefab) Instantiate(m_logPrefab, transform.position + Vector3.up, transform.rotation);
        Destructible.Remove(gameObject);
    }
}
