// Stand-in for the game's MonsterAI: a hostile creature's brain: it goes for the nearest visible player and attacks it now and then, and eats liked food lying near.
using System.Collections.Generic;
using UnityEngine;

public partial class MonsterAI : BaseAI
{
    /// <summary>Seconds between attacks when in reach.</summary>
    public float m_attackInterval = 2f;
    /// <summary>Items it eats when hungry (matched by item name).</summary>
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    public float m_consumeRange = 1.5f;
    public float m_consumeSearchRange = 8f;

    private float m_attackTimer;
    private Tameable m_tameable;

    protected override void Awake()
    {
        base.Awake();
        m_tameable = GetComponent<Tameable>();
    }

    protected override bool UpdateAI(float dt)
    {
        if (!base.UpdateAI(dt)) return false;
        UpdateTarget();
        Character target = GetTargetCreature();
        if (!target)
        {
            if (!UpdateConsumeItems()) StopMoving();
            return true;
        }
        LookAt(target.GetCenterPoint());
        Vector3 to = target.transform.position - m_character.transform.position;
        to.y = 0f;
        Humanoid humanoid = m_character as Humanoid;
        Attack attack = humanoid ? humanoid.GetCurrentWeapon()?.m_shared.m_attack : null;
        float reach = attack != null ? attack.m_attackRange : 1.5f;
        if (to.magnitude > reach)
        {
            MoveTowards(to, to.magnitude > 6f);
            m_attackTimer = Mathf.Max(m_attackTimer, m_attackInterval * 0.5f);
            return true;
        }
        StopMoving();
        m_attackTimer += dt;
        if (m_attackTimer >= m_attackInterval && humanoid && humanoid.StartAttack(target, false)) m_attackTimer = 0f;
        return true;
    }

    /// <summary>Keeps a live target in range; a tame creature ignores players, an untamed one picks the nearest player it can see.</summary>
    private void UpdateTarget()
    {
        Character target = GetTargetCreature();
        Vector3 pos = m_character.transform.position;
        if (target && (target.IsDead() || target.InGhostMode() || Vector3.Distance(target.transform.position, pos) > m_viewRange * 1.5f
            || (m_character.IsTamed() && target is Player)))
            target = null;
        if (!target && !m_character.IsTamed())
        {
            float best = m_viewRange;
            foreach (Character c in Character.GetAllCharacters())
            {
                if (!(c is Player) || c.IsDead() || c.InGhostMode()) continue;
                float d = Vector3.Distance(c.transform.position, pos);
                if (d >= best) continue;
                best = d;
                target = c;
            }
        }
        m_targetCreature = target;
    }

    /// <summary>Walks to the nearest liked food on the ground and eats it while hungry; true while busy with it.</summary>
    private bool UpdateConsumeItems()
    {
        if (m_consumeItems.Count == 0 || (m_tameable && !m_tameable.IsHungry())) return false;
        ItemDrop food = null;
        float best = m_consumeSearchRange;
        Vector3 pos = m_character.transform.position;
        foreach (ItemDrop drop in ItemDrop.s_instances)
        {
            if (!drop || !Likes(drop)) continue;
            float d = Vector3.Distance(drop.transform.position, pos);
            if (d >= best) continue;
            best = d;
            food = drop;
        }
        if (!food) return false;
        if (best > m_consumeRange)
        {
            MoveTowards(food.transform.position - pos, false);
            return true;
        }
        StopMoving();
        ItemDrop.ItemData eaten = food.m_itemData.Clone();
        if (food.m_itemData.m_stack > 1) food.SetStack(food.m_itemData.m_stack - 1);
        else ZNetScene.Remove(food.gameObject);
        if (m_tameable) m_tameable.OnConsumedItem(eaten);
        return true;
    }

    private bool Likes(ItemDrop drop)
    {
        foreach (ItemDrop liked in m_consumeItems)
            if (liked && liked.m_itemData.m_shared.m_name == drop.m_itemData.m_shared.m_name) return true;
        return false;
    }
}
