// Stand-in for the game's Fermenter: holds one batch (its item name and start time in the ZDO) that is ready after the fermentation time and is then tapped for its products.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Fermenter : MonoBehaviour
{
    [Serializable]
    public partial class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 6;
    }

    public enum Status
    {
        Empty,
        Fermenting,
        Ready
    }

    /// <summary>Seconds of game time a batch takes.</summary>
    public float m_fermentationDuration = 2400f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    private ZNetView m_nview;
    private float m_updateTimer;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    private void Update()
    {
        m_updateTimer += Time.deltaTime;
        if (m_updateTimer < 1f) return;
        m_updateTimer = 0f;
        SlowUpdate();
    }

    /// <summary>Once a second the owner marks a batch ready once it has fermented long enough.</summary>
    private void SlowUpdate()
    {
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        ZDO zdo = m_nview.GetZDO();
        if (string.IsNullOrEmpty(zdo.GetString(ZDOVars.s_content)) || zdo.GetBool(ZDOVars.s_ready)) return;
        double started = zdo.GetLong(ZDOVars.s_startTime) / (double)TimeSpan.TicksPerSecond;
        if (ZNet.Now - started >= m_fermentationDuration) zdo.Set(ZDOVars.s_ready, true);
    }

    public Status GetStatus()
    {
        if (!m_nview || !m_nview.IsValid() || string.IsNullOrEmpty(m_nview.GetZDO().GetString(ZDOVars.s_content))) return Status.Empty;
        return m_nview.GetZDO().GetBool(ZDOVars.s_ready) ? Status.Ready : Status.Fermenting;
    }

    /// <summary>Starts a batch of the item with that prefab name; false when busy or not fermentable.</summary>
    public bool AddItem(string name)
    {
        if (GetStatus() != Status.Empty || GetConversion(name) == null) return false;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_content, name);
        zdo.Set(ZDOVars.s_startTime, ZNet.NowTicks);
        zdo.Set(ZDOVars.s_ready, false);
        return true;
    }

    /// <summary>E: taps a ready batch (its products drop in front), or fills an empty one from the user's inventory.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !m_nview || !m_nview.IsValid()) return false;
        Status status = GetStatus();
        if (status == Status.Ready)
        {
            ZDO zdo = m_nview.GetZDO();
            ItemConversion conversion = GetConversion(zdo.GetString(ZDOVars.s_content));
            zdo.Set(ZDOVars.s_content, "");
            zdo.Set(ZDOVars.s_ready, false);
            if (conversion != null && conversion.m_to)
                DropTable.SpawnItem(conversion.m_to.gameObject, conversion.m_producedItems, transform.position + transform.forward + Vector3.up * 0.5f, 0);
            return true;
        }
        if (status != Status.Empty || !user) return false;
        Inventory inv = user.GetInventory();
        foreach (ItemConversion c in m_conversion)
        {
            if (c == null || !c.m_from) continue;
            string item = c.m_from.m_itemData.m_shared.m_name;
            if (inv.CountItems(item, -1, true) <= 0) continue;
            inv.RemoveItem(item, 1, -1, true);
            return AddItem(c.m_from.gameObject.name);
        }
        return false;
    }

    ItemConversion GetConversion(string itemName)
    {
        foreach (ItemConversion c in m_conversion)
            if (c != null && c.m_from && c.m_from.gameObject.name == itemName) return c;
        return null;
    }
}
