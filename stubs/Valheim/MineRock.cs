// Stand-in for the game's MineRock: an ore rock that pickaxe damage breaks, dropping its items.
using UnityEngine;

public partial class MineRock : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 50f;
    public int m_minToolTier;
    public DropTable m_dropItems = new DropTable();

    private ZNetView m_nview;
    private bool m_destroyed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void Damage(HitData hit)
    {
        if (m_destroyed || hit == null || !m_nview || !m_nview.IsValid()) return;
        if (hit.m_toolTier < m_minToolTier || hit.m_damage.m_pickaxe <= 0f) return;
        float health = Destructible.Health(m_nview, m_health) - hit.m_damage.m_pickaxe;
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health > 0f) return;
        m_destroyed = true;
        if (m_dropItems != null) m_dropItems.DropItems(transform.position + Vector3.up);
        Destructible.Remove(gameObject);
    }
}
