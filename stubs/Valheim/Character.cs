// Stand-in for the game's Character: a living body with health that hits lower (Damage -> RPC_Damage -> ApplyDamage -> CheckDeath -> OnDeath), status effects, stagger and plain kinematics.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each FixedUpdate the owner moves it: walking (jog, walk, run, crouch speeds), swimming below
/// the water line, or debug flying; gravity, with the ground found by a downward raycast against
/// colliders (stepping up to StepHeight; only the terrain while its own collider is off); fall
/// damage on landing; a pulled cart's drag; a hit's push, fading over a moment; a jump only
/// shortly after touching ground; and a check that lifts it back out from under the terrain.
/// </summary>
public partial class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    /// <summary>Maximum health at level 1.</summary>
    public float m_health = 10f;
    /// <summary>Normal (jogging) speed; m_walkSpeed is the slow walk a creature wanders at.</summary>
    public float m_speed = 4f;
    public float m_walkSpeed = 1.6f;
    public float m_runSpeed = 7f;
    public float m_crouchSpeed = 2f;
    public float m_swimSpeed = 2f;
    public float m_jumpForce = 8f;
    public float m_jumpStaminaUsage = 10f;
    /// <summary>How deep the feet hang below the water surface while swimming.</summary>
    public float m_swimDepth = 1.4f;
    /// <summary>Speed while debug flying.</summary>
    public float m_flySpeed = 15f;
    /// <summary>Share of max health that, taken quickly enough, staggers.</summary>
    public float m_staggerDamageFactor = 0.4f;
    public Transform m_eye;

    protected const float Gravity = 20f;
    protected const float StepHeight = 0.6f;
    protected const float FallDamageHeight = 4f;
    /// <summary>Share of the push velocity lost per second.</summary>
    protected const float PushDamping = 5f;

    protected ZNetView m_nview;
    protected SEMan m_seman;
    protected Rigidbody m_body;
    protected Vector3 m_moveDir;
    protected Vector3 m_lookDir = Vector3.forward;
    protected bool m_run;
    protected bool m_walk;
    protected bool m_crouch;
    protected bool m_flyUp;
    protected bool m_flyDown;
    protected bool m_dead;
    /// <summary>Set by the controls; the next FixedUpdate jumps.</summary>
    internal bool m_jumpRequested;
    internal Player m_rider;

    private HitData m_lastHit;
    /// <summary>Seconds since the feet last touched ground; a jump needs it to be small.</summary>
    private float m_lastGroundTouch;
    private Vector3 m_currentVel;
    /// <summary>The velocity a hit's push gave; it fades over a moment.</summary>
    private Vector3 m_pushVel;
    private bool m_onGround;
    private bool m_swimming;
    private float m_maxAirAltitude;
    private float m_maxHealthValue;
    private float m_currentHealth;
    private int m_level = 1;
    private bool m_tamed;
    private float m_staggerDamage;
    private float m_staggerTimer;

    protected virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        // The body is moved by this class; a Rigidbody only reports the velocity.
        if (m_body) m_body.isKinematic = true;
        m_seman = new SEMan();
        if (!m_eye)
        {
            var eye = new GameObject("EyePos");
            eye.transform.SetParent(transform, false);
            eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            m_eye = eye.transform;
        }
        m_maxHealthValue = m_health;
        m_currentHealth = m_health;
        m_lookDir = transform.forward;
        m_maxAirAltitude = transform.position.y;
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public static List<Character> GetAllCharacters() => s_characters;

    /// <summary>True for the peer that simulates this character (no ZNetView: always).</summary>
    public bool IsOwner() => !m_nview || (m_nview.IsValid() && m_nview.IsOwner());

    protected virtual void Update()
    {
        float dt = Time.deltaTime;
        m_seman.Update(dt);
        if (m_staggerTimer > 0f) m_staggerTimer -= dt;
        m_staggerDamage = Mathf.Max(0f, m_staggerDamage - GetMaxHealth() * 0.1f * dt);
    }

    protected virtual void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        if (dt <= 0f || !IsOwner()) return;
        UpdateMotion(dt);
    }

    /// <summary>One step of movement: debug fly, swimming or walking, then gravity and the ground.</summary>
    protected void UpdateMotion(float dt)
    {
        if (m_body) m_currentVel = m_body.velocity;
        Vector3 from = transform.position;
        if (m_jumpRequested)
        {
            m_jumpRequested = false;
            Jump();
        }
        bool flying = IsDebugFlying();
        if (IsDead())
        {
            m_currentVel = new Vector3(0f, m_currentVel.y, 0f);
            flying = false;
        }
        if (flying) UpdateDebugFly(dt);
        else
        {
            m_swimming = InSwimDepth(from);
            if (m_swimming) UpdateSwimming(dt);
            else UpdateWalking(dt);
        }
        Vector3 to = from + (m_currentVel + m_pushVel) * dt;
        m_pushVel *= Mathf.Clamp01(1f - PushDamping * dt);
        if (!flying) GroundContact(from, ref to, dt);
        else m_maxAirAltitude = to.y;
        transform.position = to;
        Vector3 face = this is Player || m_moveDir.sqrMagnitude < 0.01f ? m_lookDir : m_moveDir;
        face.y = 0f;
        if (face.sqrMagnitude > 1e-4f) transform.rotation = Quaternion.LookRotation(face.normalized);
        UnderWorldCheck(dt);
        if (m_body) m_body.velocity = m_currentVel;
    }

    private void UpdateWalking(float dt)
    {
        float speed = m_walk ? m_walkSpeed : m_speed;
        if (m_crouch) speed = m_crouchSpeed;
        else if (m_run && m_moveDir.sqrMagnitude > 0.01f && CheckRun(dt)) speed = m_runSpeed;
        if (IsEncumbered()) speed = Mathf.Min(speed, m_walkSpeed);
        speed *= Vagon.PullFactor(gameObject);
        if (IsStaggering() || IsDead()) speed = 0f;
        Vector3 v = m_moveDir * speed;
        m_currentVel = new Vector3(v.x, m_currentVel.y - Gravity * dt, v.z);
        if (m_crouch && m_moveDir.sqrMagnitude > 0.01f) RaiseSkill(Skills.SkillType.Sneak, dt * 0.1f);
    }

    private void UpdateSwimming(float dt)
    {
        Vector3 v = m_moveDir * (IsStaggering() ? 0f : m_swimSpeed);
        float surface = WaterLevel() - m_swimDepth;
        m_currentVel = new Vector3(v.x, (surface - transform.position.y) * 2f, v.z);
        m_crouch = false;
        OnSwimming(dt, m_moveDir.sqrMagnitude > 0.01f);
    }

    private void UpdateDebugFly(float dt)
    {
        Vector3 v = m_moveDir * m_flySpeed * (m_run ? 2f : 1f);
        v.y = (m_flyUp ? m_flySpeed : 0f) - (m_flyDown ? m_flySpeed : 0f);
        m_currentVel = v;
        m_onGround = false;
    }

    /// <summary>Snaps the feet onto the ground under the new position (stepping up to StepHeight),
    /// lands a fall (with fall damage), or keeps falling.</summary>
    private void GroundContact(Vector3 from, ref Vector3 to, float dt)
    {
        float top = Mathf.Max(from.y, to.y) + StepHeight;
        float snap = m_onGround && m_currentVel.y <= 0f && !m_swimming ? 0.3f : 0f;
        bool hit = RaycastGround(new Vector3(to.x, top, to.z), top - to.y + snap + 0.01f, out float groundY);
        if (hit && m_swimming)
        {
            if (to.y < groundY) to.y = groundY;
            m_onGround = to.y <= groundY + 0.01f;
            // The floor stops a sinking body.
            if (m_onGround) m_currentVel.y = Mathf.Max(m_currentVel.y, 0f);
        }
        else if (hit && m_currentVel.y <= 0.01f)
        {
            if (!m_onGround) Landed(groundY);
            to.y = groundY;
            m_currentVel.y = 0f;
            m_onGround = true;
        }
        else m_onGround = false;
        if (m_onGround || m_swimming)
        {
            m_lastGroundTouch = 0f;
            m_maxAirAltitude = to.y;
        }
        else
        {
            m_lastGroundTouch += dt;
            m_maxAirAltitude = Mathf.Max(m_maxAirAltitude, to.y);
        }
    }

    private void Landed(float groundY)
    {
        float fall = m_maxAirAltitude - groundY;
        if (fall <= FallDamageHeight || IsDebugFlying()) return;
        var hit = new HitData { m_hitType = HitData.HitType.Fall, m_dir = Vector3.down };
        hit.m_damage.m_damage = Mathf.Min(100f, (fall - FallDamageHeight) * 2f);
        Damage(hit);
    }

    /// <summary>The first collider under origin within distance that is ground (not this or another
    /// character, not an item, not a trigger).</summary>
    private bool RaycastGround(Vector3 origin, float distance, out float groundY)
    {
        groundY = 0f;
        // A body whose collider is switched off passes through everything but the terrain.
        Collider own = GetComponent<Collider>();
        if (own && !own.enabled)
        {
            if (!ZoneSystem.instance) return false;
            groundY = ZoneSystem.instance.GetGroundHeight(origin);
            return origin.y - groundY <= distance;
        }
        if (!Raycast(origin, Vector3.down, distance, gameObject, out RaycastHit hit, true)) return false;
        groundY = hit.point.y;
        return true;
    }

    /// <summary>The nearest hit along a ray that is no trigger and not part of ignore; with
    /// groundOnly, characters and items lying around are passed through too.</summary>
    internal static bool Raycast(Vector3 origin, Vector3 dir, float distance, GameObject ignore, out RaycastHit best, bool groundOnly = false)
    {
        best = default(RaycastHit);
        bool found = false;
        foreach (RaycastHit hit in Physics.RaycastAll(origin, dir, distance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            Collider c = hit.collider;
            if (!c || c.isTrigger) continue;
            if (ignore && c.transform.IsChildOf(ignore.transform)) continue;
            if (found && hit.distance >= best.distance) continue;
            if (groundOnly && (c.GetComponentInParent<Character>() || c.GetComponentInParent<ItemDrop>())) continue;
            best = hit;
            found = true;
        }
        return found;
    }

    /// <summary>Lifts the character back onto the terrain when it has fallen under it.</summary>
    private void UnderWorldCheck(float dt)
    {
        if (!ZoneSystem.instance) return;
        Vector3 pos = transform.position;
        float ground = ZoneSystem.instance.GetGroundHeight(pos);
        if (pos.y >= ground - 1f && pos.y > -1000f) return;
        pos.y = ground + 0.5f;
        transform.position = pos;
        m_currentVel = Vector3.zero;
        m_maxAirAltitude = pos.y;
    }

    private float WaterLevel() => ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : -10000f;

    private bool InSwimDepth(Vector3 pos) => ZoneSystem.instance && pos.y < WaterLevel() - m_swimDepth + 0.05f;

    /// <summary>Jumps, if the feet touched ground within the last 0.2 s.</summary>
    public void Jump()
    {
        if (IsDead() || IsDebugFlying() || IsStaggering() || m_swimming) return;
        if (m_lastGroundTouch > 0.2f) return;
        if (!HaveStamina(m_jumpStaminaUsage)) return;
        UseStamina(m_jumpStaminaUsage);
        m_currentVel.y = m_jumpForce;
        m_onGround = false;
        m_lastGroundTouch = 1f;
        RaiseSkill(Skills.SkillType.Jump, 1f);
    }

    /// <summary>Stops all motion and forgets the fall height (after a teleport).</summary>
    protected void ResetMotion()
    {
        m_currentVel = m_pushVel = Vector3.zero;
        m_maxAirAltitude = transform.position.y;
        m_lastGroundTouch = 0f;
        if (m_body) m_body.velocity = Vector3.zero;
    }

    public void SetMoveDir(Vector3 dir)
    {
        dir.y = 0f;
        m_moveDir = dir.sqrMagnitude > 1f ? dir.normalized : dir;
    }

    public void SetRun(bool run) => m_run = run;
    public void SetWalk(bool walk) => m_walk = walk;

    public void SetLookDir(Vector3 dir)
    {
        if (dir.sqrMagnitude > 1e-6f) m_lookDir = dir.normalized;
    }

    public Vector3 GetLookDir() => m_lookDir;
    public Vector3 GetVelocity() => m_currentVel;
    public bool IsOnGround() => m_onGround;
    public bool IsSwimming() => m_swimming;
    public bool IsRunning() => m_run && m_onGround && !m_crouch && new Vector3(m_currentVel.x, 0f, m_currentVel.z).magnitude > m_speed + 0.1f;
    public Vector3 GetCenterPoint() => transform.position + Vector3.up * 1f;
    internal Vector3 EyePoint() => m_eye ? m_eye.position : transform.position;
    public SEMan GetSEMan() => m_seman;

    protected virtual bool CheckRun(float dt) => true;
    protected virtual void OnSwimming(float dt, bool moving) { }
    public virtual bool IsEncumbered() => false;
    public virtual bool InGodMode() => false;
    public virtual bool InGhostMode() => false;
    public virtual bool IsDebugFlying() => false;
    public virtual bool HaveStamina(float amount = 0f) => true;
    public virtual void UseStamina(float stamina) { }
    public virtual bool HaveEitr(float amount = 0f) => true;
    public virtual void UseEitr(float eitr) { }
    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) { }
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }

    public float GetHealth() => m_currentHealth;
    public float GetMaxHealth() => m_maxHealthValue;

    /// <summary>Sets health (clamped to 0..max); it does not kill by itself (CheckDeath does).</summary>
    public void SetHealth(float health)
    {
        m_currentHealth = Mathf.Clamp(health, 0f, m_maxHealthValue);
    }

    public void SetMaxHealth(float health)
    {
        m_maxHealthValue = Mathf.Max(1f, health);
        if (m_currentHealth > m_maxHealthValue) m_currentHealth = m_maxHealthValue;
    }

    public void Heal(float hp, bool showText = true)
    {
        if (IsDead() || hp <= 0f) return;
        SetHealth(m_currentHealth + hp);
    }

    public bool IsDead() => m_dead;

    /// <summary>Sets the level: max health is m_health times the level, and health is full.</summary>
    public void SetLevel(int level)
    {
        m_level = Mathf.Max(1, level);
        SetMaxHealth(m_health * m_level);
        SetHealth(GetMaxHealth());
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_level, m_level);
    }

    public int GetLevel() => m_level;

    public bool IsTamed() => m_tamed;

    public void SetTamed(bool tamed)
    {
        m_tamed = tamed;
        if (m_nview && m_nview.IsValid()) m_nview.GetZDO().Set("tamed", tamed);
    }

    public bool IsStaggering() => m_staggerTimer > 0f;

    public void Damage(HitData hit)
    {
        if (hit == null) return;
        RPC_Damage(0L, hit);
    }

    /// <summary>The owner's handling of a hit: god mode and PvP, stagger, ApplyDamage, then the hit's push.</summary>
    private void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead() || hit == null || InGodMode()) return;
        Character attacker = hit.GetAttacker();
        if (attacker is Player && this is Player && attacker != this && !hit.m_ignorePVP) return;
        hit = hit.Clone();
        m_lastHit = hit;
        if (hit.m_hitType != HitData.HitType.Fall) ApplyArmor(hit);
        AddStaggerDamage(hit.GetTotalDamage() * hit.m_staggerMultiplier, hit.m_dir);
        BaseAI ai = GetComponent<BaseAI>();
        if (ai && attacker) ai.OnDamaged(attacker);
        ApplyDamage(hit, true, true);
        ApplyPushback(hit);
    }

    /// <summary>The push (as ApplyDamage left it) moves the body along the hit's direction for a moment.</summary>
    private void ApplyPushback(HitData hit)
    {
        if (hit.m_pushForce <= 0f || IsDead()) return;
        Vector3 push = hit.m_dir;
        push.y = 0f;
        m_pushVel += push.normalized * (hit.m_pushForce * 0.05f);
    }

    protected virtual void ApplyArmor(HitData hit) { }

    /// <summary>Lowers health by the hit's damage (creatures also take its non-player part), then checks for death.</summary>
    private void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects)
    {
        if (IsDead()) return;
        float damage = hit.GetTotalDamage();
        if (!(this is Player)) damage += hit.m_damage.m_nonPlayer;
        if (damage <= 0f) return;
        SetHealth(GetHealth() - damage);
        if (showDamageText && this is Player) Message(MessageHud.MessageType.TopLeft, "Took " + damage.ToString("0.#") + " damage");
        CheckDeath();
    }

    private void AddStaggerDamage(float damage, Vector3 forceDirection)
    {
        m_staggerDamage += damage;
        if (m_staggerDamage < GetMaxHealth() * m_staggerDamageFactor) return;
        m_staggerDamage = 0f;
        Stagger(forceDirection);
    }

    /// <summary>Stops the character for a second: no moving, no attacking.</summary>
    private void Stagger(Vector3 forceDirection)
    {
        m_staggerTimer = 1f;
        OnStagger();
    }

    protected virtual void OnStagger() { }

    private void CheckDeath()
    {
        if (IsDead()) return;
        if (GetHealth() <= 0f) OnDeath();
    }

    /// <summary>A creature drops its loot and is removed.</summary>
    protected virtual void OnDeath()
    {
        m_dead = true;
        CharacterDrop drop = GetComponent<CharacterDrop>();
        if (drop) drop.OnDeath();
        ZNetScene.Remove(gameObject);
    }
}
