// Stand-in for the game's ItemDrop: an item lying in the world. Its ItemData (stack, quality, durability, crafter, custom data) is kept in the object's ZDO; Use picks it up, and on spawn it merges with like items lying close by.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour
{
    [Serializable]
    public partial class ItemData
    {
        public enum ItemType
        {
            None,
            Material,
            Consumable,
            OneHandedWeapon,
            TwoHandedWeapon,
            Bow,
            Shield,
            Helmet,
            Chest,
            Legs,
            Shoulder,
            Utility,
            Tool,
            Torch,
            Ammo,
            Trophy,
            Misc
        }

        /// <summary>What all items of one kind share. Not copied per item: every item of a kind
        /// refers to its prefab's one instance.</summary>
        public partial class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public bool m_teleportable = true;

            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            /// <summary>Seconds a food lasts once eaten.</summary>
            public float m_foodBurnTime;
            public StatusEffect m_consumeStatusEffect;
            public StatusEffect m_equipStatusEffect;

            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            /// <summary>Durability one use (an attack) costs.</summary>
            public float m_useDurabilityDrain = 1f;
            /// <summary>Durability lost per second while equipped (torches).</summary>
            public float m_durabilityDrain;

            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 20f;
            public float m_backstabBonus = 3f;
            public float m_armor;
            public float m_armorPerLevel;
            public float m_blockPower;
            public float m_blockPowerPerLevel;
            public Attack m_attack = new Attack();
            /// <summary>Ammo kind a bow shoots, or the kind an ammo item is.</summary>
            public string m_ammoType = "";

            /// <summary>The pieces a build tool places.</summary>
            public PieceTable m_buildPieces;

            /// <summary>As an upgrader resource: chance (0..1) an upgrade succeeds, and that a failed one breaks the item.</summary>
            public float m_upgradeChance = 1f;
            public float m_breakChance;
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public SharedData m_shared = new SharedData();
        public long m_crafterID;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        /// <summary>The world level the item was made at.</summary>
        public int m_worldLevel;
        public bool m_pickedUp;
        public bool m_cheated;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;

        /// <summary>A separate item of the same kind; custom data is copied, the shared data is not.</summary>
        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData ?? new Dictionary<string, string>());
            copy.m_equipped = false;
            return copy;
        }

        /// <summary>Same kind and variant, so the two may share a stack.</summary>
        public bool IsSameType(ItemData other)
        {
            return other != null && other.m_shared != null && m_shared != null && m_shared.m_name == other.m_shared.m_name && m_variant == other.m_variant;
        }

        /// <summary>Weapons, shields, armour, tools and torches: the types OneHandedWeapon..Torch.</summary>
        public bool IsEquipable() => m_shared.m_itemType >= ItemType.OneHandedWeapon && m_shared.m_itemType <= ItemType.Torch;

        public bool IsConsumable() => m_shared.m_food > 0f || m_shared.m_foodStamina > 0f || m_shared.m_foodEitr > 0f
            || m_shared.m_itemType == ItemType.Consumable;

        public float GetMaxDurability() => GetMaxDurability(m_quality);

        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;

        public HitData.DamageTypes GetDamage() => GetDamage(m_quality);

        public HitData.DamageTypes GetDamage(int quality)
        {
            HitData.DamageTypes damage = m_shared.m_damages;
            damage.Add(m_shared.m_damagesPerLevel, Mathf.Max(0, quality - 1));
            return damage;
        }

        public float GetArmor() => m_shared.m_armor + Mathf.Max(0, m_quality - 1) * m_shared.m_armorPerLevel;

        public float GetBlockPower() => m_shared.m_blockPower + Mathf.Max(0, m_quality - 1) * m_shared.m_blockPowerPerLevel;

        public float GetWeight() => m_shared.m_weight * m_stack;

        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0) return null;
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        /// <summary>Writes everything but the kind (the inventory writes the prefab name before it).</summary>
        public static void Save(ZPackage pkg, ItemData itemData)
        {
            pkg.Write(itemData.m_stack);
            pkg.Write(itemData.m_durability);
            pkg.Write(itemData.m_gridPos);
            pkg.Write(itemData.m_equipped);
            pkg.Write(itemData.m_quality);
            pkg.Write(itemData.m_variant);
            pkg.Write(itemData.m_crafterID);
            pkg.Write(itemData.m_crafterName);
            pkg.Write(itemData.m_worldLevel);
            pkg.Write(itemData.m_pickedUp);
            var data = itemData.m_customData ?? new Dictionary<string, string>();
            pkg.Write(data.Count);
            foreach (var pair in data)
            {
                pkg.Write(pair.Key);
                pkg.Write(pair.Value);
            }
        }

        /// <summary>Reads what Save wrote into itemData.</summary>
        public static void Load(ZPackage pkg, ItemData itemData, Version.Item version)
        {
            itemData.m_stack = pkg.ReadInt();
            itemData.m_durability = pkg.ReadSingle();
            itemData.m_gridPos = pkg.ReadVector2i();
            itemData.m_equipped = pkg.ReadBool();
            itemData.m_quality = pkg.ReadInt();
            itemData.m_variant = pkg.ReadInt();
            itemData.m_crafterID = pkg.ReadLong();
            itemData.m_crafterName = pkg.ReadString();
            itemData.m_worldLevel = pkg.ReadInt();
            itemData.m_pickedUp = pkg.ReadBool();
            int count = pkg.ReadInt();
            itemData.m_customData = new Dictionary<string, string>();
            for (int i = 0; i < count; i++)
            {
                string key = pkg.ReadString();
                itemData.m_customData[key] = pkg.ReadString();
            }
        }
    }

    internal static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();
    /// <summary>Walking over it picks it up.</summary>
    public bool m_autoPickup = true;

    private ZNetView m_nview;
    private float m_spawnTime;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_spawnTime = Time.time;
        s_instances.Add(this);
        if (m_itemData.m_customData == null) m_itemData.m_customData = new Dictionary<string, string>();
        // The item is of its prefab's kind: it shares that prefab's SharedData.
        GameObject prefab = FindPrefab(Utils.GetPrefabName(gameObject));
        ItemDrop source = prefab ? prefab.GetComponent<ItemDrop>() : null;
        if (source && source != this)
        {
            m_itemData.m_shared = source.m_itemData.m_shared;
            m_itemData.m_dropPrefab = prefab;
        }
    }

    /// <summary>A spawned item takes its data from its ZDO when that holds one, else writes it
    /// there; then it merges with like items nearby.</summary>
    private void Start()
    {
        if (m_nview && m_nview.IsValid())
        {
            ZDO zdo = m_nview.GetZDO();
            if (zdo.GetInt("stack", 0) > 0) LoadFromZDO(m_itemData, zdo);
            else Save();
        }
        if (IsOwner()) AutoStackItems();
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    private static GameObject FindPrefab(string name)
    {
        GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null;
        if (!prefab && ZNetScene.instance) prefab = ZNetScene.instance.GetPrefab(name);
        return prefab;
    }

    private bool IsOwner() => !m_nview || (m_nview.IsValid() && m_nview.IsOwner());

    private void Save()
    {
        if (!m_nview || !m_nview.IsValid()) return;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set("stack", m_itemData.m_stack);
        zdo.Set("durability", m_itemData.m_durability);
        zdo.Set("quality", m_itemData.m_quality);
        zdo.Set("variant", m_itemData.m_variant);
        zdo.Set("crafterID", m_itemData.m_crafterID);
        zdo.Set("crafterName", m_itemData.m_crafterName ?? "");
        zdo.Set("worldLevel", m_itemData.m_worldLevel);
        zdo.Set("pickedUp", m_itemData.m_pickedUp);
        zdo.Set("cheated", m_itemData.m_cheated);
        var data = m_itemData.m_customData ?? new Dictionary<string, string>();
        zdo.Set("dataCount", data.Count);
        int i = 0;
        foreach (var pair in data)
        {
            zdo.Set("dataKey" + i, pair.Key);
            zdo.Set("dataValue" + i, pair.Value ?? "");
            i++;
        }
    }

    /// <summary>Reads the item data Save wrote into itemData.</summary>
    public static void LoadFromZDO(ItemData itemData, ZDO zdo)
    {
        itemData.m_stack = zdo.GetInt("stack", itemData.m_stack);
        itemData.m_durability = zdo.GetFloat("durability", itemData.m_durability);
        itemData.m_quality = zdo.GetInt("quality", itemData.m_quality);
        itemData.m_variant = zdo.GetInt("variant", itemData.m_variant);
        itemData.m_crafterID = zdo.GetLong("crafterID", itemData.m_crafterID);
        itemData.m_crafterName = zdo.GetString("crafterName", itemData.m_crafterName);
        itemData.m_worldLevel = zdo.GetInt("worldLevel", itemData.m_worldLevel);
        itemData.m_pickedUp = zdo.GetBool("pickedUp", itemData.m_pickedUp);
        itemData.m_cheated = zdo.GetBool("cheated", itemData.m_cheated);
        int count = zdo.GetInt("dataCount", 0);
        itemData.m_customData = new Dictionary<string, string>();
        for (int i = 0; i < count; i++) itemData.m_customData[zdo.GetString("dataKey" + i)] = zdo.GetString("dataValue" + i);
    }

    public void SetStack(int stack)
    {
        m_itemData.m_stack = Mathf.Max(1, stack);
        Save();
    }

    /// <summary>Pulls like items lying within 4 m into this stack, up to its maximum; emptied ones
    /// are removed.</summary>
    private void AutoStackItems()
    {
        if (m_itemData.m_shared.m_maxStackSize <= 1 || m_itemData.m_stack >= m_itemData.m_shared.m_maxStackSize) return;
        bool changed = false;
        foreach (ItemDrop x in s_instances.ToArray())
        {
            if (!x || x == this || x.m_itemData.m_stack <= 0) continue;
            if (x.m_itemData.m_shared.m_name != m_itemData.m_shared.m_name) continue;
            if (x.m_itemData.m_quality != m_itemData.m_quality) continue;
            if (Vector3.Distance(x.transform.position, transform.position) > 4f) continue;
            int room = m_itemData.m_shared.m_maxStackSize - m_itemData.m_stack;
            if (room <= 0) break;
            int take = Math.Min(room, x.m_itemData.m_stack);
            m_itemData.m_stack += take;
            x.m_itemData.m_stack -= take;
            changed = true;
            if (x.m_itemData.m_stack <= 0) ZNetScene.Remove(x.gameObject);
            else x.Save();
        }
        if (changed) Save();
    }

    internal float GetTimeSinceSpawned() => Time.time - m_spawnTime;

    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat || !character) return false;
        return character.Pickup(gameObject);
    }

    /// <summary>Puts amount of item on the ground as a new object of its prefab.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || !item.m_dropPrefab) return null;
        GameObject go = Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (!drop) return null;
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount > 0 ? amount : item.m_stack;
        drop.m_itemData.m_gridPos = default(Vector2i);
        drop.Save();
        return drop;
    }
}
