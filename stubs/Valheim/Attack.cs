// Stand-in for the game's Attack: one use of a weapon: it costs stamina (and eitr), then a melee hit at the aim, an area hit around, projectiles (using one ammo item), or only wear.
using System;
using System.Reflection;
using UnityEngine;

[Serializable]
public partial class Attack
{
    public enum AttackType
    {
        Horizontal,
        Vertical,
        Projectile,
        None,
        Area
    }

    public AttackType m_attackType = AttackType.Horizontal;
    public float m_attackStamina = 10f;
    public float m_attackEitr;
    public float m_attackRange = 2f;
    /// <summary>Seconds before the next attack may start.</summary>
    public float m_attackDuration = 0.5f;
    public float m_damageMultiplier = 1f;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 30f;
    public float m_projectileVelMin = 5f;
    public int m_projectiles = 1;
    /// <summary>A bow: held to draw, released to fire.</summary>
    public bool m_bowDraw;
    public float m_drawDurationMin = 1f;

    private Humanoid m_character;
    private ItemDrop.ItemData m_weapon;
    private Character m_target;
    private float m_time;

    public Attack Clone() => (Attack)MemberwiseClone();

    /// <summary>Pays the attack's cost and makes the hit; false when the attacker lacks stamina or eitr.</summary>
    public bool Start(Humanoid character, ItemDrop.ItemData weapon, Character target)
    {
        m_character = character;
        m_weapon = weapon;
        m_target = target;
        m_time = 0f;
        if (m_attackStamina > 0f && !character.HaveStamina(m_attackStamina))
        {
            character.Message(MessageHud.MessageType.Center, "$msg_staminarequired");
            return false;
        }
        if (m_attackEitr > 0f && !character.HaveEitr(m_attackEitr))
        {
            character.Message(MessageHud.MessageType.Center, "$msg_eitrrequired");
            return false;
        }
        character.UseStamina(m_attackStamina);
        if (m_attackEitr > 0f) character.UseEitr(m_attackEitr);
        OnAttackTrigger();
        return true;
    }

    public bool Update(float dt)
    {
        m_time += dt;
        return m_time >= m_attackDuration;
    }

    private void OnAttackTrigger()
    {
        switch (m_attackType)
        {
            case AttackType.Projectile: FireProjectileBurst(); break;
            case AttackType.Area: DoAreaAttack(); break;
            case AttackType.None: DoNonAttack(); break;
            default: DoMeleeAttack(); break;
        }
    }

    /// <summary>Starts drawing a bow; false when the weapon is no bow or the character is out of stamina.</summary>
    public static bool StartDraw(Humanoid character, ItemDrop.ItemData weapon)
    {
        Attack attack = weapon?.m_shared.m_attack;
        if (!character || attack == null || !attack.m_bowDraw || character.InAttack() || character.IsDrawingBow()) return false;
        if (!character.HaveStamina(0f)) return false;
        character.BeginDraw();
        return true;
    }

    private void DoMeleeAttack()
    {
        if (!m_character || m_weapon == null) return;
        WearWeapon();
        GameObject target = FindMeleeTarget(out Vector3 dir);
        if (DamageTarget(target, MakeHit(dir), m_character)) m_character.RaiseSkill(m_weapon.m_shared.m_skillType, 1f);
    }

    /// <summary>Hits every character within range: a player's attack hits creatures, a creature's hits players.</summary>
    private void DoAreaAttack()
    {
        if (!m_character || m_weapon == null) return;
        WearWeapon();
        bool hitAny = false;
        Vector3 center = m_character.transform.position;
        foreach (Character c in Character.GetAllCharacters().ToArray())
        {
            if (!c || c == m_character || c.IsDead() || (c is Player) == (m_character is Player)) continue;
            if (Vector3.Distance(c.transform.position, center) > m_attackRange) continue;
            Vector3 dir = (c.transform.position - center).normalized;
            c.Damage(MakeHit(dir));
            hitAny = true;
        }
        if (hitAny) m_character.RaiseSkill(m_weapon.m_shared.m_skillType, 1f);
    }

    private void DoNonAttack()
    {
        if (!m_character || m_weapon == null) return;
        WearWeapon();
    }

