// Stand-in for the game's ZNetScene: the registry of network prefabs by name and of the live ZNetViews by their ZDO.
using System.Collections.Generic;
using UnityEngine;

public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    /// <summary>Every network prefab; the host fills it.</summary>
    public List<GameObject> m_prefabs = new List<GameObject>();

    private readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();
    private readonly Dictionary<ZDOID, ZDO> m_zdos = new Dictionary<ZDOID, ZDO>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private int m_indexedCount = -1;
    private uint m_nextId;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        return GetPrefab(StringExtensionMethods.GetStableHashCode(name));
    }

    public GameObject GetPrefab(int hash)
    {
        // The index follows m_prefabs, which callers may extend after Awake.
        if (m_indexedCount != m_prefabs.Count)
        {
            m_namedPrefabs.Clear();
            foreach (GameObject prefab in m_prefabs)
                if (prefab) m_namedPrefabs[StringExtensionMethods.GetStableHashCode(prefab.name)] = prefab;
            m_indexedCount = m_prefabs.Count;
        }
        return m_namedPrefabs.TryGetValue(hash, out GameObject found) && found ? found : null;
    }

    /// <summary>Destroys a networked object with its ZDO; other objects are simply destroyed.</summary>
    public void Destroy(GameObject go)
    {
        if (!go) return;
        ZNetView view = go.GetComponent<ZNetView>();
        if (view && view.GetZDO() != null)
        {
            ZDO zdo = view.GetZDO();
            RemoveInstance(view);
            zdo.Invalidate();
            view.ResetZDO();
        }
        Object.Destroy(go);
    }

    /// <summary>Destroys go through the scene (with its ZDO) when there is one.</summary>
    internal static void Remove(GameObject go)
    {
        if (instance) instance.Destroy(go);
        else Object.Destroy(go);
    }

    public GameObject FindInstance(ZDOID id)
    {
        return m_zdos.TryGetValue(id, out ZDO zdo) && m_instances.TryGetValue(zdo, out ZNetView view) && view ? view.gameObject : null;
    }

    internal ZDO CreateZDO(ZNetView view)
    {
        Transform t = view.transform;
        var zdo = new ZDO(new ZDOID(ZDO.LocalUID, ++m_nextId), ZDO.LocalUID, t.position, t.rotation);
        m_instances[zdo] = view;
        m_zdos[zdo.m_uid] = zdo;
        return zdo;
    }

    internal void RemoveInstance(ZNetView view)
    {
        ZDO zdo = view.GetZDO();
        if (zdo == null) return;
        m_instances.Remove(zdo);
        m_zdos.Remove(zdo.m_uid);
    }

    /// <summary>A clone's name without the "(Clone)" suffixes.</summary>
    internal static string PrefabName(string name)
    {
        int cut = name.IndexOf("(Clone)", System.StringComparison.Ordinal);
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }
}
