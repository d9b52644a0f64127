// Stand-in for the game's Destructible: a breakable object (stump, mudpile, crate) with health that damage lowers; it may turn into another object when hit or destroyed.
using UnityEngine;

public partial class Destructible : MonoBehaviour
{
    public float m_health = 10f;
    public GameObject m_spawnWhenDestroyed;
    public GameObject m_spawnWhenDamaged;

    public void Damage(HitData hit)
    {
        ZNetView view = GetComponent<ZNetView>();
        if (hit == null || !view || !view.IsValid()) return;
        float damage = TotalDamage(hit);
        if (damage <= 0f) return;
        if (m_spawnWhenDamaged)
        {
            // The damaged form replaces this object and takes the hit.
            GameObject damaged = Instantiate(m_spawnWhenDamaged, transform.position, transform.rotation);
            ZNetScene.Remove(gameObject);
            Destructible next = damaged.GetComponent<Destructible>();
            if (next) next.Damage(hit);
            return;
        }
        if (!Hurt(view, m_health, damage)) return;
        if (m_spawnWhenDestroyed) Instantiate(m_spawnWhenDestroyed, transform.position, transform.rotation);
        DropOnDestroyed drops = GetComponent<DropOnDestroyed>();
        if (drops) drops.OnDestroyed();
        ZNetScene.Remove(gameObject);
    }

    internal static float TotalDamage(HitData hit)
    {
        HitData.DamageTypes d = hit.m_damage;
        return d.m_damage + d.m_blunt + d.m_slash + d.m_pierce + d.m_chop + d.m_pickaxe
            + d.m_fire + d.m_frost + d.m_lightning + d.m_poison + d.m_spirit;
    }

    /// <summary>Health kept in the ZDO, starting at max.</summary>
    internal static float Health(ZNetView view, float max) => view.GetZDO().GetFloat(ZDOVars.s_health, max);

    /// <summary>Takes damage off the ZDO health of a valid networked object; true when none is left.</summary>
    internal static bool Hurt(ZNetView view, float max, float damage)
    {
        if (damage <= 0f || !view || !view.IsValid()) return false;
        float health = Health(view, max) - damage;
        view.GetZDO().Set(ZDOVars.s_health, health);
        return health <= 0f;
    }

    /// <summary>Drops the items (and spawn) height metres above target, then removes it.</summary>
    internal static void Break(Component target, DropTable drops, float height, GameObject spawn = null)
    {
        Vector3 at = target.transform.position + Vector3.up * height;
        drops?.DropItems(at);
        if (spawn) Instantiate(spawn, at, target.transform.rotation);
        ZNetScene.Remove(target.gameObject);
    }
}
