// Stand-in for the game's Destructible: a breakable object (stump, mudpile, crate) with health that damage lowers; it may turn into another object when hit or destroyed.
using UnityEngine;

public partial class Destructible : MonoBehaviour
{
    public float m_health = 10f;
    public int m_minToolTier;
    public GameObject m_spawnWhenDestroyed;
    public GameObject m_spawnWhenDamaged;

    private ZNetView m_nview;
    private bool m_destroyed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void Damage(HitData hit)
    {
        if (m_destroyed || hit == null || !m_nview || !m_nview.IsValid()) return;
        if (hit.m_toolTier < m_minToolTier) return;
        float damage = TotalDamage(hit);
        if (damage <= 0f) return;
        if (m_spawnWhenDamaged)
        {
            // The damaged form replaces this object and takes the hit.
            m_destroyed = true;
            GameObject damaged = Instantiate(m_spawnWhenDamaged, transform.position, transform.rotation);
            Remove(gameObject);
            Destructible next = damaged.GetComponent<Destructible>();
            if (next) next.Damage(hit);
            return;
        }
        float health = Health(m_nview, m_health) - damage;
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health > 0f) return;
        m_destroyed = true;
        if (m_spawnWhenDestroyed) Instantiate(m_spawnWhenDestroyed, transform.position, transform.rotation);
        DropOnDestroyed drops = GetComponent<DropOnDestroyed>();
        if (drops) drops.OnDestroyed();
        Remove(gameObject);
    }

    public float GetHealth() => m_nview && m_nview.IsValid() ? Health(m_nview, m_health) : m_health;

    /// <summary>Every kind of damage a hit carries, summed.</summary>
    internal static float TotalDamage(HitData hit)
    {
        HitData.DamageTypes d = hit.m_damage;
        return d.m_damage + d.m_blunt + d.m_slash + d.m_pierce + d.m_chop + d.m_pickaxe
            + d.m_fire + d.m_frost + d.m_lightning + d.m_poison + d.m_spirit;
    }

    /// <summary>Health kept in the ZDO, starting at max.</summary>
    internal static float Health(ZNetView view, float max) => view.GetZDO().GetFloat(ZDOVars.s_health, max);

    /// <summary>Destroys a networked object with its ZDO.</summary>
    internal static void Remove(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view && view.IsValid()) view.Destroy();
        else Destroy(go);
    }
}
