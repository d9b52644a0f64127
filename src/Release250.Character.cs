using System;
using System.Linq;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static partial class Release250
    {
        /// <summary>The point the player sits at with SitAnywhere; moved to the player each time.</summary>
        private static GameObject seat;

        /// <summary>Sits down where the player stands, or gets up when already seated.</summary>
        internal static void SitAnywhere()
        {
            Player player = Plugin.Instance.RequirePlayer();
            if (player.IsAttached())
            {
                player.AttachStop();
                return;
            }
            if (!seat)
            {
                seat = new GameObject("Sit anywhere");
                UnityEngine.Object.DontDestroyOnLoad(seat);
            }
            seat.transform.SetPositionAndRotation(player.transform.position, player.transform.rotation);
            player.AttachStart(seat.transform);
        }

        /// <summary>Teleports to the nearest tombstone of the local player, 1 m above it.</summary>
        internal static void TeleportToTombstone()
        {
            Player player = Plugin.Instance.RequirePlayer();
            TombStone grave = WorldTools.Loaded<TombStone>()
                .Where(t => t && t.GetOwner() == player.GetPlayerID())
                .OrderBy(t => Vector3.Distance(t.transform.position, player.transform.position)).FirstOrDefault();
            if (!grave) throw new InvalidOperationException("You have no tombstone.");
            Plugin.Instance.Features.Teleport(grave.transform.position + Vector3.up);
        }
    }
}
