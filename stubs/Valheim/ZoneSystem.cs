// Stand-in for the game's ZoneSystem: the water level, the ground height, the world's vegetation and its placed locations.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ZoneSystem : MonoBehaviour
{
    [Serializable]
    public partial class ZoneLocation
    {
        public bool m_enable = true;
        public string m_prefabName = "";
    }

    [Serializable]
    public partial class ZoneVegetation
    {
        public GameObject m_prefab;
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    public static ZoneSystem instance;

    public float m_waterLevel = 30f;
    /// <summary>Every kind of location the world can hold; the host fills it.</summary>
    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();

    private readonly List<LocationInstance> m_locationInstances = new List<LocationInstance>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>The terrain height under a point, or 0 where there is no terrain.</summary>
    public float GetGroundHeight(Vector3 p)
    {
        Heightmap map = Heightmap.FindHeightmap(p);
        return map && map.GetWorldHeight(p, out float height) ? height : 0f;
    }

    /// <summary>Records where a location stands in the world; placed when its object exists.</summary>
    public void RegisterLocation(ZoneLocation location, Vector3 pos, bool generated)
    {
        if (location == null) throw new ArgumentNullException(nameof(location));
        m_locationInstances.Add(new LocationInstance { m_location = location, m_position = pos, m_placed = generated });
    }

    public List<LocationInstance> GetLocationList() => m_locationInstances;

    /// <summary>The registered location of that prefab name nearest to point (exact, case-sensitive name).</summary>
    public bool FindClosestLocation(string name, Vector3 point, out LocationInstance closest)
    {
        closest = default(LocationInstance);
        float best = float.MaxValue;
        bool found = false;
        foreach (LocationInstance li in m_locationInstances)
        {
            if (li.m_location == null || !li.m_location.m_enable || li.m_location.m_prefabName != name) continue;
            float d = Vector3.Distance(li.m_position, point);
            if (d >= best) continue;
            best = d;
            closest = li;
            found = true;
        }
        return found;
    }
}
