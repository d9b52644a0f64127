using System.Linq;

namespace ValheimAdminMenu
{
    internal sealed partial class PhaseFeatures
    {
        /// <summary>
        /// Per frame (Plugin.Update): with AutoFeedTames, each hungry tame creature this peer owns
        /// within Release250.AutoFeedRadius of the player eats one of the foods it likes.
        /// </summary>
        internal void TickFarm(Player player)
        {
            if (!AutoFeedTames || !player) return;
            foreach (Character c in Character.GetAllCharacters().ToArray())
            {
                if (!c || !c.IsTamed() || c.IsDead() || !WorldTools.Nearby(c, player.transform.position, Release250.AutoFeedRadius)) continue;
                Tameable tame = c.GetComponent<Tameable>();
                ZNetView view = c.GetComponent<ZNetView>();
                ItemDrop food = c.GetComponent<MonsterAI>()?.m_consumeItems.FirstOrDefault(i => i);
                if (tame && tame.IsHungry() && view && view.IsOwner() && food) tame.OnConsumedItem(food.m_itemData);
            }
        }
    }
}
