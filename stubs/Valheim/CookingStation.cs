// Stand-in for the game's CookingStation: slots (item name and cooked time in the ZDO) where raw food cooks over a burning fire, then burns if left.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class CookingStation : MonoBehaviour
{
    [Serializable]
    public partial class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        /// <summary>Seconds of game time to cook.</summary>
        public float m_cookTime = 10f;
    }

    public int m_slotCount = 2;
    public bool m_requireFire = true;
    public float m_fireCheckRadius = 1.5f;
    public ItemDrop m_overCookedItem;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    private ZNetView m_nview;
    private double m_lastUpdate;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_lastUpdate = ZNet.Now;
    }

    private void Update()
    {
        UpdateCooking();
    }

    /// <summary>
    /// The owner advances each slot by the game time since the last update while the fire burns:
    /// a raw item becomes its cooked form after m_cookTime, a cooked one burns after its cook time again.
    /// </summary>
    private void UpdateCooking()
    {
        double now = ZNet.Now;
        float dt = (float)(now - m_lastUpdate);
        m_lastUpdate = now;
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner() || !IsFireLit()) return;
        ZDO zdo = m_nview.GetZDO();
        for (int slot = 0; slot < m_slotCount; slot++)
        {
            string item = zdo.GetString("slot" + slot);
            if (string.IsNullOrEmpty(item) || (m_overCookedItem && item == m_overCookedItem.gameObject.name)) continue;
            float time = zdo.GetFloat("slot" + slot + "_time") + dt;
            ItemConversion raw = GetConversion(item);
            ItemConversion cooked = raw == null ? GetConversionTo(item) : null;
            if (raw != null && time >= raw.m_cookTime && raw.m_to)
            {
                zdo.Set("slot" + slot, raw.m_to.gameObject.name);
                time -= raw.m_cookTime;
            }
            else if (cooked != null && time >= cooked.m_cookTime && m_overCookedItem)
            {
                zdo.Set("slot" + slot, m_overCookedItem.gameObject.name);
                time = 0f;
            }
            zdo.Set("slot" + slot + "_time", time);
        }
    }

    /// <summary>A burning fireplace within m_fireCheckRadius, unless no fire is needed.</summary>
    public bool IsFireLit()
    {
        if (!m_requireFire) return true;
        foreach (Fireplace fire in FindObjectsByType<Fireplace>(FindObjectsSortMode.None))
            if (fire && fire.IsBurning() && Vector3.Distance(fire.transform.position, transform.position) <= m_fireCheckRadius) return true;
        return false;
    }

    /// <summary>Puts a raw item (by prefab name) in the first free slot.</summary>
    public bool AddItem(string name)
    {
        if (!m_nview || !m_nview.IsValid() || GetConversion(name) == null) return false;
        ZDO zdo = m_nview.GetZDO();
        for (int slot = 0; slot < m_slotCount; slot++)
        {
            if (!string.IsNullOrEmpty(zdo.GetString("slot" + slot))) continue;
            zdo.Set("slot" + slot, name);
            zdo.Set("slot" + slot + "_time", 0f);
            return true;
        }
        return false;
    }

    /// <summary>E: takes a cooked (or burnt) item off into the user's inventory, else puts on a raw one from it.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !user || !m_nview || !m_nview.IsValid()) return false;
        ZDO zdo = m_nview.GetZDO();
        Inventory inv = user.GetInventory();
        for (int slot = 0; slot < m_slotCount; slot++)
        {
            string item = zdo.GetString("slot" + slot);
            if (string.IsNullOrEmpty(item) || GetConversion(item) != null) continue;
            GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(item) : null;
            ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            if (!drop) continue;
            DropTable.GiveItem(user, drop, 1, transform.position + Vector3.up);
            zdo.Set("slot" + slot, "");
            zdo.Set("slot" + slot + "_time", 0f);
            return true;
        }
        foreach (ItemConversion c in m_conversion)
        {
            if (c == null || !c.m_from) continue;
            string raw = c.m_from.m_itemData.m_shared.m_name;
            if (inv.CountItems(raw, -1, true) <= 0) continue;
            if (!AddItem(c.m_from.gameObject.name)) return false;
            inv.RemoveItem(raw, 1, -1, true);
            return true;
        }
        return false;
    }

    ItemConversion GetConversion(string itemName)
    {
        foreach (ItemConversion c in m_conversion)
            if (c != null && c.m_from && c.m_from.gameObject.name == itemName) return c;
        return null;
    }

    ItemConversion GetConversionTo(string itemName)
    {
        foreach (ItemConversion c in m_conversion)
            if (c != null && c.m_to && c.m_to.gameObject.name == itemName) return c;
        return null;
    }
}
