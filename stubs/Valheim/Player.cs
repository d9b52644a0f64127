// Stand-in for the game's Player: the body the keys drive (ZInput -> SetControls), with stamina, eitr, foods, knowledge, crafting and building rules, cheats, guardian power, tombstone and respawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The local player reads its keys through ZInput each frame: W/A/S/D walk (Shift runs, Ctrl
/// crouches), Space jumps, Mouse0 attacks (draws a bow while held) or places the selected piece
/// with a build tool (Mouse1 picks the next piece, Mouse2 removes, Z/X turn), E uses what the
/// crosshair points at, 1..8 use the hotbar, F the guardian power.
/// </summary>
public partial class Player : Humanoid
{
    public partial class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    public enum RequirementMode
    {
        CanBuild,
        IsKnown,
        CanAlmostBuild
    }

    public enum PlacementStatus
    {
        Valid,
        Invalid,
        BlockedByPlayer,
        PrivateZone,
        MissingStation,
        NeedsGround
    }

    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public float m_maxPlaceDistance = 8f;
    public float m_maxInteractDistance = 5f;
    public float m_autoPickupRange = 2f;
    public float m_maxCarryWeight = 300f;
    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_baseEitr;
    public float m_healthRegen = 0.5f;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_eitrRegen = 2f;
    public float m_runStaminaDrain = 10f;
    public float m_swimStaminaDrain = 5f;
    public float m_placeDelay = 0.4f;
    public float m_respawnDelay = 5f;
    public float m_guardianPowerCooldown;
    /// <summary>The grave left on death; the host sets it (Container + TombStone).</summary>
    public GameObject m_tombstone;

