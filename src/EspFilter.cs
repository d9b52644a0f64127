using System;

namespace ValheimAdminMenu
{
    /// <summary>
    /// One hidden prefab of one ESP category; category is an Overlay.Kind value.
    /// </summary>
    [Serializable]
    internal sealed class EspFilter
    {
        public int category;
        public string prefab = "";
    }
}
