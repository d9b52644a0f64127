// Stand-in for the game's Vagon: a cart a player attaches to and pulls; attached, it follows a fixed distance behind on the ground, and its mass slows the puller.
using System.Collections.Generic;
using UnityEngine;

public partial class Vagon : MonoBehaviour
{
    /// <summary>Distance the cart trails its puller.</summary>
    public float m_attachDistance = 2.5f;
    /// <summary>Beyond this distance the cart comes loose.</summary>
    public float m_breakDistance = 6f;
    /// <summary>The empty cart's mass; what it holds adds its weight.</summary>
    public float m_baseMass = 40f;
    /// <summary>The mass a puller drags at full speed.</summary>
    public float m_pullMass = 30f;

    private static readonly List<Vagon> s_instances = new List<Vagon>();
    private ZNetView m_nview;
    private GameObject m_attachedObject;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_instances.Add(this);
    }

    private void OnDestroy() => s_instances.Remove(this);

    public float GetMass()
    {
        Inventory load = GetComponent<Container>()?.GetInventory();
        return m_baseMass + (load != null ? load.GetTotalWeight() : 0f);
    }

    /// <summary>The share of its speed a puller keeps: a cart heavier than m_pullMass slows it in
    /// proportion, to a fifth at most; 1 for anyone not pulling a cart.</summary>
    public static float PullFactor(GameObject puller)
    {
        foreach (Vagon v in s_instances)
            if (v && v.IsAttached() && v.m_attachedObject == puller) return Mathf.Clamp(v.m_pullMass / Mathf.Max(0.01f, v.GetMass()), 0.2f, 1f);
        return 1f;
    }

    private void FixedUpdate()
    {
        if (!IsAttached()) return;
        Vector3 puller = m_attachedObject.transform.position;
        Vector3 offset = transform.position - puller;
        offset.y = 0f;
        if (offset.magnitude > m_breakDistance)
        {
            Detach();
            return;
        }
        Vector3 dir = offset.sqrMagnitude > 0.0001f ? offset.normalized : -m_attachedObject.transform.forward;
        Vector3 pos = puller + dir * m_attachDistance;
        pos.y = ZoneSystem.instance ? ZoneSystem.instance.GetGroundHeight(pos) : puller.y;
        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(-dir, Vector3.up);
    }

    public bool IsAttached() => m_attachedObject && m_attachedObject.activeInHierarchy;

    void Detach() => m_attachedObject = null;

    /// <summary>E: attaches the cart to the user, or detaches it.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !user) return false;
        if (IsAttached())
        {
            bool mine = m_attachedObject == user.gameObject;
            if (mine) Detach();
            return mine;
        }
        if (Vector3.Distance(user.transform.position, transform.position) > m_breakDistance) return false;
        m_attachedObject = user.gameObject;
        if (m_nview && m_nview.IsValid()) m_nview.ClaimOwnership();
        return true;
    }
}
