// Stand-in for the game's ClutterSystem: the grass layer; areas whose grass must be rebuilt are queued and rebuilt (counted, as nothing is drawn) each frame.
using System.Collections.Generic;
using UnityEngine;

public partial class ClutterSystem : MonoBehaviour
{
    public static ClutterSystem instance;

    private readonly List<KeyValuePair<Vector3, float>> m_resetAreas = new List<KeyValuePair<Vector3, float>>();
    private int m_rebuilt;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void LateUpdate()
    {
        m_rebuilt += m_resetAreas.Count;
        m_resetAreas.Clear();
    }

    /// <summary>Queues the grass in a circle for rebuilding.</summary>
    public void ResetGrass(Vector3 center, float radius)
    {
        m_resetAreas.Add(new KeyValuePair<Vector3, float>(center, radius));
    }

    /// <summary>Grass areas rebuilt or queued since the world started.</summary>
    public int GetRebuildCount() => m_rebuilt + m_resetAreas.Count;
}
