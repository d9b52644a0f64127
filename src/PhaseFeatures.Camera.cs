using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal sealed partial class PhaseFeatures
    {
        /// <summary>The camera and minimap whose own values are kept to scale from and restore.</summary>
        private GameCamera viewCamera;
        private float vanillaFov, vanillaDistance, vanillaBoatDistance;
        private Minimap zoomMap;
        private float vanillaMinZoom, vanillaMaxZoom, vanillaLargeZoom, vanillaSmallZoom;
        private bool hudHidden;

        /// <summary>
        /// Per frame (Plugin.Update): the HUD (hidden by HideHud and photo mode), the camera's
        /// field of view and distances scaled from its own, the body kept at the freecam while
        /// building from it, and the minimap zoom driven by Release250.MinimapZoom.
        /// </summary>
        internal void TickCamera(Player player)
        {
            bool hide = HideHud || PhotoMode;
            if ((hide || hudHidden) && Hud.instance && Hud.instance.m_rootObject) Hud.instance.m_rootObject.SetActive(!hide);
            hudHidden = hide;
            GameCamera cam = GameCamera.instance;
            if (cam)
            {
                if (cam != viewCamera)
                {
                    viewCamera = cam;
                    vanillaFov = cam.m_fov;
                    vanillaDistance = cam.m_maxDistance;
                    vanillaBoatDistance = cam.m_maxDistanceBoat;
                }
                cam.m_fov = vanillaFov * FovScale;
                float max = vanillaDistance * CameraDistance;
                // The current zoom keeps its place in the range: 3 of 6 m becomes 6 of 12 m.
                if (cam.m_maxDistance > 0f && max != cam.m_maxDistance) cam.m_distance *= max / cam.m_maxDistance;
                cam.m_maxDistance = max;
                cam.m_maxDistanceBoat = vanillaBoatDistance * BoatCameraDistance;
                // The eye goes where the freecam is, so pieces reach as far from it as from the
                // eye; the body falls back down afterwards (no fall damage while FreecamBuild).
                if (Freecam && FreecamBuild && player && GameCamera.InFreeFly())
                {
                    Transform eye = player.m_eye ? player.m_eye : player.transform;
                    player.transform.position += cam.transform.position - eye.position;
                    Rigidbody body = player.GetComponent<Rigidbody>();
                    if (body) body.velocity = Vector3.zero;
                }
            }
            Minimap map = Minimap.instance;
            if (!MinimapZoomControl || !map)
            {
                RestoreMinimap();
                return;
            }
            if (map != zoomMap)
            {
                RestoreMinimap();
                zoomMap = map;
                vanillaMinZoom = map.m_minZoom;
                vanillaMaxZoom = map.m_maxZoom;
                vanillaLargeZoom = map.m_largeZoom;
                vanillaSmallZoom = map.m_smallZoom;
            }
            // The bounds take in the slider's whole 0.5..2.5 range of the map's own zoom.
            map.m_minZoom = vanillaMinZoom * 0.5f;
            map.m_maxZoom = vanillaMaxZoom * 2.5f;
            map.m_largeZoom = vanillaLargeZoom * Release250.MinimapZoom;
            map.m_smallZoom = vanillaSmallZoom * Release250.MinimapZoom;
        }

        private void RestoreMinimap()
        {
            if (zoomMap)
            {
                zoomMap.m_minZoom = vanillaMinZoom;
                zoomMap.m_maxZoom = vanillaMaxZoom;
                zoomMap.m_largeZoom = vanillaLargeZoom;
                zoomMap.m_smallZoom = vanillaSmallZoom;
            }
            zoomMap = null;
        }

        /// <summary>On unload: the HUD, the camera's own values, free-fly, time and the minimap.</summary>
        internal void RestoreCamera()
        {
            if (hudHidden && Hud.instance && Hud.instance.m_rootObject) Hud.instance.m_rootObject.SetActive(true);
            hudHidden = false;
            if (viewCamera)
            {
                viewCamera.m_fov = vanillaFov;
                viewCamera.m_maxDistance = vanillaDistance;
                viewCamera.m_maxDistanceBoat = vanillaBoatDistance;
            }
            viewCamera = null;
            if (Freecam && GameCamera.InFreeFly()) GameCamera.instance.ToggleFreeFly();
            Freecam = false;
            if (PhotoMode && PhotoFreeze) Time.timeScale = 1f;
            PhotoMode = false;
            RestoreMinimap();
        }
    }

    /// <summary>
    /// The build keys (place, remove, rotate) work in free-fly while building from the freecam.
    /// </summary>
    [HarmonyPatch(typeof(Player), "UpdatePlacement")]
    internal static class FreecamBuildPatch
    {
        private static void Prefix(Player __instance, ref bool takeInput)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph != null && ph.Freecam && ph.FreecamBuild && __instance == Player.m_localPlayer && GameCamera.InFreeFly()) takeInput = true;
        }
    }
}
