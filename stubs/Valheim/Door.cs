// Stand-in for the game's Door: a door that opens and closes when used; one with a key item opens only for a user whose inventory holds the key.
using UnityEngine;

public partial class Door : MonoBehaviour
{
    /// <summary>The item that unlocks the door; none: anyone may open it.</summary>
    public ItemDrop m_keyItem;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    /// <summary>E: closes an open door; opens a closed one when the user has the key, else says the key is needed.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !character || !m_nview || !m_nview.IsValid()) return false;
        if (!IsOpen() && m_keyItem && !character.GetInventory().HaveItem(m_keyItem.m_itemData.m_shared.m_name))
        {
            character.Message(MessageHud.MessageType.Center, "$msg_door_needkey " + m_keyItem.m_itemData.m_shared.m_name);
            return true;
        }
        m_nview.GetZDO().Set(ZDOVars.s_state, IsOpen() ? 0 : 1);
        return true;
    }

    public bool IsOpen() => m_nview && m_nview.IsValid() && m_nview.GetZDO().GetInt(ZDOVars.s_state) != 0;
}
