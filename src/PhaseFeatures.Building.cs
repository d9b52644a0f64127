namespace ValheimAdminMenu
{
    internal sealed partial class PhaseFeatures
    {
        /// <summary>The hotkey's one-shot repair of damaged pieces within the hammer repair radius.</summary>
        internal void RepairNearby()
        {
            Release250.RepairAoe(Plugin.Instance.RequirePlayer(), Release250.RepairHammerRadius, false);
        }
    }
}
