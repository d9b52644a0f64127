// Stand-in for the game's Utils: the prefab name of an instance (its name without "(Clone)").
using UnityEngine;

public static partial class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        return gameObject ? GetPrefabName(gameObject.name) : "";
    }

    public static string GetPrefabName(string name)
    {
        if (string.IsNullOrEmpty(name)) return "";
        int cut = name.IndexOf("(Clone)", System.StringComparison.Ordinal);
        if (cut >= 0) name = name.Substring(0, cut);
        int space = name.IndexOf(' ');
        return (space >= 0 ? name.Substring(0, space) : name).Trim();
    }
}
