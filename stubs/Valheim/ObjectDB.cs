// Stand-in for the game's ObjectDB: the item prefabs, crafting recipes and status effects, found by name or by the stable hash of the name.
using System.Collections.Generic;
using UnityEngine;

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();
    private int m_indexedCount = -1;

    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Indexes the item prefabs by name hash and points each one's item data at its prefab.</summary>
    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject prefab in m_items)
        {
            if (!prefab) continue;
            m_itemByHash[prefab.name.GetStableHashCode()] = prefab;
            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            if (drop && drop.m_itemData != null) drop.m_itemData.m_dropPrefab = prefab;
        }
        m_indexedCount = m_items.Count;
    }

    /// <summary>Takes over another database's lists (the game copies the main menu's database).</summary>
    public void CopyOtherDB(ObjectDB other)
    {
        if (!other) return;
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
        UpdateRegisters();
    }

    public GameObject GetItemPrefab(string name) => string.IsNullOrEmpty(name) ? null : GetItemPrefab(name.GetStableHashCode());

    public GameObject GetItemPrefab(int hash)
    {
        // The lists may be filled after Awake, so the index follows their size.
        if (m_indexedCount != m_items.Count) UpdateRegisters();
        return m_itemByHash.TryGetValue(hash, out GameObject prefab) && prefab ? prefab : null;
    }

    /// <summary>The item prefab whose kind (shared data) the item is, or null.</summary>
    public GameObject GetPrefabOf(ItemDrop.ItemData item)
    {
        if (item?.m_shared == null) return null;
        foreach (GameObject prefab in m_items)
        {
            ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            if (drop && drop.m_itemData.m_shared == item.m_shared) return prefab;
        }
        return null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects)
            if (se && se.NameHash() == nameHash) return se;
        return null;
    }
}
