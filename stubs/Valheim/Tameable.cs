// Stand-in for the game's Tameable: a creature that becomes tame after being fed and spending m_tamingTime near a player while fed (a meal lasts m_fedDuration, tame or not); tame, it can be petted, or ridden when it has a saddle.
using UnityEngine;

public partial class Tameable : MonoBehaviour
{
    /// <summary>Seconds of being fed near a player it takes to tame.</summary>
    public float m_tamingTime = 30f;
    /// <summary>Seconds one meal keeps it fed.</summary>
    public float m_fedDuration = 30f;
    public float m_tamingRange = 15f;

    private Character m_character;
    private ZNetView m_nview;
    private float m_fedTimer;
    private float m_tameProgress;

    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    private void Update()
    {
        if (!m_character || m_character.IsDead()) return;
        if (m_nview && (!m_nview.IsValid() || !m_nview.IsOwner())) return;
        float dt = Time.deltaTime;
        if (m_fedTimer <= 0f) return;
        // A meal runs out for tame creatures too; they get hungry again.
        m_fedTimer -= dt;
        if (m_character.IsTamed() || !PlayerNear()) return;
        m_tameProgress += dt;
        if (m_tameProgress >= m_tamingTime) Tame();
    }

    private bool PlayerNear()
    {
        foreach (Character c in Character.GetAllCharacters())
            if (c is Player && !c.IsDead() && Vector3.Distance(c.transform.position, transform.position) < m_tamingRange) return true;
        return false;
    }

    public bool IsHungry() => m_fedTimer <= 0f;

    public void OnConsumedItem(ItemDrop.ItemData item)
    {
        m_fedTimer = m_fedDuration;
    }

    /// <summary>Taming progress, 0..1 (1 when tame).</summary>
    public float GetTameness() => m_character && m_character.IsTamed() ? 1f : Mathf.Clamp01(m_tameProgress / Mathf.Max(0.01f, m_tamingTime));

    private void Tame()
    {
        if (!m_character || m_character.IsTamed()) return;
        m_character.SetTamed(true);
        m_tameProgress = m_tamingTime;
        Player local = Player.m_localPlayer;
        if (local && Vector3.Distance(local.transform.position, transform.position) < 30f) local.Message(MessageHud.MessageType.Center, GetHoverName() + " has been tamed");
    }

    public string GetHoverName() => m_character ? Localization.instance.Localize(m_character.m_name) : "";

    /// <summary>Use on a tame creature: ride it when saddled, else pet it.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !user || !m_character || !m_character.IsTamed()) return false;
        Sadle saddle = GetComponent<Sadle>();
        if (saddle) return saddle.Interact(user, hold, alt);
        user.Message(MessageHud.MessageType.Center, GetHoverName() + " likes that");
        return true;
    }
}
