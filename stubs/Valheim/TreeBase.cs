// Stand-in for the game's TreeBase: a standing tree that chopping fells, leaving a log and its drops.
using UnityEngine;

public partial class TreeBase : MonoBehaviour
{
    public float m_health = 40f;
    public DropTable m_dropWhenDestroyed = new DropTable();
    public GameObject m_logPrefab;

    public void Damage(HitData hit)
    {
        if (hit != null && Destructible.Hurt(GetComponent<ZNetView>(), m_health, hit.m_damage.m_chop))
            Destructible.Break(this, m_dropWhenDestroyed, 1f, m_logPrefab);
    }
}
