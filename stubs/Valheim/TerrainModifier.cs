// Stand-in for the game's TerrainModifier: a placed marker of a terrain change (registry of live instances and the paint kinds).
using System.Collections.Generic;
using UnityEngine;

public partial class TerrainModifier : MonoBehaviour
{
    public enum PaintType
    {
        Dirt,
        Cultivate,
        Paved,
        Reset,
        ClearVegetation
    }

    static readonly List<TerrainModifier> s_instances = new List<TerrainModifier>();

    /// <summary>Set on modifiers a player's tool made.</summary>
    public bool m_playerModifiction;

    private void Awake()
    {
        s_instances.Add(this);
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public static List<TerrainModifier> GetAllInstances() => s_instances;
}
