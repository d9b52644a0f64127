using System;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static partial class Release250
    {
        /// <summary>Turns the game camera's own free-fly on or off.</summary>
        internal static void SetFreecam(bool on)
        {
            GameCamera cam = GameCamera.instance;
            if (!cam) throw new InvalidOperationException("No game camera.");
            if (GameCamera.InFreeFly() != on) cam.ToggleFreeFly();
            Plugin.Instance.Phase.Freecam = on;
        }

        /// <summary>
        /// Photo mode hides the HUD (PhaseFeatures.TickCamera); with PhotoFreeze on it near-pauses
        /// time while it lasts, as the freeze row does.
        /// </summary>
        internal static void SetPhotoMode(bool on)
        {
            PhaseFeatures p = Plugin.Instance.Phase;
            p.PhotoMode = on;
            if (p.PhotoFreeze) Time.timeScale = on ? 0.0001f : 1f;
        }
    }
}
