// Stand-in for the game's Chair: a seat; using it sits the player at its attach point, using it again stands up.
using UnityEngine;

public partial class Chair : MonoBehaviour
{
    /// <summary>Where the player sits; the chair itself when unset.</summary>
    public Transform m_attachPoint;

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !(user is Player player)) return false;
        if (player.IsAttached())
        {
            player.AttachStop();
            return true;
        }
        player.AttachStart(m_attachPoint ? m_attachPoint : transform);
        return true;
    }
}
