// Stand-in for the game's Smelter: queued ore ("item0".. and queued in its ZDO) and fuel turn into products over game time, while the smoke can escape.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Smelter : MonoBehaviour
{
    [Serializable]
    public partial class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 20;
    public int m_fuelPerProduct = 2;
    /// <summary>Seconds of game time per product.</summary>
    public float m_secPerProduct = 30f;
    public bool m_requiresRoof;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    private ZNetView m_nview;
    private bool m_haveRoof;
    private bool m_blockedSmoke;
    private double m_lastUpdate;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_lastUpdate = ZNet.Now;
    }

    private void Update()
    {
        UpdateRoof();
        UpdateSmelter();
    }

    /// <summary>The smoke is blocked by anything solid right above; a roof is anything higher up.</summary>
    private void UpdateRoof()
    {
        Vector3 top = transform.position + Vector3.up * 2f;
        m_blockedSmoke = EnvMan.IsCovered(top, 1f, gameObject);
        m_haveRoof = EnvMan.IsCovered(top, 30f, gameObject);
    }

    /// <summary>The owner converts queued ore into products for the game time since the last update.</summary>
    private void UpdateSmelter()
    {
        double now = ZNet.Now;
        float dt = (float)(now - m_lastUpdate);
        m_lastUpdate = now;
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        ZDO zdo = m_nview.GetZDO();
        if (!IsActive())
        {
            zdo.Set(ZDOVars.s_bakeTimer, 0f);
            return;
        }
        float timer = zdo.GetFloat(ZDOVars.s_bakeTimer) + dt;
        while (timer >= m_secPerProduct && IsActive())
        {
            timer -= Mathf.Max(0.0001f, m_secPerProduct);
            string ore = RemoveOneOre();
            if (m_maxFuel > 0) zdo.Set(ZDOVars.s_fuel, Mathf.Max(0f, GetFuel() - m_fuelPerProduct));
            ItemConversion conversion = GetConversion(ore);
            if (conversion != null && conversion.m_to) DropTable.SpawnItem(conversion.m_to.gameObject, 1, OutputPoint(), 0);
        }
        zdo.Set(ZDOVars.s_bakeTimer, IsActive() ? timer : 0f);
    }

    bool IsActive()
    {
        if (GetQueueSize() <= 0) return false;
        if (m_maxFuel > 0 && GetFuel() < Mathf.Max(0.0001f, m_fuelPerProduct)) return false;
        if (m_requiresRoof && !m_haveRoof) return false;
        return !m_blockedSmoke;
    }

    Vector3 OutputPoint() => transform.position + transform.forward * 1.5f + Vector3.up * 0.5f;

    public float GetFuel() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) : 0f;
    public int GetQueueSize() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetInt(ZDOVars.s_queued) : 0;

    ItemConversion GetConversion(string itemName)
    {
        foreach (ItemConversion c in m_conversion)
            if (c != null && c.m_from && c.m_from.gameObject.name == itemName) return c;
        return null;
    }

    /// <summary>Takes the ore at the head of the queue and moves the rest up.</summary>
    string RemoveOneOre()
    {
        ZDO zdo = m_nview.GetZDO();
        int count = zdo.GetInt(ZDOVars.s_queued);
        if (count <= 0) return "";
        string first = zdo.GetString("item0");
        for (int i = 1; i < count; i++) zdo.Set("item" + (i - 1), zdo.GetString("item" + i));
        zdo.Set("item" + (count - 1), "");
        zdo.Set(ZDOVars.s_queued, count - 1);
        return first;
    }

    /// <summary>Queues one ore by prefab name; false when full or not smeltable.</summary>
    public bool QueueOre(string name)
    {
        if (!m_nview || !m_nview.IsValid() || GetConversion(name) == null) return false;
        ZDO zdo = m_nview.GetZDO();
        int count = zdo.GetInt(ZDOVars.s_queued);
        if (count >= m_maxOre) return false;
        zdo.Set("item" + count, name);
        zdo.Set(ZDOVars.s_queued, count + 1);
        return true;
    }

    /// <summary>E: adds one fuel if the user carries any and there is room, else one smeltable ore.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !user || !m_nview || !m_nview.IsValid()) return false;
        Inventory inv = user.GetInventory();
        if (m_fuelItem && m_maxFuel > 0 && GetFuel() <= m_maxFuel - 1f)
        {
            string fuel = m_fuelItem.m_itemData.m_shared.m_name;
            if (inv.CountItems(fuel, -1, true) > 0)
            {
                inv.RemoveItem(fuel, 1, -1, true);
                m_nview.GetZDO().Set(ZDOVars.s_fuel, GetFuel() + 1f);
                return true;
            }
        }
        foreach (ItemConversion c in m_conversion)
        {
            if (c == null || !c.m_from) continue;
            string ore = c.m_from.m_itemData.m_shared.m_name;
            if (inv.CountItems(ore, -1, true) <= 0) continue;
            if (!QueueOre(c.m_from.gameObject.name)) return false;
            inv.RemoveItem(ore, 1, -1, true);
            return true;
        }
        return false;
    }
}
