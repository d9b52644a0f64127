// Stand-in for the game's MineRock: an ore rock that pickaxe damage breaks, dropping its items.
using UnityEngine;

public partial class MineRock : MonoBehaviour
{
    public float m_health = 50f;
    public DropTable m_dropItems = new DropTable();

    public void Damage(HitData hit)
    {
        if (hit != null && Destructible.Hurt(GetComponent<ZNetView>(), m_health, hit.m_damage.m_pickaxe))
            Destructible.Break(this, m_dropItems, 1f);
    }
}