    private Skills m_skills;
    private float m_stamina;
    private float m_maxStamina;
    private float m_eitr;
    private float m_maxEitr;
    private float m_staminaRegenTimer;
    private float m_eitrRegenTimer;
    private List<Food> m_foods = new List<Food>();
    private HashSet<string> m_knownRecipes = new HashSet<string>();
    private HashSet<string> m_knownMaterial = new HashSet<string>();
    private Dictionary<string, int> m_knownStations = new Dictionary<string, int>();
    private Dictionary<string, string> m_uniqueKeyValues = new Dictionary<string, string>();
    private bool m_godMode;
    private bool m_ghostMode;
    private bool m_debugFly;
    private bool m_noPlacementCost;
    private long m_playerID = 1L;
    private string m_playerName = "Player";
    private StatusEffect m_guardianPower;
    private PieceTable m_buildPieces;
    private int m_selectedPiece;
    private int m_placeRotation;
    private float m_placeRotationDegrees = 22.5f;
    private PlacementStatus m_placementStatus = PlacementStatus.Invalid;
    private Vector3 m_placementPos;
    private Quaternion m_placementRot = Quaternion.identity;
    private float m_lastPlaceTime = -100f;
    private CraftingStation m_currentStation;
    private Character m_riding;
    private float m_respawnTimer;
    private Transform m_attachPoint;
    private Vector3 m_spawnPoint;

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
        // The first player this peer simulates is the one the keys control.
        if (!m_localPlayer && IsOwner()) m_localPlayer = this;
        m_skills = GetComponent<Skills>();
        m_inventory.m_onChanged = OnInventoryChanged;
        m_maxStamina = m_stamina = m_baseStamina;
        m_maxEitr = m_eitr = m_baseEitr;
        SetMaxHealth(m_baseHP);
        SetHealth(m_baseHP);
    }

    protected override void Start()
    {
        base.Start();
        m_spawnPoint = transform.position;
        if (m_localPlayer == this) OnSpawned();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_riding) StopRiding();
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public static List<Player> GetAllPlayers() => s_players;

    /// <summary>Makes this the player the keys control.</summary>
    public void SetLocalPlayer() => m_localPlayer = this;

    /// <summary>The player has appeared in the world (first frame, and after a respawn).</summary>
    public void OnSpawned()
    {
        SetInventorySize();
        UpdateKnownRecipesList();
        UpdateAvailablePiecesList();
    }

    public void SetPlayerID(long playerID, string name)
    {
        m_playerID = playerID;
        m_playerName = name ?? "";
    }

    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;
    public Skills GetSkills() => m_skills;

    public override void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        if (m_skills) m_skills.RaiseSkill(skill, value);
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        // Messages for a player who is not the local one are dropped here; the game sends them
        // over the network to the peer that controls that player.
        if (this == m_localPlayer && MessageHud.instance) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    protected override void Update()
    {
        base.Update();
        float dt = Time.deltaTime;
        if (!IsOwner()) return;
        if (IsDead())
        {
            m_respawnTimer += dt;
            if (m_respawnTimer >= m_respawnDelay) Respawn();
            return;
        }
        UpdateFood(dt, false);
        UpdateStats(dt);
        if (m_guardianPowerCooldown > 0f) m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt);
        if (m_currentStation && Vector3.Distance(m_currentStation.transform.position, transform.position) > 10f) SetCraftingStation(null);
        if (this != m_localPlayer) return;
        bool takeInput = TakeInput();
        PlayerControls(takeInput, dt);
        UpdatePlacement(takeInput, dt);
        AutoPickup(dt);
    }

    protected override void FixedUpdate()
    {
        if (m_attachPoint)
        {
            transform.position = m_attachPoint.position;
            ResetMotion();
            return;
        }
        if (m_riding)
        {
            Sadle saddle = m_riding.GetComponent<Sadle>();
            transform.position = saddle ? saddle.GetAttachPoint() : m_riding.transform.position + Vector3.up * 1.5f;
            ResetMotion();
            return;
        }
        if (GetControlledShip())
        {
            ResetMotion();
            return;
        }
        base.FixedUpdate();
    }

    /// <summary>Whether the player's keys act on the game now (not while dead or in free-fly camera).</summary>
    private bool TakeInput() => !IsDead() && !GameCamera.InFreeFly();

    private void PlayerControls(bool takeInput, float dt)
    {
        Vector3 input = Vector3.zero;
        bool attack = false, attackHold = false, block = false, blockHold = false, jump = false, crouch = false, run = false;
        if (takeInput)
        {
            if (ZInput.GetButton("Forward")) input.z += 1f;
            if (ZInput.GetButton("Backward")) input.z -= 1f;
            if (ZInput.GetButton("Right")) input.x += 1f;
            if (ZInput.GetButton("Left")) input.x -= 1f;
            run = ZInput.GetButton("Run");
            jump = ZInput.GetButtonDown("Jump");
            crouch = ZInput.GetButtonDown("Crouch");
            attack = ZInput.GetButtonDown("Attack");
            attackHold = ZInput.GetButton("Attack");
            block = ZInput.GetButtonDown("Block");
            blockHold = ZInput.GetButton("Block");
            m_flyUp = ZInput.GetButton("Jump");
            m_flyDown = ZInput.GetButton("Crouch");
            if (ZInput.GetButtonDown("Use")) Interact(GetHoverObject(), false, ZInput.GetButton("AltPlace"));
            for (int i = 1; i <= 8; i++)
                if (ZInput.GetButtonDown("Hotbar" + i)) UseHotbarItem(i);
            if (ZInput.GetButtonDown("GP")) StartGuardianPower();
        }
        Vector3 look = m_lookDir;
        look.y = 0f;
        Quaternion yaw = look.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(look.normalized) : Quaternion.identity;
        Vector3 movedir = yaw * (input.sqrMagnitude > 1f ? input.normalized : input);
        SetControls(movedir, attack, attackHold, false, block, blockHold, jump, crouch, run, false);
    }

    /// <summary>The frame's controls: movement (or the mount's), jump, crouch toggle, attacks.</summary>
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun)
    {
        Ship ship = GetControlledShip();
        if (ship)
        {
            SetMoveDir(Vector3.zero);
            if (jump) ship.Interact(this, false, false);
            return;
        }
        if (m_riding)
        {
            m_riding.SetMoveDir(movedir);
            m_riding.SetRun(run);
            m_riding.SetLookDir(m_lookDir);
            if (jump) m_riding.m_jumpRequested = true;
            if (crouch) StopRiding();
            return;
        }
        if (m_attachPoint)
        {
            if (jump || movedir.sqrMagnitude > 0.01f) AttachStop();
            return;
        }
        SetMoveDir(movedir);
        m_run = run;
        if (crouch && !IsDebugFlying()) m_crouch = !m_crouch;
        if (jump)
        {
            m_crouch = false;
            m_jumpRequested = true;
        }
        if (InPlaceMode()) return;
        UpdateAttack(attack, attackHold);
    }

    private void UpdateAttack(bool attack, bool attackHold)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        Attack a = weapon?.m_shared.m_attack;
        if (a == null) return;
        if (a.m_bowDraw)
        {
            if (attackHold && !IsDrawingBow()) Attack.StartDraw(this, weapon);
            else if (!attackHold && IsDrawingBow()) StartAttack(null, false);
            return;
        }
        if (attack || (attackHold && Time.time - m_lastAttackTime >= a.m_attackDuration + 0.1f)) StartAttack(null, false);
    }

    protected override bool CheckRun(float dt)
    {
        if (!HaveStamina()) return false;
        UseStamina(m_runStaminaDrain * dt);
        RaiseSkill(Skills.SkillType.Run, dt * 0.1f);
        return true;
    }

    protected override void OnSwimming(float dt, bool moving)
    {
        if (!moving) return;
        RaiseSkill(Skills.SkillType.Swim, dt * 0.1f);
        if (HaveStamina()) UseStamina(m_swimStaminaDrain * dt);
        else Damage(new HitData { m_hitType = HitData.HitType.Drowning, m_damage = new HitData.DamageTypes { m_damage = 5f * dt } });
    }

    public override bool IsEncumbered() => m_inventory.GetTotalWeight() > GetMaxCarryWeight();

    /// <summary>
    /// A fixed weight; in the game status effects raise it, such as the strength belt that adds
    /// 150.
    /// </summary>
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    // ---- Stamina and eitr ----

    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;

    public void AddStamina(float v) => m_stamina = Mathf.Clamp(m_stamina + v, 0f, m_maxStamina);

    public void AddEitr(float v) => m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr);

    public override void UseStamina(float v)
    {
        if (v <= 0f) return;
        // Always applied locally; the game runs this directly only on the owner and otherwise
        // sends it as an RPC to the peer that owns the player.
        RPC_UseStamina(0L, v);
    }

    private void RPC_UseStamina(long sender, float v)
    {
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    public override bool HaveStamina(float amount = 0f) => m_stamina > amount;

    public override void UseEitr(float v)
    {
        if (v <= 0f) return;
        RPC_UseEitr(0L, v);
    }

    private void RPC_UseEitr(long sender, float v)
    {
        m_eitr = Mathf.Max(0f, m_eitr - v);
        m_eitrRegenTimer = m_staminaRegenDelay;
    }

    public override bool HaveEitr(float amount = 0f) => m_eitr > amount;

    /// <summary>Health, stamina (after a pause since the last use) and eitr come back slowly.</summary>
    private void UpdateStats(float dt)
    {
        // Health here regrows continuously at a fixed rate; in the game it comes back in steps
        // every ten seconds, by an amount taken from the active foods' regeneration.
        if (GetHealth() < GetMaxHealth()) Heal(m_healthRegen * m_seman.HealthRegenMultiplier() * dt, false);
        m_staminaRegenTimer -= dt;
        if (m_staminaRegenTimer <= 0f) AddStamina(m_staminaRegen * m_seman.StaminaRegenMultiplier() * dt);
        m_eitrRegenTimer -= dt;
        if (m_eitrRegenTimer <= 0f) AddEitr(m_eitrRegen * dt);
    }

    // ---- Food ----

    public List<Food> GetFoods() => m_foods;

    /// <summary>A food can be eaten when fewer than three are active, or when the same food is at
    /// least half burnt out.</summary>
    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        if (item?.m_shared == null) return false;
        ItemDrop.ItemData.SharedData s = item.m_shared;
        if (s.m_food <= 0f && s.m_foodStamina <= 0f && s.m_foodEitr <= 0f) return false;
        foreach (Food food in m_foods)
        {
            if (food.m_item == null || food.m_item.m_shared.m_name != s.m_name) continue;
            if (food.m_time <= s.m_foodBurnTime * 0.5f) return true;
            if (showMessages) Message(MessageHud.MessageType.Center, "$msg_nomore " + s.m_name);
            return false;
        }
        if (m_foods.Count < 3) return true;
        if (showMessages) Message(MessageHud.MessageType.Center, "$msg_full");
        return false;
    }

    /// <summary>Eats the item (ConsumeItem then takes one of it from the inventory); false when it cannot be eaten now.</summary>
    public bool EatFood(ItemDrop.ItemData item)
    {
        if (!CanEat(item, true)) return false;
        ItemDrop.ItemData.SharedData s = item.m_shared;
        Food food = m_foods.Find(f => f.m_item != null && f.m_item.m_shared.m_name == s.m_name);
        if (food == null)
        {
            food = new Food();
            m_foods.Add(food);
        }
        food.m_name = item.m_dropPrefab ? item.m_dropPrefab.name : s.m_name;
        food.m_item = item;
        food.m_time = s.m_foodBurnTime;
        food.m_health = s.m_food;
        food.m_stamina = s.m_foodStamina;
        food.m_eitr = s.m_foodEitr;
        if (s.m_consumeStatusEffect) m_seman.AddStatusEffect(s.m_consumeStatusEffect, true);
        UpdateFood(0f, true);
        Message(MessageHud.MessageType.TopLeft, "Ate " + s.m_name);
        return true;
    }

    /// <summary>Burns the foods down by dt, drops the finished ones, and sets max health, stamina
    /// and eitr to the base values plus the active foods'.</summary>
    private void UpdateFood(float dt, bool forceUpdate)
    {
        for (int i = m_foods.Count - 1; i >= 0; i--)
        {
            m_foods[i].m_time -= dt;
            if (m_foods[i].m_time <= 0f) m_foods.RemoveAt(i);
        }
        float health = m_baseHP, stamina = m_baseStamina, eitr = m_baseEitr;
        foreach (Food food in m_foods)
        {
            // Each food adds its full values until it runs out; in the game a food's health,
            // stamina and eitr shrink as its time burns down.
            health += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
        SetMaxHealth(health);
        m_maxStamina = stamina;
        m_maxEitr = eitr;
        m_stamina = Mathf.Min(m_stamina, m_maxStamina);
        m_eitr = Mathf.Min(m_eitr, m_maxEitr);
    }

    protected override bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        if (item.m_shared.m_food <= 0f && item.m_shared.m_foodStamina <= 0f && item.m_shared.m_foodEitr <= 0f) return base.ConsumeItem(inventory, item);
        if (!EatFood(item)) return false;
        inventory.RemoveOneItem(item);
        return true;
    }

    // ---- Cheats ----

    public override bool InGodMode() => m_godMode;
    public void SetGodMode(bool godMode) => MarkCheated(m_godMode = godMode);
    public override bool InGhostMode() => m_ghostMode;
    public void SetGhostMode(bool ghostmode) => MarkCheated(m_ghostMode = ghostmode);
    public override bool IsDebugFlying() => m_debugFly;

    public void ToggleDebugFly()
    {
        MarkCheated(m_debugFly = !m_debugFly);
        ResetMotion();
    }

    public bool NoCostCheat() => m_noPlacementCost;

    /// <summary>A cheat turned on marks the character with the unique key "cheated", kept until removed.</summary>
    private void MarkCheated(bool on)
    {
        if (on) AddUniqueKeyValue("cheated", "1");
    }

    public bool PlacementCostDisabled => m_noPlacementCost;

    public void SetNoPlacementCost(bool value)
    {
        if (m_noPlacementCost == value) return;
        MarkCheated(m_noPlacementCost = value);
        UpdateAvailablePiecesList();
    }

    // ---- Guardian power ----

    public string GetGuardianPowerName() => m_guardianPower ? m_guardianPower.name : "";

    public void SetGuardianPower(string name)
    {
        m_guardianPower = string.IsNullOrEmpty(name) || !ObjectDB.instance ? null : ObjectDB.instance.GetStatusEffect(name.GetStableHashCode());
    }

    /// <summary>Uses the equipped power: its effect starts and the cooldown begins.</summary>
    public bool StartGuardianPower()
    {
        if (!m_guardianPower || IsDead()) return false;
        if (m_guardianPowerCooldown > 0f)
        {
            Message(MessageHud.MessageType.Center, "$msg_powernotready");
            return false;
        }
        m_seman.AddStatusEffect(m_guardianPower, true);
        m_guardianPowerCooldown = m_guardianPower.m_cooldown;
        return true;
    }

    // ---- Unique keys ----

    public bool TryGetUniqueKeyValue(string key, out string value) => m_uniqueKeyValues.TryGetValue(key, out value);

    public bool HaveUniqueKey(string key) => m_uniqueKeyValues.ContainsKey(key);

    /// <summary>Stores a key; "invrows" (inventory rows) resizes the inventory at once.</summary>
    public void AddUniqueKeyValue(string key, string value)
    {
        if (string.IsNullOrEmpty(key)) return;
        m_uniqueKeyValues[key] = value ?? "";
        if (key == "invrows") SetInventorySize();
    }

    public void RemoveUniqueKeyValue(string key) => m_uniqueKeyValues.Remove(key);

    /// <summary>Grows the inventory to the rows the "invrows" key asks for (never shrinks it) and
    /// tells the inventory window.</summary>
    public void SetInventorySize()
    {
        if (TryGetUniqueKeyValue("invrows", out string value) && int.TryParse(value, out int rows) && rows > m_inventory.GetHeight())
            m_inventory.SetHeight(rows);
        if (InventoryGui.instance) InventoryGui.instance.SetInventorySize(m_inventory.GetHeight());
    }

    /// <summary>Drops the items that lie outside the grid (after it shrank).</summary>
    public void DropInvalidItems()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToArray())
            if (!m_inventory.InGrid(item.m_gridPos)) DropItem(m_inventory, item, item.m_stack);
    }

    // ---- Teleport, death, tombstone ----

    /// <summary>Moves the player there at once; false while dead.</summary>
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (IsDead()) return false;
        if (m_riding) StopRiding();
        m_attachPoint = null;
        Ship ship = GetControlledShip();
        if (ship) ship.Interact(this, false, false);
        // The move is immediate and distantTeleport is ignored; the game only sets a target, then
        // over the next frames waits for the area to load (with a fade for a distant teleport)
        // before moving the player.
        transform.position = pos;
        transform.rotation = rot;
        SetLookDir(rot * Vector3.forward);
        ResetMotion();
        return true;
    }

    protected override void OnDeath()
    {
        m_dead = true;
        if (m_riding) StopRiding();
        if (m_skills) m_skills.OnDeath();
        CreateTombStone();
        m_foods.Clear();
        UpdateFood(0f, true);
        m_seman.RemoveAllStatusEffects(true);
        if (this == m_localPlayer && Minimap.instance) Minimap.instance.AddPin(transform.position, Minimap.PinType.Death, "$hud_death", true, false, m_playerID);
        m_respawnTimer = 0f;
        Message(MessageHud.MessageType.Center, "You died");
    }

    /// <summary>Leaves a grave holding all the player's items: the inventory is saved and the
    /// grave's container loads it, as the items travel to the grave's owner over the network.</summary>
    private void CreateTombStone()
    {
        if (m_inventory.NrOfItems() == 0 || !m_tombstone) return;
        UnequipAllItems();
        GameObject grave = Instantiate(m_tombstone, GetCenterPoint(), transform.rotation);
        Container container = grave.GetComponent<Container>();
        if (!container || container.GetInventory() == null)
        {
            Destroy(grave);
            return;
        }
        var pkg = new ZPackage();
        m_inventory.Save(pkg);
        container.GetInventory().Load(new ZPackage(pkg.GetArray()));
        // Items of a kind ObjectDB does not know cannot travel and stay with the player.
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToArray())
            if (item.m_dropPrefab) m_inventory.RemoveItem(item);
        TombStone tombStone = grave.GetComponent<TombStone>();
        if (tombStone) tombStone.Setup(m_playerName, m_playerID);
    }

    /// <summary>Back to life at the spawn point with full health and stamina.</summary>
    private void Respawn()
    {
        m_dead = false;
        m_respawnTimer = 0f;
        // The same object comes back to life where it first appeared; the game instead removes the
        // dead player and spawns a new one at the bed or the world's start point.
        transform.position = m_spawnPoint;
        ResetMotion();
        SetHealth(GetMaxHealth());
        m_stamina = m_maxStamina;
        m_eitr = m_maxEitr;
        OnSpawned();
    }

    // ---- Knowledge ----

    public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);

    private void OnInventoryChanged()
    {
        bool learned = false;
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
            learned |= m_knownMaterial.Add(item.m_shared.m_name);
        if (learned) UpdateKnownRecipesList();
    }

    /// <summary>Learns every recipe and piece whose materials are all known.</summary>
    public void UpdateKnownRecipesList()
    {
        bool learned = false;
        if (ObjectDB.instance)
            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            {
                if (!recipe || !recipe.m_enabled || !recipe.m_item) continue;
                string name = recipe.m_item.m_itemData.m_shared.m_name;
                if (m_knownRecipes.Contains(name) || !HaveRequirements(recipe, true, 1)) continue;
                m_knownRecipes.Add(name);
                learned = true;
            }
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            PieceTable table = item.m_shared.m_buildPieces;
            if (!table) continue;
            foreach (GameObject prefab in table.m_pieces)
            {
                Piece piece = prefab ? prefab.GetComponent<Piece>() : null;
                if (!piece || m_knownRecipes.Contains(piece.m_name) || !HaveRequirements(piece, RequirementMode.IsKnown)) continue;
                m_knownRecipes.Add(piece.m_name);
                if (piece.m_craftingStation && !m_knownStations.ContainsKey(piece.m_craftingStation.m_name)) m_knownStations[piece.m_craftingStation.m_name] = 1;
                learned = true;
            }
        }
        if (learned) UpdateAvailablePiecesList();
    }

    private void UpdateAvailablePiecesList()
    {
        if (!m_buildPieces) return;
        m_buildPieces.UpdateAvailable(m_knownRecipes, this, false, m_noPlacementCost);
        int count = m_buildPieces.GetAvailablePieces().Count;
        m_selectedPiece = count == 0 ? 0 : Mathf.Clamp(m_selectedPiece, 0, count - 1);
    }

    /// <summary>The recipes craftable here: known ones (all of them with the no-cost cheat) whose
    /// station is the current one.</summary>
    public void GetAvailableRecipes(List<Recipe> available)
    {
        available.Clear();
        if (!ObjectDB.instance) return;
        bool noCost = NoCostCheat();
        CraftingStation station = GetCurrentCraftingStation();
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (!recipe || !recipe.m_enabled || !recipe.m_item) continue;
            if (!noCost && !IsRecipeKnown(recipe.m_item.m_itemData.m_shared.m_name)) continue;
            if (recipe.m_craftingStation && (!station || station.m_name != recipe.m_craftingStation.m_name)) continue;
            available.Add(recipe);
        }
    }

    // ---- Requirements ----

    /// <summary>CanBuild: the materials are at hand (or the no-cost cheat is on); IsKnown: every
    /// material is known; CanAlmostBuild: some material is known.</summary>
    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (!piece) return false;
        if (mode == RequirementMode.CanBuild && NoCostCheat()) return true;
        bool any = false;
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req?.m_resItem == null) continue;
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            switch (mode)
            {
                case RequirementMode.CanBuild:
                    if (m_inventory.CountItems(name) < req.m_amount) return false;
                    break;
                case RequirementMode.IsKnown:
                    if (!m_knownMaterial.Contains(name)) return false;
                    break;
                default:
                    if (m_knownMaterial.Contains(name)) any = true;
                    break;
            }
        }
        if (mode == RequirementMode.CanBuild && piece.m_craftingStation && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position)) return false;
        return mode != RequirementMode.CanAlmostBuild || any;
    }

    /// <summary>discover: every material is known. Otherwise the right station (at a high enough
    /// level) is in use and the materials for amount crafts are at hand.</summary>
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        if (!recipe) return false;
        if (discover) return HaveRequirementItems(recipe, true, qualityLevel, amount);
        if (NoCostCheat()) return true;
        if (recipe.m_craftingStation)
        {
            CraftingStation station = GetCurrentCraftingStation();
            if (!station || station.m_name != recipe.m_craftingStation.m_name || station.GetLevel() < recipe.GetRequiredStationLevel(qualityLevel)) return false;
        }
        return HaveRequirementItems(recipe, false, qualityLevel, amount);
    }

    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount)
    {
        CraftingStation station = GetCurrentCraftingStation();
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req?.m_resItem == null) continue;
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            bool have;
            if (discover)
            {
                if (req.m_upgraderResource) continue;
                have = m_knownMaterial.Contains(name);
            }
            else
            {
                if (!IncludeRequirement(req, station)) continue;
                int need = req.GetAmount(qualityLevel) * Math.Max(1, amount);
                if (need <= 0) continue;
                have = m_inventory.CountItems(name) >= need;
            }
            if (piece.m_requireOnlyOneIngredient)
            {
                if (have) return true;
                continue;
            }
            if (!have) return false;
        }
        return !piece.m_requireOnlyOneIngredient;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        if (requirements == null) return;
        CraftingStation station = GetCurrentCraftingStation();
        foreach (Piece.Requirement req in requirements)
        {
            if (req?.m_resItem == null || !IncludeRequirement(req, station)) continue;
            int amount = req.GetAmount(qualityLevel) * Math.Max(1, multiplier);
            if (amount > 0) m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality);
        }
    }

    /// <summary>Upgrader resources count only at an upgrader station, the others only elsewhere.</summary>
    private static bool IncludeRequirement(Piece.Requirement req, CraftingStation station)
    {
        return station ? station.m_upgrader == req.m_upgraderResource : !req.m_upgraderResource;
    }

    public CraftingStation GetCurrentCraftingStation() => m_currentStation ? m_currentStation : null;

    public void SetCraftingStation(CraftingStation station)
    {
        m_currentStation = station;
        if (station && !m_knownStations.ContainsKey(station.m_name)) m_knownStations[station.m_name] = station.GetLevel();
    }

    // ---- Building ----

    public bool InPlaceMode() => m_buildPieces;

    protected override void OnEquipmentChanged()
    {
        PieceTable table = m_rightItem?.m_shared.m_buildPieces;
        if (table == m_buildPieces) return;
        m_buildPieces = table;
        m_selectedPiece = 0;
        UpdateAvailablePiecesList();
    }

    public Piece GetSelectedPiece()
    {
        if (!m_buildPieces) return null;
        List<Piece> pieces = m_buildPieces.GetAvailablePieces();
        return pieces.Count == 0 ? null : pieces[Mathf.Clamp(m_selectedPiece, 0, pieces.Count - 1)];
    }

    /// <summary>Chooses an available piece of the build tool; false when it is not available.</summary>
    public bool SetSelectedPiece(Piece piece)
    {
        if (!m_buildPieces) return false;
        int index = m_buildPieces.GetAvailablePieces().IndexOf(piece);
        if (index < 0) return false;
        m_selectedPiece = index;
        return true;
    }

    /// <summary>In place mode: aims the ghost, turns it (RotateLeft/RotateRight), cycles the piece
    /// (Block), removes (Remove) and places (Attack) when the spot is valid and the cost is met.</summary>
    private void UpdatePlacement(bool takeInput, float dt)
    {
        if (!InPlaceMode() || IsDead()) return;
        if (takeInput)
        {
            if (ZInput.GetButtonDown("RotateLeft")) m_placeRotation--;
            if (ZInput.GetButtonDown("RotateRight")) m_placeRotation++;
            if (ZInput.GetButtonDown("Block"))
            {
                UpdateAvailablePiecesList();
                int count = m_buildPieces.GetAvailablePieces().Count;
                m_selectedPiece = count == 0 ? 0 : (m_selectedPiece + 1) % count;
            }
        }
        UpdatePlacementGhost(false);
        if (!takeInput) return;
        if (ZInput.GetButtonDown("Remove"))
        {
            if (!RemovePiece()) Message(MessageHud.MessageType.Center, "$msg_cantremovenow");
            return;
        }
        if (!ZInput.GetButtonDown("Attack") || Time.time - m_lastPlaceTime < m_placeDelay) return;
        Piece piece = GetSelectedPiece();
        if (!piece) return;
        if (piece.m_repairPiece)
        {
            Repair(m_rightItem, piece);
            m_lastPlaceTime = Time.time;
            return;
        }
        if (m_placementStatus != PlacementStatus.Valid)
        {
            Message(MessageHud.MessageType.Center, "$msg_invalidplacement " + m_placementStatus);
            return;
        }
        if (!HaveRequirements(piece, RequirementMode.CanBuild))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return;
        }
        if (PlacePiece(piece, m_placementPos, m_placementRot)) m_lastPlaceTime = Time.time;
    }

    /// <summary>Finds where the selected piece would go: the surface under the crosshair within
    /// m_maxPlaceDistance, turned by the rotation steps, and whether it may be placed there.</summary>
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        Piece piece = GetSelectedPiece();
        if (!piece || !AimAt(m_maxPlaceDistance, out RaycastHit hit) || Vector3.Distance(EyePoint(), hit.point) > m_maxPlaceDistance)
        {
            m_placementStatus = PlacementStatus.Invalid;
            return;
        }
        m_placementPos = hit.point;
        m_placementRot = Quaternion.Euler(0f, m_placeRotation * m_placeRotationDegrees, 0f);
        m_placementStatus = PlacementStatus.Valid;
        if (piece.m_groundOnly && !hit.collider.GetComponentInParent<Heightmap>()) m_placementStatus = PlacementStatus.NeedsGround;
        else if (piece.m_craftingStation && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, m_placementPos)) m_placementStatus = PlacementStatus.MissingStation;
        else if (!PrivateArea.CheckAccess(m_placementPos, 0f, flashGuardStone, false)) m_placementStatus = PlacementStatus.PrivateZone;
        else
        {
            foreach (Player p in s_players)
            {
                Vector3 d = p.transform.position - m_placementPos;
                if (p.IsDead() || new Vector3(d.x, 0f, d.z).magnitude > 0.8f || Mathf.Abs(d.y) > 1.8f) continue;
                m_placementStatus = PlacementStatus.BlockedByPlayer;
                break;
            }
        }
    }

    private bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot)
    {
        if (!piece) return false;
        GameObject go = Instantiate(piece.gameObject, pos, rot);
        Piece placed = go.GetComponent<Piece>();
        if (placed) placed.SetCreator(m_playerID);
        // Costs only materials here; in the game placing with a build tool also uses stamina and
        // wears the tool's durability.
        if (!NoCostCheat()) ConsumeResources(piece.m_resources, 1, -1, 1);
        Message(MessageHud.MessageType.TopLeft, "Placed " + piece.m_name);
        return true;
    }

    /// <summary>Restores the health of the damaged piece under the crosshair within reach.</summary>
    private void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        if (!AimAt(m_maxPlaceDistance, out RaycastHit hit)) return;
        Piece piece = hit.collider.GetComponentInParent<Piece>();
        WearNTear wear = piece ? piece.GetComponent<WearNTear>() : null;
        if (!wear || !PrivateArea.CheckAccess(piece.transform.position, 0f, true, false)) return;
        Message(MessageHud.MessageType.TopLeft, wear.Repair() ? "Repaired " + piece.m_name : "$msg_doesnotneedrepair");
    }

    /// <summary>Removes the piece under the crosshair (its materials drop); false when nothing removable is there.</summary>
    private bool RemovePiece()
    {
        if (!m_buildPieces || !m_buildPieces.m_canRemovePieces || !AimAt(m_maxPlaceDistance, out RaycastHit hit)) return false;
        Piece piece = hit.collider.GetComponentInParent<Piece>();
        if (!piece || !piece.m_canBeRemoved || !PrivateArea.CheckAccess(piece.transform.position, 0f, true, false)) return false;
        WearNTear wear = piece.GetComponent<WearNTear>();
        if (wear) wear.Remove();
        else
        {
            piece.DropResources();
            ZNetScene.Remove(piece.gameObject);
        }
        return true;
    }

    // ---- Using things ----

    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(m_inventory, item, false);
    }

    public GameObject GetHoverObject() => AimAt(m_maxInteractDistance, out RaycastHit hit) ? hit.collider.gameObject : null;

    /// <summary>What the crosshair points at within range metres of the eye.</summary>
    private bool AimAt(float range, out RaycastHit hit)
    {
        hit = default(RaycastHit);
        Transform view = Attack.ViewTransform();
        return view && Raycast(view.position, view.forward, range + Vector3.Distance(view.position, EyePoint()), gameObject, out hit);
    }

    /// <summary>Uses an object: a crafting station becomes the current one and opens the crafting
    /// window; then the first component (from the object up) with Interact(Humanoid, bool, bool)
    /// handles it, a tombstone first.</summary>
    public bool Interact(GameObject go, bool hold, bool alt)
    {
        if (!go || IsDead()) return false;
        CraftingStation station = go.GetComponentInParent<CraftingStation>();
        if (station && station.CheckUsable(this, true))
        {
            SetCraftingStation(station);
            if (InventoryGui.instance) InventoryGui.instance.Show(null);
        }
        TombStone tomb = go.GetComponentInParent<TombStone>();
        if (tomb) return tomb.Interact(this, hold, alt);
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            foreach (MonoBehaviour behaviour in t.GetComponents<MonoBehaviour>())
            {
                // Finds the handler by reflection: any public Interact(Humanoid, bool, bool) that
                // returns bool. The game instead looks for a component that implements its
                // Interactable interface.
                MethodInfo interact = behaviour.GetType().GetMethod("Interact", BindingFlags.Instance | BindingFlags.Public, null,
                    new[] { typeof(Humanoid), typeof(bool), typeof(bool) }, null);
                if (interact == null || interact.ReturnType != typeof(bool)) continue;
                return (bool)interact.Invoke(behaviour, new object[] { this, hold, alt });
            }
        }
        return false;
    }

    /// <summary>Picks up items lying within m_autoPickupRange (not in the first second after they appear).</summary>
    private void AutoPickup(float dt)
    {
        Vector3 center = transform.position + Vector3.up;
        foreach (ItemDrop drop in ItemDrop.s_instances.ToArray())
        {
            if (!drop || !drop.m_autoPickup || drop.GetTimeSinceSpawned() < 1f) continue;
            if (Vector3.Distance(drop.transform.position, center) > m_autoPickupRange) continue;
            if (!m_inventory.CanAddItem(drop.m_itemData, 1)) continue;
            // An item in range is taken at once; in the game it is first pulled toward the player
            // and taken when it comes close.
            Pickup(drop.gameObject);
        }
    }

    // ---- Sitting, ships and mounts ----

    /// <summary>Sits (or stands) at a point, which the player then follows; moving or jumping gets up.</summary>
    public void AttachStart(Transform attachPoint)
    {
        if (!attachPoint || IsDead()) return;
        if (m_riding) StopRiding();
        m_attachPoint = attachPoint;
        SetMoveDir(Vector3.zero);
        transform.position = attachPoint.position;
        ResetMotion();
    }

    public void AttachStop()
    {
        m_attachPoint = null;
        ResetMotion();
    }

    public bool IsAttached() => m_attachPoint;

    public Ship GetControlledShip() => Ship.GetShipControlledBy(this);

    public Character GetRidingCreature() => m_riding ? m_riding : null;

    /// <summary>Mounts a creature: from now the movement keys drive it.</summary>
    public bool StartRiding(Character mount)
    {
        if (!mount || mount == this || mount.IsDead() || IsDead()) return false;
        if (m_riding) StopRiding();
        m_riding = mount;
        mount.m_rider = this;
        SetMoveDir(Vector3.zero);
        return true;
    }

    public void StopRiding()
    {
        if (m_riding)
        {
            m_riding.SetMoveDir(Vector3.zero);
            m_riding.m_rider = null;
            transform.position = m_riding.transform.position + m_riding.transform.right * 1.5f;
        }
        m_riding = null;
        ResetMotion();
    }
}
