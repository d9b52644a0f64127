// Stand-in for UnityEngine.Resources and AssetBundle (no bundle format is read, so a bundle holds no assets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Every live object of the type: scene objects, inactive ones and prefab assets.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().Where(o => !o.destroyed).ToArray();
    }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly List<Object> assets = new List<Object>();
        string path;

        AssetBundle() { }

        /// <summary>Null when the file does not exist or a bundle from the same file is still
        /// loaded; otherwise a bundle (with no assets: the stand-in cannot read their data).</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            string full = Path.GetFullPath(path);
            loaded.RemoveAll(b => !b);
            if (loaded.Any(b => b.path == full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { path = full, name = Path.GetFileName(full) };
            loaded.Add(bundle);
            return bundle;
        }

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().Where(a => a).ToArray();
    }
}
