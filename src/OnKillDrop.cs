namespace ValheimAdminMenu
{
    /// <summary>
    /// An item queued to drop from the next creature the local player kills (Items tab, "On kill"
    /// destination). CharacterDropOnDeathPatch spawns it through SpawnPresets.Drop.
    /// </summary>
    internal sealed class OnKillDrop
    {
        internal string Prefab;
        internal int Amount = 1;
        internal int Quality = 1;
        internal string Crafter;
        internal bool NoCrafter;
        internal ItemEdits Edits;
    }
}
