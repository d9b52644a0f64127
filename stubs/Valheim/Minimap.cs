// Stand-in for the game's Minimap: the explored-area grid around the player, the map pins, the local player's ping, and a saved copy of grid and pins.
using System.Collections.Generic;
using Splatform;
using UnityEngine;

public partial class Minimap : MonoBehaviour
{
    public enum PinType
    {
        Icon0,
        Icon1,
        Icon2,
        Icon3,
        Icon4,
        Death,
        Bed,
        Shout,
        Ping,
        Boss,
        Player,
        None
    }

    public partial class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
    }

    public static Minimap instance;

    /// <summary>Explored cells per side; the grid is centred on the world origin.</summary>
    public int m_textureSize = 256;
    /// <summary>Metres per explored cell.</summary>
    public float m_pixelSize = 64f;
    public float m_exploreRadius = 100f;
    public float m_minZoom = 0.01f;
    public float m_maxZoom = 1f;
    public float m_largeZoom = 0.1f;
    public float m_smallZoom = 0.01f;
    /// <summary>Seconds a ping stays on the map.</summary>
    public float m_pingDuration = 8f;

    private readonly List<PinData> m_pins = new List<PinData>();
    private bool[] m_explored;
    private float m_exploreTimer;
    private PinData m_ping;
    private float m_pingTimer;

    private void Awake()
    {
        instance = this;
        m_explored = new bool[m_textureSize * m_textureSize];
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Once a second the area around the local player becomes explored.</summary>
    private void Update()
    {
        UpdatePing(Time.deltaTime);
        m_exploreTimer += Time.deltaTime;
        if (m_exploreTimer < 1f) return;
        m_exploreTimer = 0f;
        if (Player.m_localPlayer) Explore(Player.m_localPlayer.transform.position, m_exploreRadius);
        m_smallZoom = Mathf.Clamp(m_smallZoom, m_minZoom, m_maxZoom);
        m_largeZoom = Mathf.Clamp(m_largeZoom, m_minZoom, m_maxZoom);
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L, PlatformUserID author = default(PlatformUserID))
    {
        var pin = new PinData { m_pos = pos, m_type = type, m_name = name ?? "", m_save = save };
        m_pins.Add(pin);
        return pin;
    }

    public List<PinData> GetPins() => m_pins;

    /// <summary>The game pings where the big map is clicked; having no map view, the MapPing
    /// button pings the point the crosshair aims at. The ping goes after m_pingDuration.</summary>
    private void UpdatePing(float dt)
    {
        if (m_ping != null && (m_pingTimer -= dt) <= 0f)
        {
            RemovePin(m_ping);
            m_ping = null;
        }
        Player player = Player.m_localPlayer;
        Transform view = Attack.ViewTransform();
        if (player && view && ZInput.GetButtonDown("MapPing") && Character.Raycast(view.position, view.forward, 1000f, player.gameObject, out RaycastHit hit))
            Ping(hit.point);
    }

    /// <summary>The local player's ping at pos: a Ping pin named after the player, not saved.</summary>
    public void Ping(Vector3 pos)
    {
        if (m_ping != null) RemovePin(m_ping);
        m_ping = AddPin(pos, PinType.Ping, Player.m_localPlayer ? Player.m_localPlayer.GetPlayerName() : "", false, false);
        m_pingTimer = m_pingDuration;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
    }

    /// <summary>Marks every cell within radius of p explored; true when any was new.</summary>
    public bool Explore(Vector3 p, float radius)
    {
        bool changed = false;
        int r = Mathf.CeilToInt(radius / m_pixelSize);
        WorldToCell(p, out int cx, out int cy);
        for (int y = cy - r; y <= cy + r; y++)
        for (int x = cx - r; x <= cx + r; x++)
        {
            if (x < 0 || y < 0 || x >= m_textureSize || y >= m_textureSize) continue;
            if ((x - cx) * (x - cx) + (y - cy) * (y - cy) > r * r) continue;
            int i = y * m_textureSize + x;
            if (m_explored[i]) continue;
            m_explored[i] = true;
            changed = true;
        }
        return changed;
    }

    public void ExploreAll()
    {
        for (int i = 0; i < m_explored.Length; i++) m_explored[i] = true;
    }

    /// <summary>The game saves grid and pins with the character; nothing here reads them back.</summary>
    public void SaveMapData()
    {
    }

    private void WorldToCell(Vector3 p, out int x, out int y)
    {
        x = Mathf.FloorToInt(p.x / m_pixelSize) + m_textureSize / 2;
        y = Mathf.FloorToInt(p.z / m_pixelSize) + m_textureSize / 2;
    }
}
