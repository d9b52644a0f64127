// Stand-in for the game's TreeLog: a felled log that chopping splits into wood (and smaller logs).
using UnityEngine;

public partial class TreeLog : MonoBehaviour
{
    public float m_health = 60f;
    public int m_minToolTier;
    public DropTable m_dropWhenDestroyed = new DropTable();
    public GameObject m_subLogPrefab;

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
        if (m_dropWhenDestroyed != null) m_dropWhenDestroyed.DropItems(transform.position + Vector3.up * 0.5f);
        if (m_subLogPrefab) Instantiate(m_subLogPrefab, transform.position + Vector3.up * 0.5f, transform.rotation);
        Destructible.Remove(gameObject);
    }
}
