// Stand-in for the game's Container: a chest; its inventory lives on the object, sized m_width x m_height, opened by the player who may access it.
using UnityEngine;

public partial class Container : MonoBehaviour
{
    public enum PrivacySetting
    {
        Private,
        Group,
        Public
    }

    public string m_name = "Chest";
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public bool m_checkGuardStone;

    private Inventory m_inventory;
    private ZNetView m_nview;
    private Piece m_piece;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_inventory = new Inventory(m_width, m_height);
        UpdateRows();
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Grows the inventory to m_height rows; rows are never taken away.</summary>
    public void UpdateRows()
    {
        if (m_inventory != null && m_inventory.GetHeight() < m_height) m_inventory.SetHeight(m_height);
    }

    /// <summary>Opens the chest for a player who may use it (guard stone and privacy).</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !(character is Player player) || m_inventory == null) return false;
        if (m_checkGuardStone && !PrivateArea.CheckAccess(transform.position, 0f, true, false)) return false;
        if (!CheckAccess(player.GetPlayerID())) return false;
        UpdateRows();
        if (m_nview && m_nview.IsValid()) m_nview.ClaimOwnership();
        if (InventoryGui.instance) InventoryGui.instance.Show(this);
        return true;
    }

    /// <summary>Public and group chests are open to all; a private one only to its builder.</summary>
    private bool CheckAccess(long playerID)
    {
        if (m_privacy != PrivacySetting.Private) return true;
        return m_piece && m_piece.GetCreator() == playerID;
    }

    public string GetHoverName() => Localization.instance.Localize(m_name);
}
