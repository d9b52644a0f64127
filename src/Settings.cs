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

        private bool characterPending;

        private static string FilePath => Path.Combine(AppPaths.Root, "settings.json");

        /// <summary>
        /// A missing or unreadable file gives the defaults. Apply puts what was read into the
        /// running mod.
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
            Apply();
        }

        /// <summary>
        /// Writes a temp file first and swaps it in with a .bak, so a failed write leaves the last
        /// file whole. notify reports the save to the user.
        /// </summary>
        internal void Save(bool notify = false)
        {
            Capture();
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
            Apply();
        }

        /// <summary>
        /// Puts the saved character switches back once a local player exists (Tick waits for
        /// one), after PlayerFeatures has recorded that player's own values.
        /// </summary>
        internal void ApplyCharacterToggles()
        {
            characterPending = true;
            Tick(Player.m_localPlayer);
        }

        /// <summary>Per frame (Plugin.Update), after PlayerFeatures.Tick.</summary>
        internal void Tick(Player player)
        {
            if (!characterPending || !player) return;
            characterPending = false;
            Plugin.Instance.Features.Tick(player);
            Data.character.Apply(Plugin.Instance);
        }

        /// <summary>
        /// The menu language and, once the plugin is up, the menu key, scale, window position,
        /// hotkeys, VFX choices and ESP state into the running mod. The VFX choices preselect the
        /// effect and attach mode; nothing is attached until the user attaches it again.
        /// </summary>
        private void Apply()
        {
            MenuLanguage.ApplyPreference(Data.language);
            Plugin app = Plugin.Instance;
            if (!app) return;
            app.Hotkey = Rules.ValidHotkey((KeyCode)Data.menuKey) ? (KeyCode)Data.menuKey : KeyCode.Insert;
            app.UiScale = Data.uiScale;
            app.Menu?.SetPosition(Data.windowX, Data.windowY);
            HotkeyRegistry.ApplyBinds(Data.binds);
            VfxSuite.LoadPrefs(Data.vfxWeapon, Data.vfxFeet, Data.vfxSelected);
            app.Overlay?.RelinkSettings();
        }

        /// <summary>
        /// The running mod's state into Data. The character switches are read only while
        /// rememberPlayer is on and a player exists whose saved switches are not still waiting.
        /// </summary>
        private void Capture()
        {
            Plugin app = Plugin.Instance;
            if (!app) return;
            Data.menuKey = (int)app.Hotkey;
            Data.uiScale = app.UiScale;
            if (app.Menu != null)
            {
                Data.windowX = app.Menu.Position.x;
                Data.windowY = app.Menu.Position.y;
            }
            Data.binds = HotkeyRegistry.CaptureBinds();
            Data.vfxWeapon = VfxSuite.WeaponId;
            Data.vfxFeet = VfxSuite.FeetMovingId;
            Data.vfxSelected = VfxSuite.SelectedId;
            if (Data.rememberPlayer && Player.m_localPlayer && !characterPending)
                Data.character = CharacterToggles.Capture(app, Player.m_localPlayer);
        }

        private static SettingsData Repair(SettingsData data)
        {
            data.language = LocaleCodes.NormalizePreference(data.language);
            if (data.spawnPresets == null) data.spawnPresets = Array.Empty<SpawnPreset>();
            if (data.espFilters == null) data.espFilters = Array.Empty<EspFilter>();
            data.colors = SettingsData.Complete(data.colors, SettingsData.DefaultColors());
            data.espCategories = SettingsData.Complete(data.espCategories, new SettingsData().espCategories);
            if (data.character == null) data.character = new CharacterToggles();
            return data;
        }
    }
}
