// Stand-in for the game's Heightmap: one square terrain tile, a grid of vertex heights plus its terrain compiler's changes, built into a mesh collider so raycasts hit the ground.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        BlackForest = 2,
        Swamp = 4,
        Mountain = 8,
        Plains = 16,
        Mistlands = 32,
        AshLands = 64,
        DeepNorth = 128,
        Ocean = 256
    }

    static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();

    /// <summary>Cells per side; the grid has m_width + 1 vertices per side, centred on the transform.</summary>
    public int m_width = 64;
    /// <summary>Metres per cell.</summary>
    public float m_scale = 1f;
    public Biome m_biome = Biome.Meadows;
    /// <summary>Base vertex heights relative to the transform, row-major (y * (m_width + 1) + x); null is flat.</summary>
    public float[] m_heights;

    private TerrainComp m_terrainCompiler;
    private Mesh m_mesh;
    private MeshCollider m_collider;
    private int m_pokeFrames;

    private void Awake()
    {
        int count = (m_width + 1) * (m_width + 1);
        if (m_heights == null || m_heights.Length != count)
        {
            float[] heights = new float[count];
            if (m_heights != null) Array.Copy(m_heights, heights, Math.Min(count, m_heights.Length));
            m_heights = heights;
        }
        gameObject.layer = LayerMask.NameToLayer("terrain");
        m_collider = GetComponent<MeshCollider>() ?? gameObject.AddComponent<MeshCollider>();
        s_heightmaps.Add(this);
        Regenerate();
    }

    private void OnDestroy()
    {
        s_heightmaps.Remove(this);
    }

    private void Update()
    {
        if (m_pokeFrames > 0 && --m_pokeFrames == 0) Regenerate();
    }

    /// <summary>Adds every tile whose square comes within radius of point (in XZ).</summary>
    public static void FindHeightmap(Vector3 point, float radius, List<Heightmap> heightmaps)
    {
        foreach (Heightmap map in s_heightmaps)
        {
            if (!map || !map.isActiveAndEnabled) continue;
            float half = map.m_width * map.m_scale * 0.5f;
            Vector3 c = map.transform.position;
            float dx = Mathf.Max(0f, Mathf.Abs(point.x - c.x) - half);
            float dz = Mathf.Max(0f, Mathf.Abs(point.z - c.z) - half);
            if (dx * dx + dz * dz <= radius * radius && !heightmaps.Contains(map)) heightmaps.Add(map);
        }
    }

    public static Heightmap FindHeightmap(Vector3 point)
    {
        var maps = new List<Heightmap>();
        FindHeightmap(point, 0f, maps);
        return maps.Count > 0 ? maps[0] : null;
    }

    /// <summary>This tile's terrain compiler, created (as a networked object) on first use.</summary>
    public TerrainComp GetAndCreateTerrainCompiler()
    {
        if (m_terrainCompiler) return m_terrainCompiler;
        GameObject prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab("_TerrainCompiler") : null;
        GameObject go;
        if (prefab) go = Instantiate(prefab, transform.position, Quaternion.identity);
        else
        {
            go = new GameObject("_TerrainCompiler");
            go.transform.position = transform.position;
            go.AddComponent<ZNetView>();
            go.AddComponent<TerrainComp>();
        }
        return m_terrainCompiler = go.GetComponent<TerrainComp>();
    }

    internal TerrainComp GetTerrainCompiler() => m_terrainCompiler;
    internal void SetTerrainCompiler(TerrainComp comp) => m_terrainCompiler = comp;

    /// <summary>A vertex height relative to the transform: the base height plus the compiler's level and smooth changes.</summary>
    public float GetHeight(int x, int y)
    {
        int n = m_width + 1;
        x = Mathf.Clamp(x, 0, m_width);
        y = Mathf.Clamp(y, 0, m_width);
        int index = y * n + x;
        float h = m_heights[index];
        if (m_terrainCompiler) h += m_terrainCompiler.HeightDelta(index);
        return h;
    }

    /// <summary>The world height of the ground at a point (bilinear between vertices); false off the tile.</summary>
    public bool GetWorldHeight(Vector3 worldPos, out float height)
    {
        height = 0f;
        float half = m_width * m_scale * 0.5f;
        Vector3 c = transform.position;
        float fx = (worldPos.x - c.x + half) / m_scale, fy = (worldPos.z - c.z + half) / m_scale;
        if (fx < 0f || fy < 0f || fx > m_width || fy > m_width) return false;
        int x0 = Mathf.Min((int)fx, m_width - 1), y0 = Mathf.Min((int)fy, m_width - 1);
        float tx = fx - x0, ty = fy - y0;
        float a = Mathf.Lerp(GetHeight(x0, y0), GetHeight(x0 + 1, y0), tx);
        float b = Mathf.Lerp(GetHeight(x0, y0 + 1), GetHeight(x0 + 1, y0 + 1), tx);
        height = c.y + Mathf.Lerp(a, b, ty);
        return true;
    }

    /// <summary>The world position (at the transform's height) of a paint-mask cell, which shares the vertex grid.</summary>
    public Vector3 VertexMaskToWorld(int x, int y)
    {
        return transform.position + new Vector3((x - m_width / 2f) * m_scale, 0f, (y - m_width / 2f) * m_scale);
    }

    public Biome GetBiome(Vector3 point) => m_biome;

    /// <summary>True where the nearest vertex carries cultivated paint.</summary>
    public bool IsCultivated(Vector3 worldPos)
    {
        if (!m_terrainCompiler) return false;
        float half = m_width * m_scale * 0.5f;
        int x = Mathf.Clamp(Mathf.RoundToInt((worldPos.x - transform.position.x + half) / m_scale), 0, m_width);
        int y = Mathf.Clamp(Mathf.RoundToInt((worldPos.z - transform.position.z + half) / m_scale), 0, m_width);
        return m_terrainCompiler.IsCultivated(y * (m_width + 1) + x);
    }

    /// <summary>Rebuilds the collider mesh after delay frames, or at once when immediate or delay is 0.</summary>
    public void Poke(int delay, bool immediate)
    {
        if (immediate || delay <= 0) { m_pokeFrames = 0; Regenerate(); }
        else m_pokeFrames = Math.Max(m_pokeFrames, delay);
    }

    /// <summary>Builds the ground mesh from the current heights and gives it to the collider.</summary>
    private void Regenerate()
    {
        int n = m_width + 1;
        var vertices = new Vector3[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
                vertices[y * n + x] = new Vector3((x - m_width / 2f) * m_scale, GetHeight(x, y), (y - m_width / 2f) * m_scale);
        var triangles = new int[m_width * m_width * 6];
        int t = 0;
        for (int y = 0; y < m_width; y++)
            for (int x = 0; x < m_width; x++)
            {
                int i = y * n + x;
                triangles[t++] = i; triangles[t++] = i + n; triangles[t++] = i + 1;
                triangles[t++] = i + 1; triangles[t++] = i + n; triangles[t++] = i + n + 1;
            }
        if (m_mesh == null) m_mesh = new Mesh();
        m_mesh.vertices = vertices;
        m_mesh.triangles = triangles;
        m_mesh.RecalculateBounds();
        m_collider.sharedMesh = null;
        m_collider.sharedMesh = m_mesh;
    }
}
