// Stand-in for the game's TombStone: the grave a dead player leaves, holding that player's items in its Container; its owner takes them all back with Use, and the emptied grave goes away.
using UnityEngine;

public partial class TombStone : MonoBehaviour
{
    private ZNetView m_nview;
    private Container m_container;
    private string m_ownerName = "";
    private long m_owner;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_container = GetComponent<Container>();
    }

    public void Setup(string ownerName, long ownerUID)
    {
        m_ownerName = ownerName ?? "";
        m_owner = ownerUID;
        if (m_nview && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_owner, ownerUID);
            m_nview.GetZDO().Set("ownerName", m_ownerName);
        }
    }

    public long GetOwner() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_owner, m_owner) : m_owner;

    public string GetOwnerName() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetString("ownerName", m_ownerName) : m_ownerName;

    public string GetHoverName()
    {
        string owner = GetOwnerName();
        return string.IsNullOrEmpty(owner) ? "Tombstone" : owner + "'s tombstone";
    }

    /// <summary>Use: the owner takes every item that fits; an emptied grave is removed.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !(character is Player player) || !m_container) return false;
        if (GetOwner() != 0L && GetOwner() != player.GetPlayerID()) return false;
        Inventory inventory = m_container.GetInventory();
        if (inventory == null) return false;
        foreach (ItemDrop.ItemData item in inventory.GetAllItems().ToArray())
            player.GetInventory().MoveItemToThis(inventory, item);
        if (inventory.NrOfItems() == 0) ZNetScene.Remove(gameObject);
        return true;
    }
}
