// Stand-in for the game's Aoe: an area that hits every character inside it now and then with its damage.
using UnityEngine;

public partial class Aoe : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public float m_radius = 2f;
    /// <summary>Seconds of game time between hits.</summary>
    public float m_hitInterval = 1f;

    private float m_hitTimer;

    private void Update()
    {
        m_hitTimer += Time.deltaTime;
        if (m_hitTimer < m_hitInterval) return;
        m_hitTimer = 0f;
        foreach (Character character in Character.GetAllCharacters().ToArray())
        {
            if (!character || character.IsDead() || Vector3.Distance(character.transform.position, transform.position) > m_radius) continue;
            character.Damage(new HitData { m_damage = m_damage });
        }
    }
}
