// Stand-in for the game's Sadle: the saddle of a rideable creature; Use mounts or dismounts the player.
using UnityEngine;

public partial class Sadle : MonoBehaviour
{
    /// <summary>Where the rider sits, in the creature's space.</summary>
    public Vector3 m_attachOffset = new Vector3(0f, 1.5f, 0f);

    private Character m_character;

    private void Awake()
    {
        m_character = GetComponent<Character>();
    }

    public Vector3 GetAttachPoint() => transform.TransformPoint(m_attachOffset);

    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        if (repeat || !(user is Player player) || !m_character || m_character.IsDead()) return false;
        if (player.GetRidingCreature() == m_character)
        {
            player.StopRiding();
            return true;
        }
        if (m_character.m_rider) return false;
        return player.StartRiding(m_character);
    }
}
