using System;
using System.Linq;
using UnityEngine;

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

        /// <summary>
        /// Moves the junk in the bag (never an equipped item) into the nearby chests, in
        /// ChestInventory's radius and order.
        /// </summary>
        internal static void DepositJunk()
        {
            Plugin app = Plugin.Instance;
            Player player = app.RequirePlayer();
            app.RequireWorld();
            float r = Mathf.Clamp(ChestInventory.Radius, 1f, 50f);
            var chests = ChestInventory.NearbyAccessible(player, r);
            if (chests.Count == 0) throw new InvalidOperationException("No accessible nearby chests within " + r.ToString("0.#") + " m.");
            Inventory bag = player.GetInventory();
            var junk = bag.GetAllItems().Where(i => IsJunk(i) && !player.IsItemEquiped(i)).ToList();
            if (junk.Count == 0) throw new InvalidOperationException("No junk in the inventory.");
            int moved = 0, stacks = 0;
            foreach (ItemDrop.ItemData item in junk)
            {
                int before = item.m_stack;
                if (!ChestInventory.TryMoveToChests(bag, item, chests, true) && !ChestInventory.TryMoveToChests(bag, item, chests, false)) continue;
                moved += before;
                stacks++;
            }
            app.Report("Deposited " + moved + " junk items (" + stacks + " stacks) into " + chests.Count + " chest(s) within " +
                r.ToString("0.#") + " m" + (stacks < junk.Count ? "; " + (junk.Count - stacks) + " did not fit." : "."));
        }
    }
}
