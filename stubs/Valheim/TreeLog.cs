// Stand-in for the game's TreeLog: a felled log that chopping splits into wood.
using UnityEngine;

public partial class TreeLog : MonoBehaviour
{
    public float m_health = 60f;
    public DropTable m_dropWhenDestroyed = new DropTable();

    public void Damage(HitData hit)
    {
        if (hit != null && Destructible.Hurt(GetComponent<ZNetView>(), m_health, hit.m_damage.m_chop))
            Destructible.Break(this, m_dropWhenDestroyed, 0.5f);
    }
}