    /// <summary>Fires the projectile(s) along the aim; a bow's speed follows how far it was drawn
    /// and it uses one ammo item from the inventory.</summary>
    private void FireProjectileBurst()
    {
        if (!m_character || m_weapon == null) return;
        float draw = m_bowDraw ? m_character.GetAttackDrawPercentage() : 1f;
        m_character.ResetDraw();
        GameObject prefab = m_attackProjectile;
        ItemDrop.ItemData ammo = null;
        if (!string.IsNullOrEmpty(m_weapon.m_shared.m_ammoType))
        {
            foreach (ItemDrop.ItemData item in m_character.GetInventory().GetAllItems())
                if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo && item.m_shared.m_ammoType == m_weapon.m_shared.m_ammoType) { ammo = item; break; }
            if (ammo == null)
            {
                m_character.Message(MessageHud.MessageType.Center, "$msg_outof " + m_weapon.m_shared.m_ammoType);
                return;
            }
            if (ammo.m_shared.m_attack != null && ammo.m_shared.m_attack.m_attackProjectile) prefab = ammo.m_shared.m_attack.m_attackProjectile;
            ammo = ammo.Clone();
            m_character.GetInventory().RemoveItem(ammo.m_shared.m_name, 1);
        }
        if (!prefab) return;
        WearWeapon();
        Aim(out Vector3 origin, out Vector3 dir);
        float speed = Mathf.Lerp(m_projectileVelMin, m_projectileVel, draw);
        for (int i = 0; i < Mathf.Max(1, m_projectiles); i++)
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab, origin + dir * 0.5f, Quaternion.LookRotation(dir));
            Projectile projectile = go.GetComponent<Projectile>();
            if (!projectile) continue;
            HitData hit = MakeHit(dir);
            if (ammo != null) hit.m_damage.Add(ammo.GetDamage());
            projectile.Setup(m_character, dir * speed, -1f, hit, m_weapon, ammo);
        }
    }

    private void WearWeapon()
    {
        if (m_weapon.m_shared.m_useDurability) m_weapon.m_durability = Mathf.Max(0f, m_weapon.m_durability - m_weapon.m_shared.m_useDurabilityDrain);
    }

    private HitData MakeHit(Vector3 dir)
    {
        var hit = new HitData();
        hit.m_damage = m_weapon.GetDamage();
        hit.m_damage.Modify(m_damageMultiplier);
        hit.m_pushForce = m_weapon.m_shared.m_attackForce;
        hit.m_skill = m_weapon.m_shared.m_skillType;
        hit.m_dir = dir;
        hit.SetAttacker(m_character);
        return hit;
    }

    /// <summary>Where the attack comes from and goes: the camera for the local player, else the eye along the look direction.</summary>
    private void Aim(out Vector3 origin, out Vector3 dir)
    {
        Transform cam = m_character == Player.m_localPlayer ? ViewTransform() : null;
        Transform eye = m_character.m_eye ? m_character.m_eye : m_character.transform;
        if (cam)
        {
            origin = cam.position;
            dir = cam.forward;
            return;
        }
        origin = eye.position;
        dir = m_target ? (m_target.GetCenterPoint() - origin).normalized : m_character.GetLookDir();
    }

    internal static Transform ViewTransform()
    {
        if (GameCamera.instance) return GameCamera.instance.transform;
        Camera cam = Camera.main;
        return cam ? cam.transform : null;
    }

    /// <summary>The collider hit along the aim within range; failing that, the nearest character in
    /// range within 45 degrees of the aim.</summary>
    private GameObject FindMeleeTarget(out Vector3 dir)
    {
        Aim(out Vector3 origin, out dir);
        Vector3 eye = m_character.EyePoint();
        float reach = m_attackRange + Vector3.Distance(origin, eye);
        if (Character.Raycast(origin, dir, reach, m_character.gameObject, out RaycastHit hit)) return hit.collider.gameObject;
        GameObject target = null;
        float best = float.MaxValue;
        foreach (Character c in Character.GetAllCharacters())
        {
            if (!c || c == m_character || c.IsDead()) continue;
            Vector3 to = c.GetCenterPoint() - eye;
            float distance = to.magnitude;
            if (distance > m_attackRange + 0.5f || distance >= best) continue;
            if (Vector3.Angle(new Vector3(dir.x, 0f, dir.z), new Vector3(to.x, 0f, to.z)) > 45f) continue;
            best = distance;
            target = c.gameObject;
        }
        return target;
    }

    /// <summary>Delivers a hit to what was struck: a character, or anything with Damage(HitData)
    /// (pieces, trees, rocks, destructibles). True when something took it.</summary>
    internal static bool DamageTarget(GameObject target, HitData hit, Character attacker)
    {
        if (!target) return false;
        Character character = target.GetComponentInParent<Character>();
        if (character)
        {
            if (character == attacker) return false;
            character.Damage(hit);
            return true;
        }
        for (Transform t = target.transform; t != null; t = t.parent)
        {
            foreach (MonoBehaviour behaviour in t.GetComponents<MonoBehaviour>())
            {
                MethodInfo damage = behaviour.GetType().GetMethod("Damage", BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(HitData) }, null);
                if (damage == null) continue;
                damage.Invoke(behaviour, new object[] { hit });
                return true;
            }
        }
        return false;
    }
}
