// Stand-in for the game's TeleportWorld: a portal; using it takes the player to another portal with the same tag, unless the player carries an item that may not pass.
using UnityEngine;

public partial class TeleportWorld : MonoBehaviour
{
    public string m_tag = "";

    /// <summary>E: to 2 m in front of the other portal with this tag.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        Player player = character as Player;
        if (hold || !player) return false;
        if (!player.IsTeleportable())
        {
            player.Message(MessageHud.MessageType.Center, "$msg_noteleport");
            return false;
        }
        foreach (TeleportWorld other in FindObjectsByType<TeleportWorld>(FindObjectsSortMode.InstanceID))
            if (other != this && other.m_tag == m_tag)
                return player.TeleportTo(other.transform.position + other.transform.forward * 2f, other.transform.rotation, true);
        return false;
    }
}
