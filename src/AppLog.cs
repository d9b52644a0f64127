/*
 * Sends messages to Unity's log at three severity levels, putting the same bracketed prefix in
 * front of each so lines from this menu stand out among the game's own.
 */
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static class AppLog
    {
        private const string Prefix = "[ValheimAdminMenu] ";

        internal static void Info(string message)
        {
            Debug.Log(Prefix + message);
        }

        internal static void Warning(string message)
        {
            Debug.LogWarning(Prefix + message);
        }

        internal static void Error(string message)
        {
            Debug.LogError(Prefix + message);
        }
    }
}
