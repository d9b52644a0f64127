using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    /// <summary>
    /// With TpToPing on, the local player's map ping teleports the player 2 m above it, at the
    /// start of the next frame.
    /// </summary>
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.Ping))]
    internal static class TeleportToPingPatch
    {
        private static void Postfix(Vector3 pos)
        {
            Plugin app = Plugin.Instance;
            if (app && app.Phase.TpToPing) app.Enqueue(() => app.Features.Teleport(pos + Vector3.up * 2f));
        }
    }
}
