// Stand-in for the game's Fireplace: fuel in its ZDO burns down over game time; rain on an uncovered fire or water puts it out.
using UnityEngine;

public partial class Fireplace : MonoBehaviour
{
    public float m_maxFuel = 10f;
    public float m_startFuel = 3f;
    /// <summary>Seconds of game time one fuel lasts.</summary>
    public float m_secPerFuel = 300f;
    public bool m_infiniteFuel;
    public ItemDrop m_fuelItem;

    private ZNetView m_nview;
    private bool m_wet;
    private double m_lastUpdate;
    private float m_wetTimer;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_lastUpdate = ZNet.Now;
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner() && !m_nview.GetZDO().Has(ZDOVars.s_fuel))
            m_nview.GetZDO().Set(ZDOVars.s_fuel, m_startFuel);
    }

    private void Update()
    {
        m_wetTimer += Time.deltaTime;
        if (m_wetTimer >= 1f)
        {
            m_wetTimer = 0f;
            CheckWet();
        }
        UpdateFireplace();
    }

    /// <summary>Wet when rain falls on it with nothing above, or when it is under water.</summary>
    private void CheckWet()
    {
        Vector3 pos = transform.position;
        bool underwater = ZoneSystem.instance && pos.y < ZoneSystem.instance.m_waterLevel;
        bool rained = EnvMan.instance && EnvMan.instance.IsWet() && !EnvMan.IsCovered(pos + Vector3.up * 0.5f, 100f, gameObject);
        m_wet = underwater || rained;
    }

    /// <summary>The owner burns fuel for the game time since the last update; a wet fire loses its fuel and goes out.</summary>
    private void UpdateFireplace()
    {
        double now = ZNet.Now;
        float dt = (float)(now - m_lastUpdate);
        m_lastUpdate = now;
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner() || m_infiniteFuel) return;
        float fuel = GetFuel();
        if (fuel <= 0f) return;
        fuel = m_wet ? 0f : Mathf.Max(0f, fuel - dt / Mathf.Max(0.01f, m_secPerFuel));
        m_nview.GetZDO().Set(ZDOVars.s_fuel, fuel);
    }

    public float GetFuel() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) : 0f;
    public bool IsBurning() => m_infiniteFuel || (GetFuel() > 0f && !m_wet);

    /// <summary>E: adds one fuel from the user's inventory.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !user || !m_fuelItem || !m_nview || !m_nview.IsValid()) return false;
        if (GetFuel() > m_maxFuel - 1f) return false;
        Inventory inv = user.GetInventory();
        string fuel = m_fuelItem.m_itemData.m_shared.m_name;
        if (inv.CountItems(fuel, -1, true) <= 0) return false;
        inv.RemoveItem(fuel, 1, -1, true);
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Min(m_maxFuel, GetFuel() + 1f));
        return true;
    }
}
