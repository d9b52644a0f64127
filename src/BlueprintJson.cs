using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimAdminMenu
{
    /// <summary>
    /// The saved blueprint library: every blueprint the user kept.
    /// </summary>
    [Serializable]
    internal sealed class BlueprintLibrary
    {
        public int version = 1;
        public List<BlueprintRecord> blueprints = new List<BlueprintRecord>();
    }

    /// <summary>
    /// One blueprint; also the whole content of an exported .vbp file. savedUtc is ISO 8601.
    /// </summary>
    [Serializable]
    internal sealed class BlueprintRecord
    {
        public string name = "";
        public string savedUtc = "";
        public int pieceCount;
        public BlueprintPieceDto[] pieces = Array.Empty<BlueprintPieceDto>();
    }

    /// <summary>
    /// One piece relative to the copy origin: position, rotation quaternion and scale, where a
    /// scale component of 0 means 1.
    /// </summary>
    [Serializable]
    internal sealed class BlueprintPieceDto
    {
        public string prefab = "";
        public float x, y, z;
        public float qx, qy, qz, qw;
        public float sx, sy, sz;
    }

    /// <summary>
    /// Reads and writes blueprints as JSON with JsonUtility, like the mod's other files.
    /// </summary>
    internal static class BlueprintJson
    {
        /// <summary>
        /// Null when the text is not a JSON object, so ImportFile can go on to "Unrecognized
        /// blueprint file format." Other JSON objects parse with no blueprints.
        /// </summary>
        internal static BlueprintLibrary ParseLibrary(string json) => Parse<BlueprintLibrary>(json);

        internal static string WriteLibrary(BlueprintLibrary library)
        {
            if (library == null) throw new ArgumentNullException(nameof(library));
            return JsonUtility.ToJson(library);
        }

        internal static string WriteRecord(BlueprintRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            return JsonUtility.ToJson(record);
        }

        /// <summary>
        /// Null when the text is not a JSON object; never throws, since ImportFile tries every
        /// format in turn. A library file parses to a record with no name and no pieces.
        /// </summary>
        internal static BlueprintRecord ParseRecord(string json) => Parse<BlueprintRecord>(json);

        private static T Parse<T>(string json) where T : class
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                return JsonUtility.FromJson<T>(json);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
