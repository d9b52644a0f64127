/*
 * Drives the admin menu's build options through TestHost the way a user would, then checks the
 * player's bag, chests, pieces and prefabs either directly or through the host's "state" and
 * "screen" text. Each test opens a fresh session on the pages it needs, switches options by row
 * caption, and walks the player to fixed coordinates in front of the workbench, forge, chest or
 * hut. Two helpers craft a club or upgrade the bronze sword and hand back the result for the
 * assertions.
 */
using System.Linq;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    public sealed class BuildTests
    {
        /// <summary>
        /// Sums stack sizes rather than entries, so a count of 14 can be several wood stacks added
        /// together.
        /// </summary>
        static int Count(Inventory inv, string prefab) => inv.GetAllItems().Where(i => i.m_dropPrefab.name == prefab).Sum(i => i.m_stack);

        /// <summary>Closes the menu, opens the workbench and crafts a club there.</summary>
        static string CraftClub(TestHost host)
        {
            // Insert closes the menu so that E reaches the workbench being looked at; the 25
            // frames let the craft finish before "state" is read.
            host.Run("key Insert", "goto -10 -4", "look -11 33 -7", "key E", "click Recipe Club", "click Craft", "frames 25");
            return host.Run("state");
        }

        [Fact]
        public void FreeCraftMakesARecipeFromAnEmptyBag()
        {
            using var host = TestHost.Open("Build", "Crafting");
            host.ClickRow("Free crafting");
            // Every item that is not equipped is removed, so the club cannot come from carried
            // materials.
            host.Session.LocalPlayer.GetInventory().GetAllItems().RemoveAll(i => !i.m_equipped);
            Assert.Contains("Club \"Club\" x1 q1", CraftClub(host));
        }

        /// <summary>Uses the Forge of Potential and upgrades the bronze sword once.</summary>
        static string Upgrade(TestHost host)
        {
            host.Run("key Insert", "goto 44 38", "look 46 32.6 38", "key E", "click Recipe Bronze sword", "click Craft", "frames 25", "click Close");
            // Returns only the bronze sword's line, or "no sword" when none is left, so a broken
            // sword shows as a missing item rather than a failed lookup; Insert then reopens the
            // menu for the next switch.
            string sword = host.Run("state").Split('\n').FirstOrDefault(l => l.Contains("SwordBronze \"")) ?? "no sword";
            host.Run("key Insert");
            return sword;
        }

        [Fact]
        public void ForgeSwitchesDecideWhetherAnUpgradeTakesOrBreaks()
        {
            using var host = TestHost.Open("Build", "Crafting", "Upgrades never break");
            // With only "Upgrades never break" on, the upgrade neither takes nor breaks, and the
            // sword stays at quality 1.
            Assert.Contains("x1 q1", Upgrade(host));
            // Adding "Upgrades always succeed" lifts the sword to quality 2.
            host.Run("click Upgrades always succeed");
            Assert.Contains("x1 q2", Upgrade(host));
            // A second click turns each switch off again; with neither on, this upgrade leaves no
            // bronze sword in the bag.
            host.Run("click Upgrades always succeed", "click Upgrades never break");
            Assert.Equal("no sword", Upgrade(host));
        }

        [Fact]
        public void RainWearsAnUncoveredWoodPieceUnlessSwitchedOff()
        {
            using var host = TestHost.Open("World", "Choose weather");
            // The Rain button's line begins with its control number in brackets, and that number
            // is what gets clicked.
            string rain = host.Run("screen").Split('\n').First(l => l.EndsWith("button \"Rain\""));
            host.Run("click " + rain.Substring(1, rain.IndexOf(']') - 1), "click Apply", "frames 40");
            // No rain damage is switched on only after 40 rainy frames, so the uncovered roof has
            // already lost health while the back wall still has its 400.
            host.Run("click Build", "frames 2", "click Structure", "frames 2", "click No rain damage");
            var roof = host.Session.World.Named["Roof"].GetComponent<WearNTear>();
            float wet = roof.GetHealth();
            Assert.True(wet < 400f);
            Assert.Equal(400f, host.Session.World.Named["WallBack"].GetComponent<WearNTear>().GetHealth());
            host.Run("frames 40");
            // Forty more rainy frames with the switch on leave the roof's health exactly as it
            // was.
            Assert.Equal(wet, roof.GetHealth());
        }

        [Fact]
        public void ItemMagnetPullsDropsToThePlayerAndPickupMultipliesOnlyStacks()
        {
            using var host = TestHost.Open("Build", "Loot");
            host.ClickRow("Item magnet");
            host.SetRow("Pickup stack multiplier", "3");
            host.Run("key Insert", "frames 40");
            string state = host.Run("state");
            // The club is still x1 under a multiplier of 3, so only stackable drops are
            // multiplied; the 40 frames give the magnet time to bring the drops to the player.
            Assert.Contains("Club \"Club\" x1 q2 dur 100/150 {rune=fire}", state);
            Assert.Contains("Wood \"Wood\" x38", state);
        }

        [Fact]
        public void CraftFromChestsTakesTheChestOnlyForWhatTheBagLacks()
        {
            using var host = TestHost.Open("Build", "Crafting");
            host.ClickRow("Craft from chests");
            Inventory bag = host.Session.LocalPlayer.GetInventory(), chest = host.Session.World.Named["Chest"].GetComponent<Container>().GetInventory();
            CraftClub(host);
            // After the first club the bag still has 14 wood and the chest 10.
            Assert.Equal((14, 10), (Count(bag, "Wood"), Count(chest, "Wood")));
            // Leaving the bag only 2 wood forces the next craft to draw on the chest.
            bag.RemoveItem("$item_wood", 12);
            host.Run("click Craft", "frames 25");
            // A club takes 6 wood here: the bag's 2 go first and the chest gives the other 4,
            // falling from 10 to 6.
            Assert.Equal((0, 6, 2), (Count(bag, "Wood"), Count(chest, "Wood"), Count(bag, "Club")));
            // A chest that another player has open stays theirs, with its wood.
            ZDO record = host.Session.World.Named["Chest"].GetComponent<ZNetView>().GetZDO();
            record.SetOwner(Host.World.RemotePeer);
            record.Set(ZDOVars.s_inUse, 1);
            host.Run("click Craft", "frames 25");
            // The craft is refused: the chest keeps its 6 wood, there are still 2 clubs, and the
            // remote peer still owns the record.
            Assert.Equal((6, 2, Host.World.RemotePeer), (Count(chest, "Wood"), Count(bag, "Club"), record.GetOwner()));
        }

        [Fact]
        public void DepositSkipsEquippedItemsAndWithdrawMatchesTheSearch()
        {
            using var host = TestHost.Open("Items", "Boar trophy", "Spawn item", "Build", "Loot");
            Inventory bag = host.Session.LocalPlayer.GetInventory();
            // The junk deposit moves a single item; the full deposit then reports 4 skipped,
            // matching the 4 equipped items left in the bag.
            Assert.Contains("Deposited 1 items (1 stacks) into 3 chest(s) within 15 m.", host.ClickRow("Deposit junk"));
            Assert.Contains("Deposited 143 items (20 stacks) into 3 chest(s) within 15 m; skipped 4.", host.ClickRow("Deposit to nearby"));
            Assert.True(bag.GetAllItems().All(i => i.m_equipped) && bag.NrOfItems() == 4);
            host.SetRow("Withdraw only items matching", "wood");
            // Only stacks matching "wood" come back: 70 items in 2 stacks.
            Assert.Contains("Withdrew 70 items (2 stacks) from 3 chest(s) within 15 m matching \"wood\".", host.ClickRow("Withdraw from nearby"));
        }

        [Fact]
        public void CapacityChangesKeepTheItems()
        {
            using var host = TestHost.Open("Build", "Loot");
            Inventory bag = host.Session.LocalPlayer.GetInventory(), chest = host.Session.World.Named["Chest"].GetComponent<Container>().GetInventory();
            host.ClickRow("Custom inventory size");
            host.SetRow("Inventory rows", "6");
            host.SetRow("Extra inventory columns", "2");
            host.SetRow("Extra chest rows", "3");
            // 6 rows and 2 extra columns give 6 x 10, so the bag's base width is 8.
            Assert.Contains("Inventory 6 x 10, chests +3 rows, stacks vanilla.", host.Run("screen"));
            host.Run("key Insert", "goto -2 1", "look -2 32.5 3", "key E");
            // Once the chest is opened its height is 5, 3 of them the extra rows; the bag keeps
            // all 24 items and the chest its 4 through the resize.
            Assert.Equal((10, 6, 24, 5, 4), (bag.GetWidth(), bag.GetHeight(), bag.NrOfItems(), chest.GetHeight(), chest.NrOfItems()));
        }

        [Fact]
        public void StackMultiplierScalesTheOriginalSizeAfterAFixedSize()
        {
            using var host = TestHost.Open("Build", "Loot");
            host.SetRow("Fixed stack size", "1");
            host.SetRow("Stack size multiplier", "2");
            host.SetRow("Fixed stack size", "0");
            // Wood's maximum stack is 100, twice an original 50, not twice the fixed size of 1
            // that was set and then cleared.
            Assert.Equal(100, host.Session.World.Prefabs["Wood"].GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize);
        }
    }
}
