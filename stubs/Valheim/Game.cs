// Stand-in for the game's Game: the running world session: world level and skill gain rate, spawning the local player, and answering "where is the nearest location" requests with map pins.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Game : MonoBehaviour
{
    public static Game instance;
    /// <summary>The world's difficulty level; items made now carry it.</summary>
    public static int m_worldLevel;
    /// <summary>Multiplies every skill raise.</summary>
    public static float m_skillGainRate = 1f;

    /// <summary>The prefab SpawnPlayer instantiates; the host sets it.</summary>
    public GameObject m_playerPrefab;

    private readonly List<Action> m_pendingResponses = new List<Action>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Replies arrive one frame after the request, as a server's answer would.</summary>
    private void Update()
    {
        if (m_pendingResponses.Count == 0) return;
        var due = m_pendingResponses.ToArray();
        m_pendingResponses.Clear();
        foreach (Action reply in due) reply();
    }

    /// <summary>Creates the local player at position; it is spawned (OnSpawned) on its first frame.</summary>
    public Player SpawnPlayer(Vector3 position)
    {
        if (!m_playerPrefab) throw new InvalidOperationException("Game.m_playerPrefab is not set.");
        GameObject go = Instantiate(m_playerPrefab, position, Quaternion.identity);
        Player player = go.GetComponent<Player>();
        player.SetLocalPlayer();
        return player;
    }

    /// <summary>Asks for the location of that prefab name nearest to point; the reply puts a pin of
    /// pinType named pinName on the map (with discoverAll, one for every such location).</summary>
    public void DiscoverClosestLocation(string name, Vector3 point, string pinName, int pinType, bool showMap = true, bool discoverAll = false)
    {
        ZoneSystem zones = ZoneSystem.instance;
        if (!zones) return;
        var found = new List<Vector3>();
        if (discoverAll)
        {
            foreach (ZoneSystem.LocationInstance li in zones.GetLocationList())
                if (li.m_location != null && li.m_location.m_enable && li.m_location.m_prefabName == name) found.Add(li.m_position);
        }
        else if (zones.FindClosestLocation(name, point, out ZoneSystem.LocationInstance closest))
        {
            found.Add(closest.m_position);
        }
        foreach (Vector3 pos in found)
            m_pendingResponses.Add(() => RPC_DiscoverLocationResponse(0L, pinName, pinType, pos, showMap));
    }

    private void RPC_DiscoverLocationResponse(long sender, string pinName, int pinType, Vector3 pos, bool showMap)
    {
        if (!Minimap.instance) return;
        Minimap.instance.AddPin(pos, (Minimap.PinType)pinType, pinName, true, false);
        if (Player.m_localPlayer) Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Location discovered: " + pinName);
    }
}
