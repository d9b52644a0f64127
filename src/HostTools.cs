/*
 * Reports whether this instance runs as the server, or false before ZNet exists.
 */
namespace ValheimAdminMenu
{
    internal static class HostTools
    {
        internal static bool IsHost()
        {
            return ZNet.instance && ZNet.instance.IsServer();
        }
    }
}
