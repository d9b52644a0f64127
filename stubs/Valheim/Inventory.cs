// Stand-in for the game's Inventory: a grid of m_width x m_height slots holding items; items of a kind stack by name up to their maximum, and are counted, removed, moved and saved.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Inventory
{
    private int m_width;
    private int m_height;
    private List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>Called after every change (a container saves itself then).</summary>
    public Action m_onChanged;

    public Inventory(int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;

    public void SetHeight(int height)
    {
        m_height = Mathf.Max(0, height);
        Changed(true, false);
    }

    public int NrOfItems() => m_inventory.Count;

    /// <summary>The live list of items.</summary>
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_gridPos.x == x && item.m_gridPos.y == y) return item;
        return null;
    }

    public int GetEmptySlots()
    {
        int used = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (InGrid(item.m_gridPos)) used++;
        return Mathf.Max(0, m_width * m_height - used);
    }

    public float GetTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) weight += item.GetWeight();
        return weight;
    }

    /// <summary>Adds the item: first into stacks of its kind with room, then into the first free
    /// slot. False when it did not all fit; what did not fit stays in item.m_stack.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || item.m_stack <= 0) return false;
        if (!item.m_dropPrefab && ObjectDB.instance) item.m_dropPrefab = ObjectDB.instance.GetPrefabOf(item);
        bool changed = false;
        if (item.m_shared.m_maxStackSize > 1)
        {
            while (item.m_stack > 0)
            {
                ItemDrop.ItemData stack = FindFreeStackItem(item.m_shared.m_name, item.m_quality, item.m_worldLevel);
                if (stack == null || stack == item) break;
                int move = Math.Min(stack.m_shared.m_maxStackSize - stack.m_stack, item.m_stack);
                if (move <= 0) break;
                stack.m_stack += move;
                item.m_stack -= move;
                changed = true;
            }
        }
        bool added = item.m_stack <= 0;
        if (!added && FindEmptySlot(out Vector2i slot))
        {
            item.m_gridPos = slot;
            m_inventory.Add(item);
            added = changed = true;
        }
        if (changed) Changed(true, false);
        return added;
    }

    /// <summary>Whether stack items of this kind (all of item.m_stack when stack is not given) fit.</summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (item == null) return false;
        if (stack <= 0) stack = item.m_stack;
        int free = GetEmptySlots() * Mathf.Max(1, item.m_shared.m_maxStackSize);
        if (item.m_shared.m_maxStackSize > 1) free += FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel);
        return free >= stack;
    }

    /// <summary>A stack of that kind, quality and world level with room left, or null.</summary>
    public ItemDrop.ItemData FindFreeStackItem(string name, int quality, int worldLevel)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name && item.m_quality == quality && item.m_worldLevel == worldLevel && item.m_stack < item.m_shared.m_maxStackSize)
                return item;
        return null;
    }

    /// <summary>Room left in the stacks of that kind and world level.</summary>
    public int FindFreeStackSpace(string name, int worldLevel)
    {
        int space = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name && item.m_worldLevel == worldLevel)
                space += Math.Max(0, item.m_shared.m_maxStackSize - item.m_stack);
        return space;
    }

    /// <summary>Whether an item of that name (shared name or prefab name) is held; with
    /// matchWorldLevel only items made at the current world level or later count.</summary>
    public bool HaveItem(string name, bool matchWorldLevel = true)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (NameMatches(item, name) && (!matchWorldLevel || item.m_worldLevel >= Game.m_worldLevel)) return true;
        return false;
    }

    /// <summary>How many of that kind are held (quality -1: any quality).</summary>
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (NameMatches(item, name) && (quality < 0 || item.m_quality == quality) && (!matchWorldLevel || item.m_worldLevel >= Game.m_worldLevel))
                count += item.m_stack;
        return count;
    }

    /// <summary>Takes amount of that kind out of the stacks, smallest stacks first.</summary>
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        var matches = m_inventory.FindAll(item => NameMatches(item, name) && (itemQuality < 0 || item.m_quality == itemQuality)
            && (!worldLevelBased || item.m_worldLevel >= Game.m_worldLevel));
        matches.Sort((a, b) => a.m_stack.CompareTo(b.m_stack));
        foreach (ItemDrop.ItemData item in matches)
        {
            if (amount <= 0) break;
            int take = Math.Min(amount, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed(true, false);
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed(true, false);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Math.Min(amount, item.m_stack);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed(true, false);
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item) => RemoveItem(item, 1);

    /// <summary>Moves amount of the stack into a new stack in the first free slot; false when
    /// amount is not 1..stack-1 or no slot is free.</summary>
    public bool SplitStack(ItemDrop.ItemData item, int amount)
    {
        if (item == null || !m_inventory.Contains(item) || amount < 1 || amount >= item.m_stack || !FindEmptySlot(out Vector2i slot)) return false;
        ItemDrop.ItemData part = item.Clone();
        part.m_stack = amount;
        part.m_gridPos = slot;
        item.m_stack -= amount;
        m_inventory.Add(part);
        Changed(true, false);
        return true;
    }

    /// <summary>False while any item may not pass through a portal.</summary>
    public bool IsTeleportable() => m_inventory.TrueForAll(i => i.m_shared.m_teleportable);

    /// <summary>Moves item out of fromInventory into this one; what does not fit goes back.</summary>
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        if (fromInventory == null || item == null || fromInventory == this || !fromInventory.m_inventory.Contains(item)) return;
        Vector2i pos = item.m_gridPos;
        fromInventory.m_inventory.Remove(item);
        item.m_equipped = false;
        if (!AddItem(item) && item.m_stack > 0)
        {
            item.m_gridPos = pos;
            fromInventory.m_inventory.Add(item);
        }
        fromInventory.Changed(true, false);
    }

    /// <summary>Each item as its prefab name followed by ItemData.Save.</summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write((int)Version.Item.Current);
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab ? item.m_dropPrefab.name : "");
            ItemDrop.ItemData.Save(pkg, item);
        }
    }

    /// <summary>Replaces the items with those Save wrote; kinds ObjectDB does not know are skipped.</summary>
    public void Load(ZPackage pkg)
    {
        var version = (Version.Item)pkg.ReadInt();
        int count = pkg.ReadInt();
        m_inventory.Clear();
        for (int i = 0; i < count; i++)
        {
            string prefabName = pkg.ReadString();
            GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            ItemDrop.ItemData item = drop ? drop.m_itemData.Clone() : new ItemDrop.ItemData();
            ItemDrop.ItemData.Load(pkg, item, version);
            item.m_dropPrefab = prefab;
            if (drop) m_inventory.Add(item);
        }
        Changed(true, true);
    }

    internal bool InGrid(Vector2i pos) => pos.x >= 0 && pos.y >= 0 && pos.x < m_width && pos.y < m_height;

    private bool FindEmptySlot(out Vector2i slot)
    {
        for (int y = 0; y < m_height; y++)
        for (int x = 0; x < m_width; x++)
        {
            if (GetItemAt(x, y) != null) continue;
            slot = new Vector2i(x, y);
            return true;
        }
        slot = default(Vector2i);
        return false;
    }

    private static bool NameMatches(ItemDrop.ItemData item, string name)
    {
        return item.m_shared.m_name == name || (item.m_dropPrefab && item.m_dropPrefab.name == name);
    }

    /// <summary>Tells the listener the contents changed (notify), unless loading.</summary>
    private void Changed(bool notify, bool loading)
    {
        if (notify && !loading) m_onChanged?.Invoke();
    }
}
