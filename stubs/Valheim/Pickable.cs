// Stand-in for the game's Pickable: something picked by hand (berries, mushrooms, flint) into the picker's inventory; it grows back after its respawn time or is gone.
using System;
using UnityEngine;

public partial class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public string m_overrideName = "";
    /// <summary>Minutes of game time until it can be picked again; 0 removes it once picked.</summary>
    public float m_respawnTimeMinutes;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    private void Update()
    {
        if (!IsPicked() || m_respawnTimeMinutes <= 0f || !m_nview.IsOwner()) return;
        double picked = m_nview.GetZDO().GetLong(ZDOVars.s_pickedTime) / (double)TimeSpan.TicksPerSecond;
        if (ZNet.Now - picked >= m_respawnTimeMinutes * 60f) m_nview.GetZDO().Set(ZDOVars.s_picked, false);
    }

    public bool IsPicked() => m_nview && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_picked);

    public string GetHoverName()
    {
        string name = !string.IsNullOrEmpty(m_overrideName) ? m_overrideName
            : m_itemPrefab && m_itemPrefab.GetComponent<ItemDrop>() is ItemDrop drop ? drop.m_itemData.m_shared.m_name
            : ZNetScene.PrefabName(gameObject.name);
        return Localization.instance.Localize(name);
    }

    /// <summary>E: puts the items in the user's inventory (what does not fit drops at the user's feet).</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !user || !m_nview || !m_nview.IsValid() || IsPicked() || !m_itemPrefab) return false;
        ItemDrop drop = m_itemPrefab.GetComponent<ItemDrop>();
        if (drop) DropTable.GiveItem(user, drop, m_amount, user.transform.position + Vector3.up * 0.5f);
        else DropTable.SpawnItem(m_itemPrefab, m_amount, transform.position + Vector3.up * 0.5f, 0);
        m_nview.ClaimOwnership();
        if (m_respawnTimeMinutes <= 0f)
        {
            m_nview.Destroy();
            return true;
        }
        m_nview.GetZDO().Set(ZDOVars.s_picked, true);
        m_nview.GetZDO().Set(ZDOVars.s_pickedTime, ZNet.NowTicks);
        return true;
    }
}
