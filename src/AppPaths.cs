using System.IO;
using UnityEngine;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Every file the mod writes lives under Root, a folder in Unity's persistent data path.
    /// </summary>
    internal static class AppPaths
    {
        /// <summary>
        /// Created on first use, so callers can write into it straight away.
        /// </summary>
        internal static string Root
        {
            get
            {
                string root = Path.Combine(Application.persistentDataPath, "ValheimAdminMenu");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        internal static string BlueprintsPath => Path.Combine(Root, "blueprints.json");

        /// <summary>
        /// Folder for exported .vbp files; BlueprintStore creates it when it exports.
        /// </summary>
        internal static string BlueprintsDir => Path.Combine(Root, "blueprints");
    }
}
