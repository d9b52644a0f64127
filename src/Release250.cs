using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Farming, copy and paste, building, camera and movement helpers the menu and the hotkeys
    /// call. The values are the menu's sliders and switches.
    /// </summary>
    internal static partial class Release250
    {
        /// <summary>
        /// One piece on the clipboard, relative to the copy origin.
        /// </summary>
        internal sealed class CopiedPiece
        {
            internal string Prefab;
            internal Vector3 LocalPos;
            internal Quaternion LocalRot = Quaternion.identity;
            internal Vector3 Scale = Vector3.one;
        }

        // Farming.
        internal static float AutoFeedRadius = 20f;
        internal static float FarmHealRadius = 20f;

        // Copy and paste.
        internal static readonly List<CopiedPiece> Clipboard = new List<CopiedPiece>();
        internal static Vector3? CornerA, CornerB;
        internal static bool CopyUseFeet, IncludeWorldStructures;
        internal static float PasteHeightOffset, PasteYaw, PasteNudgeX, PasteNudgeZ;
        /// <summary>Ground blend around a levelled paste, in metres; the same 6 m as the terrain brush.</summary>
        internal static float PasteFeather = 6f;
        internal static bool PasteLevelGround, PasteLevelPerPiece, LevelOnPlace;
        internal static bool PastePreviewActive { get; private set; }

        // Building.
        internal static float PieceScale = 1f;
        internal static float RepairHammerRadius = 10f;

        // Camera, map and mounts.
        /// <summary>0.5 is closest in, 2.5 farthest out.</summary>
        internal static float MinimapZoom = 1f;
        internal static bool MountNextArmed;

        internal static IEnumerable<KeyValuePair<string, string>> EnumerateVfx()
        {
            return VfxSuite.Enumerate();
        }

    }
}
