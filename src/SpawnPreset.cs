using System;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Saved spawn settings for one item prefab. The edits apply only while enabled is set.
    /// </summary>
    [Serializable]
    internal sealed class SpawnPreset
    {
        public string prefab = "";
        public bool enabled;
        public int quality = 1;
        public bool noCrafter;
        public string crafter = "";
        public ItemEdits edits = new ItemEdits();
    }
}
