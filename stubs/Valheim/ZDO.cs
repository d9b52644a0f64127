// Stand-in for the game's ZDO: one networked object's data, typed values by hashed key, its pose and its owner.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class ZDO
{
    /// <summary>
    /// Stub-only reverse map from key hash to the name it came from, so ToString can print names.
    /// Keys never passed as strings print as their number.
    /// </summary>
    static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

    public ZDOID m_uid;
    long m_owner;
    bool m_valid = true;
    Vector3 m_position;
    Quaternion m_rotation = Quaternion.identity;
    readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    readonly Dictionary<int, Vector3> m_vectors = new Dictionary<int, Vector3>();

    public ZDO(ZDOID uid, long owner, Vector3 position, Quaternion rotation)
    {
        m_uid = uid;
        m_owner = owner;
        m_position = position;
        m_rotation = rotation;
    }

    /// <summary>The uid of this peer: ZNet's, or 1 while there is no ZNet.</summary>
    internal static long LocalUID => ZNet.instance ? ZNet.instance.GetUID() : 1L;

    public bool IsValid() => m_valid;
    internal void Invalidate() => m_valid = false;
    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == LocalUID;

    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rot) => m_rotation = rot;

    public void Set(int hash, float value) => m_floats[hash] = value;
    public void Set(int hash, int value, bool okForNotOwner = false) => m_ints[hash] = value;
    public void Set(int hash, bool value) => m_ints[hash] = value ? 1 : 0;
    public void Set(int hash, long value) => m_longs[hash] = value;
    public void Set(int hash, string value) => m_strings[hash] = value ?? "";
    public void Set(int hash, Vector3 value) => m_vectors[hash] = value;

    public void Set(string name, float value) => Set(Key(name), value);
    public void Set(string name, int value) => Set(Key(name), value);
    public void Set(string name, bool value) => Set(Key(name), value);
    public void Set(string name, long value) => Set(Key(name), value);
    public void Set(string name, string value) => Set(Key(name), value);

    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int v) ? v : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int v) ? v != 0 : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out long v) ? v : defaultValue;
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out string v) ? v : defaultValue;
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => m_vectors.TryGetValue(hash, out Vector3 v) ? v : defaultValue;

    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(Key(name), defaultValue);
    public int GetInt(string name, int defaultValue = 0) => GetInt(Key(name), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(Key(name), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => GetLong(Key(name), defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(Key(name), defaultValue);

    /// <summary>True when the key holds a value of any type.</summary>
    internal bool Has(int hash) => m_floats.ContainsKey(hash) || m_ints.ContainsKey(hash) || m_longs.ContainsKey(hash)
        || m_strings.ContainsKey(hash) || m_vectors.ContainsKey(hash);

    /// <summary>
    /// The hash is the stable string hash the game uses. Recording the name is extra; when two
    /// names share a hash, the later one is printed.
    /// </summary>
    internal static int Key(string name)
    {
        int hash = StringExtensionMethods.GetStableHashCode(name);
        lock (s_names) s_names[hash] = name;
        return hash;
    }

    /// <summary>Key names known for printing: every name passed as a string (ZDOVars' too).</summary>
    static string Name(int hash)
    {
        lock (s_names) return s_names.TryGetValue(hash, out string n) ? n : hash.ToString();
    }

    /// <summary>Every value as "name=value", sorted by name.</summary>
    public override string ToString()
    {
        var parts = new List<string>();
        foreach (var p in m_floats) parts.Add(Name(p.Key) + "=" + p.Value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
        foreach (var p in m_ints) parts.Add(Name(p.Key) + "=" + p.Value);
        foreach (var p in m_longs) parts.Add(Name(p.Key) + "=" + p.Value);
        foreach (var p in m_strings) parts.Add(Name(p.Key) + "=\"" + p.Value + "\"");
        foreach (var p in m_vectors) parts.Add(Name(p.Key) + "=" + p.Value.ToString("0.##"));
        var sb = new StringBuilder();
        sb.Append("ZDO ").Append(m_uid).Append(" owner ").Append(m_owner);
        foreach (string part in parts.OrderBy(x => x, System.StringComparer.Ordinal)) sb.Append(' ').Append(part);
        return sb.ToString();
    }
}
