// Stand-in for the game's CraftingStation: a workbench or forge; usable under a roof, with a level kept in its ZDO and a build range.
using System.Collections.Generic;
using UnityEngine;

public partial class CraftingStation : MonoBehaviour
{
    static readonly List<CraftingStation> s_allStations = new List<CraftingStation>();

    public string m_name = "";
    /// <summary>Pieces that need this station are buildable within this range of it.</summary>
    public float m_rangeBuild = 20f;
    public bool m_craftRequireRoof = true;
    /// <summary>An upgrader station improves items rather than crafting them.</summary>
    public bool m_upgrader;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_allStations.Add(this);
    }

    private void OnDestroy()
    {
        s_allStations.Remove(this);
    }

    /// <summary>False (with a message to the player) when the station needs a roof and has none.</summary>
    public bool CheckUsable(Player player, bool showMessage)
    {
        if (m_craftRequireRoof && !EnvMan.IsCovered(transform.position + Vector3.up * 0.5f, 30f, gameObject))
        {
            if (showMessage) Debug.Log("$msg_stationneedroof");
            return false;
        }
        return true;
    }

    /// <summary>The station's level (1 unless its ZDO says otherwise).</summary>
    public int GetLevel()
    {
        return m_nview && m_nview.IsValid() ? Mathf.Max(1, m_nview.GetZDO().GetInt(ZDOVars.s_level, 1)) : 1;
    }

    /// <summary>The station with that name whose build range reaches point, or null.</summary>
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation s in s_allStations)
            if (s && s.m_name == name && Vector3.Distance(s.transform.position, point) < s.m_rangeBuild) return s;
        return null;
    }
}
