// Stand-in for the game's Plant: a sapling or crop that, while healthy, grows into one of its grown prefabs once the grow time has passed since planting (s_plantTime in its ZDO).
using System;
using UnityEngine;

public partial class Plant : MonoBehaviour
{
    public enum Status
    {
        Healthy,
        NoSpace,
        NotCultivated,
        WrongBiome,
        TooHot,
        TooCold
    }

    public string m_name = "Plant";
    /// <summary>Seconds of game time to grow, between m_growTime and m_growTimeMax.</summary>
    public float m_growTime = 10f;
    public float m_growTimeMax = 20f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_minScale = 1f;
    public float m_maxScale = 1f;
    /// <summary>Other plants closer than this stop it growing.</summary>
    public float m_growRadius = 1f;
    public bool m_needCultivatedGround;
    public bool m_destroyIfCantGrow;
    public bool m_tolerateCold;
    public bool m_tolerateHeat;
    /// <summary>Where it grows; None means anywhere.</summary>
    public Heightmap.Biome m_biome = Heightmap.Biome.None;

    private ZNetView m_nview;
    private Status m_status = Status.Healthy;
    private float m_updateTimer;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner() && m_nview.GetZDO().GetLong(ZDOVars.s_plantTime, 0L) == 0L)
            m_nview.GetZDO().Set(ZDOVars.s_plantTime, ZNet.NowTicks);
    }

    /// <summary>Once a second of game time.</summary>
    private void Update()
    {
        m_updateTimer += Time.deltaTime;
        if (m_updateTimer < 1f) return;
        m_updateTimer = 0f;
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        double timeSincePlanted = TimeSincePlanted();
        UpdateHealth(timeSincePlanted);
        if (m_status != Status.Healthy)
        {
            if (m_destroyIfCantGrow) m_nview.Destroy();
            return;
        }
        if (timeSincePlanted > GetGrowTime()) Grow();
    }

    /// <summary>Seconds of world time since planting (negative when planted in the future).</summary>
    private double TimeSincePlanted()
    {
        long planted = m_nview.GetZDO().GetLong(ZDOVars.s_plantTime, ZNet.NowTicks);
        return (ZNet.NowTicks - planted) / (double)TimeSpan.TicksPerSecond;
    }

    /// <summary>This plant's grow time: between m_growTime and m_growTimeMax, fixed by where it stands.</summary>
    private float GetGrowTime()
    {
        Vector3 p = transform.position;
        int seed = Mathf.RoundToInt(p.x * 10f) * 73856093 ^ Mathf.RoundToInt(p.z * 10f) * 19349663;
        float t = (float)new System.Random(seed).NextDouble();
        return Mathf.Lerp(m_growTime, Mathf.Max(m_growTime, m_growTimeMax), t);
    }

    /// <summary>Checks soil, room, biome and temperature.</summary>
    private void UpdateHealth(double timeSincePlanted)
    {
        Vector3 pos = transform.position;
        Heightmap map = Heightmap.FindHeightmap(pos);
        Heightmap.Biome biome = map ? map.GetBiome(pos) : Heightmap.Biome.None;
        if (m_needCultivatedGround && (!map || !map.IsCultivated(pos))) m_status = Status.NotCultivated;
        else if (HaveNeighbour()) m_status = Status.NoSpace;
        else if (m_biome != Heightmap.Biome.None && (biome & m_biome) == 0) m_status = Status.WrongBiome;
        else if (!m_tolerateCold && (biome == Heightmap.Biome.Mountain || biome == Heightmap.Biome.DeepNorth)) m_status = Status.TooCold;
        else if (!m_tolerateHeat && biome == Heightmap.Biome.AshLands) m_status = Status.TooHot;
        else m_status = Status.Healthy;
    }

    bool HaveNeighbour()
    {
        if (m_growRadius <= 0f) return false;
        foreach (Plant other in FindObjectsByType<Plant>(FindObjectsSortMode.None))
            if (other && other != this && Vector3.Distance(other.transform.position, transform.position) < m_growRadius) return true;
        return false;
    }

    public Status GetStatus() => m_status;

    /// <summary>Replaces the plant with a grown prefab (chosen and scaled by where it stands) and returns it.</summary>
    private GameObject Grow()
    {
        if (m_grownPrefabs == null || m_grownPrefabs.Length == 0) return null;
        Vector3 p = transform.position;
        var random = new System.Random(Mathf.RoundToInt(p.x * 10f) * 31 + Mathf.RoundToInt(p.z * 10f));
        GameObject prefab = m_grownPrefabs[random.Next(m_grownPrefabs.Length)];
        if (!prefab) return null;
        GameObject grown = Instantiate(prefab, p, transform.rotation);
        float scale = Mathf.Lerp(m_minScale, m_maxScale, (float)random.NextDouble());
        ZNetView view = grown.GetComponent<ZNetView>();
        if (view && view.IsValid()) view.SetLocalScale(grown.transform.localScale * scale);
        else grown.transform.localScale = grown.transform.localScale * scale;
        m_nview.Destroy();
        return grown;
    }
}
