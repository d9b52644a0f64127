// Stand-in for the game's Projectile: an arrow in flight that falls a little each step and hits the first thing along its path.
using UnityEngine;

public partial class Projectile : MonoBehaviour
{
    public float m_gravity = 5f;
    /// <summary>Seconds before a projectile that hit nothing is removed.</summary>
    public float m_ttl = 4f;

    private Vector3 m_vel;
    private Character m_owner;
    private HitData m_damage;
    private float m_time;
    private bool m_didHit;

    /// <summary>
    /// In this stub Setup ignores hitNoise, item and ammo, unlike the game's Projectile, which
    /// stores them for use when it hits.
    /// </summary>
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_damage = hitData;
        if (velocity.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(velocity);
    }

    private void FixedUpdate()
    {
        if (m_didHit) return;
        float dt = Time.fixedDeltaTime;
        m_time += dt;
        if (m_time > m_ttl)
        {
            ZNetScene.Remove(gameObject);
            return;
        }
        m_vel += Vector3.down * m_gravity * dt;
        Vector3 from = transform.position;
        Vector3 step = m_vel * dt;
        float length = step.magnitude;
        if (length < 1e-6f) return;
        Vector3 dir = step / length;
        if (Character.Raycast(from, dir, length, m_owner ? m_owner.gameObject : null, out RaycastHit hit))
        {
            OnHit(hit.collider.gameObject, hit.point, dir);
            return;
        }
        foreach (Character c in Character.GetAllCharacters())
        {
            if (!c || c == m_owner || c.IsDead()) continue;
            Vector3 center = c.GetCenterPoint();
            float along = Mathf.Clamp(Vector3.Dot(center - from, dir), 0f, length);
            if (Vector3.Distance(from + dir * along, center) > 0.5f + 0.5f) continue;
            OnHit(c.gameObject, from + dir * along, dir);
            return;
        }
        transform.position = from + step;
        transform.rotation = Quaternion.LookRotation(dir);
    }

    private void OnHit(GameObject target, Vector3 point, Vector3 dir)
    {
        m_didHit = true;
        transform.position = point;
        if (m_damage != null)
        {
            m_damage.m_dir = dir;
            if (Attack.DamageTarget(target, m_damage, m_owner) && m_owner) m_owner.RaiseSkill(m_damage.m_skill, 1f);
        }
        ZNetScene.Remove(gameObject);
    }
}
