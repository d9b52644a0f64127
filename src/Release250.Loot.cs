namespace ValheimAdminMenu
{
    internal static partial class Release250
    {
        /// <summary>Junk: trophies and miscellaneous items.</summary>
        internal static bool IsJunk(ItemDrop.ItemData item)
        {
            return item?.m_shared != null && (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy ||
                item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Misc);
        }

        /// <summary>Moves the junk in the bag into the nearby chests, by ChestInventory.DepositNearby's rules.</summary>
        internal static void DepositJunk() => ChestInventory.DepositNearby(Plugin.Instance, IsJunk);
    }
}
