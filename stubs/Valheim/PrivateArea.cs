// Stand-in for the game's PrivateArea: a ward; while enabled it keeps everyone but its builder and the players it permits from using things within its radius.
using System.Collections.Generic;
using UnityEngine;

public partial class PrivateArea : MonoBehaviour
{
    static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();

    public float m_radius = 32f;

    private ZNetView m_nview;
    private Piece m_piece;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        s_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        s_allAreas.Remove(this);
    }

    public bool IsEnabled() => m_nview && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_enabled, true);

    /// <summary>Its builder, or a player in the ZDO's comma list of permitted ids.</summary>
    public bool IsPermitted(long playerID)
    {
        if (m_piece && m_piece.GetCreator() == playerID) return true;
        if (!m_nview || !m_nview.IsValid()) return false;
        foreach (string id in m_nview.GetZDO().GetString(ZDOVars.s_permitted).Split(','))
            if (id == playerID.ToString()) return true;
        return false;
    }

    bool Covers(Vector3 point, float radius)
    {
        Vector3 d = transform.position - point;
        d.y = 0f;
        return d.magnitude < m_radius + radius;
    }

    /// <summary>
    /// False when an enabled ward that the local player is not permitted in covers the point
    /// (within radius). flash (a visual cue) and wardCheck do not change the answer here.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        Player player = Player.m_localPlayer;
        long id = player ? player.GetPlayerID() : 0L;
        foreach (PrivateArea area in s_allAreas)
        {
            if (!area || !area.IsEnabled() || !area.Covers(point, radius)) continue;
            if (!area.IsPermitted(id)) return false;
        }
        return true;
    }
}
