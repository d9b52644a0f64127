using System;
using System.IO;
using UnityEngine;

namespace ValheimAdminMenu
{
    /// <summary>
    /// The mod's settings file, one JSON file under AppPaths.Root.
    /// </summary>
    internal sealed class Settings
    {
        internal SettingsData Data { get; private set; } = new SettingsData();

        private static string FilePath => Path.Combine(AppPaths.Root, "settings.json");

        /// <summary>
        /// A missing or unreadable file gives the defaults. The saved menu language is applied.
        /// </summary>
        internal void Load()
        {
            var data = new SettingsData();
            try
            {
                if (File.Exists(FilePath)) JsonUtility.FromJsonOverwrite(File.ReadAllText(FilePath), data);
            }
            catch (Exception e)
            {
                AppLog.Warning("Settings could not be read, using defaults: " + e.Message);
                data = new SettingsData();
            }
            Data = Repair(data);
            MenuLanguage.ApplyPreference(Data.language);
        }

        /// <summary>
        /// Writes a temp file first and swaps it in with a .bak, so a failed write leaves the last
        /// file whole. notify reports the save to the user.
        /// </summary>
        internal void Save(bool notify = false)
        {
            string path = FilePath;
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonUtility.ToJson(Data, true));
            if (File.Exists(path)) File.Replace(tmp, path, path + ".bak");
            else File.Move(tmp, path);
            if (notify && Plugin.Instance) Plugin.Instance.Report("Settings saved.");
        }

        /// <summary>
        /// Back to the defaults in memory; the file changes on the next save.
        /// </summary>
        internal void Reset()
        {
            Data = new SettingsData();
            MenuLanguage.ApplyPreference(Data.language);
        }

        internal void ApplyCharacterToggles()
        {
            throw new NotImplementedException();
        }

        private static SettingsData Repair(SettingsData data)
        {
            data.language = LocaleCodes.NormalizePreference(data.language);
            if (data.spawnPresets == null) data.spawnPresets = Array.Empty<SpawnPreset>();
            if (data.espFilters == null) data.espFilters = Array.Empty<EspFilter>();
            data.colors = SettingsData.CompleteColors(data.colors);
            return data;
        }
    }
}
