// Stand-in for the game's Humanoid: a character with an inventory and equipment slots; it uses items, picks things up and attacks with its weapon.
using System.Collections.Generic;
using UnityEngine;

public partial class Humanoid : Character
{
    /// <summary>Items given and equipped when the character first appears (a creature's weapons).</summary>
    public GameObject[] m_defaultItems = new GameObject[0];
    /// <summary>The weapon used with empty hands; a plain fist when not set.</summary>
    public ItemDrop m_unarmedWeapon;
    public int m_inventoryWidth = 8;
    public int m_inventoryHeight = 4;

    protected Inventory m_inventory;
    protected VisEquipment m_visEquipment;
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_helmetItem;
    protected ItemDrop.ItemData m_chestItem;
    protected ItemDrop.ItemData m_legItem;
    protected ItemDrop.ItemData m_shoulderItem;
    protected ItemDrop.ItemData m_utilityItem;
    protected Attack m_currentAttack;
    protected float m_lastAttackTime = -100f;

    /// <summary>Seconds the bow has been drawn; 0 when not drawing.</summary>
    private float m_attackDrawTime;
    private ItemDrop.ItemData m_unarmed;
    private bool m_defaultItemsGiven;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory(m_inventoryWidth, m_inventoryHeight);
        m_visEquipment = GetComponentInChildren<VisEquipment>(true);
        m_unarmed = m_unarmedWeapon ? m_unarmedWeapon.m_itemData.Clone() : DefaultUnarmed();
    }

    protected override void Start()
    {
        base.Start();
        if (m_defaultItemsGiven || !IsOwner()) return;
        m_defaultItemsGiven = true;
        foreach (GameObject prefab in m_defaultItems)
        {
            ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            if (!drop) continue;
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_durability = item.GetMaxDurability();
            if (m_inventory.AddItem(item) && item.IsEquipable()) EquipItem(item, false);
        }
    }

    private static ItemDrop.ItemData DefaultUnarmed()
    {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_name = "Unarmed";
        item.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        item.m_shared.m_skillType = Skills.SkillType.Unarmed;
        item.m_shared.m_damages.m_blunt = 5f;
        item.m_shared.m_attack = new Attack { m_attackStamina = 5f, m_attackRange = 1.5f };
        return item;
    }

    protected override void Update()
    {
        base.Update();
        float dt = Time.deltaTime;
        if (m_currentAttack != null && m_currentAttack.Update(dt)) m_currentAttack = null;
        if (m_attackDrawTime > 0f) m_attackDrawTime += dt;
        if (!IsOwner()) return;
        foreach (ItemDrop.ItemData item in GetEquippedItems())
            if (item.m_shared.m_durabilityDrain > 0f) DrainEquipedItemDurability(item, dt);
    }

    public Inventory GetInventory() => m_inventory;
    public bool IsTeleportable() => m_inventory.IsTeleportable();

    public List<ItemDrop.ItemData> GetEquippedItems()
    {
        var list = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem })
            if (item != null) list.Add(item);
        return list;
    }

    /// <summary>The weapon an attack uses: the right-hand item, else a bow in the left hand, else the fist.</summary>
    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.m_shared.m_attack != null) return m_rightItem;
        if (m_leftItem != null && m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow) return m_leftItem;
        return m_unarmed;
    }

    /// <summary>Puts the item in its slot (freeing what it replaces); false when it cannot be equipped.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return false;
        if (IsItemEquiped(item)) return true;
        if (!item.IsEquipable()) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Tool:
            case ItemDrop.ItemData.ItemType.Torch:
                UnequipItem(m_rightItem, triggerEquipEffects);
                if (m_leftItem != null && m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow) UnequipItem(m_leftItem, triggerEquipEffects);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.Bow:
                UnequipItem(m_rightItem, triggerEquipEffects);
                UnequipItem(m_leftItem, triggerEquipEffects);
                if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow) m_leftItem = item;
                else m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                if (m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon) UnequipItem(m_rightItem, triggerEquipEffects);
                UnequipItem(m_leftItem, triggerEquipEffects);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Helmet: Swap(ref m_helmetItem, item, triggerEquipEffects); break;
            case ItemDrop.ItemData.ItemType.Chest: Swap(ref m_chestItem, item, triggerEquipEffects); break;
            case ItemDrop.ItemData.ItemType.Legs: Swap(ref m_legItem, item, triggerEquipEffects); break;
            case ItemDrop.ItemData.ItemType.Shoulder: Swap(ref m_shoulderItem, item, triggerEquipEffects); break;
            case ItemDrop.ItemData.ItemType.Utility: Swap(ref m_utilityItem, item, triggerEquipEffects); break;
        }
        item.m_equipped = true;
        if (item.m_shared.m_equipStatusEffect) m_seman.AddStatusEffect(item.m_shared.m_equipStatusEffect);
        SetupVisEquipment();
        OnEquipmentChanged();
        return true;
    }

    private void Swap(ref ItemDrop.ItemData slot, ItemDrop.ItemData item, bool triggerEquipEffects)
    {
        UnequipItem(slot, triggerEquipEffects);
        slot = item;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        item.m_equipped = false;
        if (item.m_shared.m_equipStatusEffect) m_seman.RemoveStatusEffect(item.m_shared.m_equipStatusEffect.NameHash());
        SetupVisEquipment();
        OnEquipmentChanged();
    }

    public void UnequipAllItems()
    {
        foreach (ItemDrop.ItemData item in GetEquippedItems()) UnequipItem(item, false);
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && GetEquippedItems().Contains(item);

    protected virtual void OnEquipmentChanged() { }

    /// <summary>Shows the equipped items on the body (one child object per item).</summary>
    private void SetupVisEquipment()
    {
        if (!m_visEquipment) return;
        m_visEquipment.SetRightItem(VisName(m_rightItem));
        m_visEquipment.SetLeftItem(VisName(m_leftItem));
        m_visEquipment.SetHelmetItem(VisName(m_helmetItem));
        m_visEquipment.SetChestItem(VisName(m_chestItem));
        m_visEquipment.SetLegItem(VisName(m_legItem));
        m_visEquipment.SetShoulderItem(VisName(m_shoulderItem));
        m_visEquipment.SetUtilityItem(VisName(m_utilityItem));
    }

    private static string VisName(ItemDrop.ItemData item)
    {
        if (item == null) return "";
        return item.m_dropPrefab ? item.m_dropPrefab.name : item.m_shared.m_name;
    }

    /// <summary>Hotbar or inventory use: food and potions are consumed, gear is equipped or taken off.</summary>
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (item == null || IsDead()) return;
        if (inventory == null) inventory = m_inventory;
        if (!inventory.ContainsItem(item)) return;
        if (item.IsConsumable())
        {
            ConsumeItem(inventory, item);
            return;
        }
        if (!item.IsEquipable()) return;
        if (IsItemEquiped(item)) UnequipItem(item);
        else EquipItem(item);
    }

    protected virtual bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        if (item.m_shared.m_consumeStatusEffect) m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, true);
        inventory.RemoveOneItem(item);
        return true;
    }

    /// <summary>Takes an item lying in the world into the inventory (as much as fits).</summary>
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        ItemDrop drop = go ? go.GetComponent<ItemDrop>() : null;
        if (!drop || IsDead()) return false;
        ZNetView view = drop.GetComponent<ZNetView>();
        if (view && view.IsValid() && !view.IsOwner()) view.ClaimOwnership();
        ItemDrop.ItemData item = drop.m_itemData;
        int before = item.m_stack;
        item.m_pickedUp = true;
        if (m_inventory.AddItem(item))
        {
            ZNetScene.Remove(drop.gameObject);
            Message(MessageHud.MessageType.TopLeft, "Picked up " + item.m_shared.m_name, before);
            return true;
        }
        if (item.m_stack < before)
        {
            drop.SetStack(item.m_stack);
            Message(MessageHud.MessageType.TopLeft, "Picked up " + item.m_shared.m_name, before - item.m_stack);
            return true;
        }
        Message(MessageHud.MessageType.Center, "$inventory_full");
        return false;
    }

    /// <summary>Drops amount of an inventory item at the feet.</summary>
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (inventory == null || item == null || amount <= 0 || !inventory.ContainsItem(item)) return false;
        amount = Mathf.Min(amount, item.m_stack);
        if (IsItemEquiped(item)) UnequipItem(item);
        ItemDrop.DropItem(item, amount, transform.position + transform.forward + Vector3.up * 0.5f, transform.rotation);
        inventory.RemoveItem(item, amount);
        return true;
    }

    /// <summary>Starts an attack with the current weapon; false while attacking, staggered or lacking stamina.</summary>
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (IsDead() || InAttack() || IsStaggering()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon?.m_shared.m_attack == null) return false;
        Attack attack = weapon.m_shared.m_attack.Clone();
        m_currentAttack = attack;
        if (!attack.Start(this, weapon, target))
        {
            m_currentAttack = null;
            return false;
        }
        m_lastAttackTime = Time.time;
        return true;
    }

    public bool InAttack() => m_currentAttack != null;

    protected override void OnStagger()
    {
        m_currentAttack = null;
        m_attackDrawTime = 0f;
    }

    internal void BeginDraw() => m_attackDrawTime = 0.0001f;
    internal void ResetDraw() => m_attackDrawTime = 0f;
    public bool IsDrawingBow() => m_attackDrawTime > 0f;

    /// <summary>How far the bow is drawn, 0..1; 0 when not drawing.</summary>
    public float GetAttackDrawPercentage()
    {
        if (m_attackDrawTime <= 0f) return 0f;
        Attack attack = GetCurrentWeapon()?.m_shared.m_attack;
        float duration = attack != null ? attack.m_drawDurationMin : 1f;
        return duration <= 0f ? 1f : Mathf.Clamp01(m_attackDrawTime / duration);
    }

    /// <summary>Wears an equipped item over time (a burning torch); broken, it is taken off.</summary>
    private void DrainEquipedItemDurability(ItemDrop.ItemData item, float dt)
    {
        if (!item.m_shared.m_useDurability) return;
        item.m_durability = Mathf.Max(0f, item.m_durability - item.m_shared.m_durabilityDrain * dt);
        // A worn-out item is only taken off here; in the game an item that is destroyed when
        // broken, such as a torch, also leaves the inventory, with a message that it broke.
        if (item.m_durability <= 0f) UnequipItem(item);
    }

    protected override void ApplyArmor(HitData hit)
    {
        float armor = GetBodyArmor();
        // Scales every damage type by 50/(50+armor), so 50 armor halves each hit and 150 leaves a
        // quarter. The game lowers each damage type on its own. When the armor is below half that
        // damage, it takes off the armor (40 slash against 10 armor gives 30). Otherwise it gives
        // damage squared over four times the armor (40 against 40 armor gives 10).
        if (armor > 0f) hit.m_damage.Modify(50f / (50f + armor));
    }

    public float GetBodyArmor()
    {
        float armor = 0f;
        foreach (ItemDrop.ItemData item in GetEquippedItems()) armor += item.GetArmor();
        return armor;
    }
}
