using System;
using UnityEngine;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Everything the settings file holds. Arrays are never null; Settings.Load repairs a file that
    /// leaves them out.
    /// </summary>
    [Serializable]
    internal sealed class SettingsData
    {
        // Interface.
        public string language = LocaleCodes.Auto;
        public bool tooltips = true;
        public bool blockGameInputs = true;
        /// <summary>Saves the settings whenever the menu closes.</summary>
        public bool autoSave = true;
        public bool rememberPlayer;
        /// <summary>The menu key as its KeyCode number.</summary>
        public int menuKey = (int)KeyCode.Insert;
        public float uiScale = 1f;
        /// <summary>The window's top-left in canvas units; -1, -1 centres it.</summary>
        public float windowX = -1f, windowY = -1f;
        public HotkeyBindData[] binds = Array.Empty<HotkeyBindData>();
        /// <summary>The character switches put back while rememberPlayer is on.</summary>
        public CharacterToggles character = new CharacterToggles();

        // VFX choices (VfxSuite.LoadPrefs).
        public string vfxWeapon = "", vfxFeet = "", vfxSelected = "";

        // Character and world.
        public float jumpMultiplier = 1f;
        public bool walkOnWater;
        public bool alwaysDay;
        public bool bypassDungeonGates;
        public bool plantEverything;

        // Camera.
        public bool fullbright;
        public float fullbrightIntensity = 1f;

        // Items.
        public SpawnPreset[] spawnPresets = Array.Empty<SpawnPreset>();

        // ESP overlay.
        public EspFilter[] espFilters = Array.Empty<EspFilter>();
        /// <summary>The overlay's own switches (Overlay.Enabled and Overlay.AutoPin read and write them).</summary>
        public bool espEnabled, espAutoPin;
        public float espRadius = 150f;
        public int espMaxLabels = 100;
        /// <summary>One switch per Overlay.Kind, in that order.</summary>
        public bool[] espCategories = { true, true, false, true, false, false, true, false };
        /// <summary>Seconds between scans for nearby objects.</summary>
        public float espRefresh = 0.5f;
        /// <summary>Shows the number of stacks beside a container's name.</summary>
        public bool espContainerCount = true;
        /// <summary>Lists a container's contents under its name.</summary>
        public bool espContainerItems;
        public int espContainerLines = 5;
        public bool espAvoidOverlap = true;
        public float espSpacing = 2f;
        public int espFont = 14;
        /// <summary>Shows the distance beside each label.</summary>
        public bool espDistance = true;
        public bool espOutline = true;
        public bool espBackground = true;
        public float espOpacity = 0.5f;
        /// <summary>Pixels added to a label's screen position, downward.</summary>
        public float espOffset;
        public bool espHideInMenu;
        /// <summary>One colour per Overlay.Kind, in that order.</summary>
        public Color[] colors = DefaultColors();

        /// <summary>
        /// Players, creatures, pickables, ore deposits, ground drops, locations, tombstones,
        /// containers.
        /// </summary>
        internal static Color[] DefaultColors()
        {
            return new[]
            {
                new Color(0.45f, 0.8f, 1f, 1f),
                new Color(1f, 0.4f, 0.35f, 1f),
                new Color(0.55f, 1f, 0.45f, 1f),
                new Color(1f, 0.75f, 0.3f, 1f),
                new Color(1f, 1f, 0.6f, 1f),
                new Color(0.8f, 0.6f, 1f, 1f),
                new Color(0.85f, 0.85f, 0.85f, 1f),
                new Color(0.95f, 0.65f, 0.35f, 1f)
            };
        }

        /// <summary>
        /// values itself when it has an entry for each default, else the defaults with values
        /// copied over their start.
        /// </summary>
        internal static T[] Complete<T>(T[] values, T[] defaults)
        {
            if (values != null && values.Length >= defaults.Length) return values;
            if (values != null) Array.Copy(values, defaults, values.Length);
            return defaults;
        }
    }
}
