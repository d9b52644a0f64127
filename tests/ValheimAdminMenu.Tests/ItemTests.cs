/*
 * Tests the Items, Entities and Equipment pages. These spawn items with a quantity and quality,
 * spawn creatures at a level, edit item stats and restore them, and queue drops for kills. Results
 * are read as text lines from "state", "world" and "screen" and counted with Count. Kill gives the
 * player credit for a death so that the kill-drop queue fires.
 */
using System;
using System.Linq;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    public sealed class ItemTests
    {
        /// <summary>
        /// The returned text includes the screen after the click, so toast messages from the click
        /// can be searched.
        /// </summary>
        static string Click(TestHost host, string text) => host.Run("screen", "click " + text, "frames 1", "screen");

        /// <summary>
        /// Counts matching lines, so one stack or one world item counts once whatever its size.
        /// </summary>
        static int Count(string text, string part) => text.Split('\n').Count(l => l.Contains(part));

        static void Kill(TestHost host, string name)
        {
            // 1000 damage with the local player as attacker kills the creature and credits the
            // player. One frame lets any drop appear.
            var hit = new HitData { m_damage = new HitData.DamageTypes { m_damage = 1000f } };
            hit.SetAttacker(host.Session.LocalPlayer);
            host.Session.World.Named[name].GetComponent<Character>().Damage(hit);
            host.Run("frames 1");
        }

        [Fact]
        public void GivesItemsWithQuantityAndQuality()
        {
            using var host = TestHost.Open("Items", "Wood · Wood");
            host.SetRow("Quantity", "120");
            host.SetRow("Quality (scales", "3");
            Assert.Contains("Added 120/120 Wood.", Click(host, "Spawn item"));
            string state = host.Run("state");
            // The 120 Wood arrive as stacks of 50, 50 and 20, all quality 3 and crafted by the
            // player.
            Assert.Equal(2, Count(state, "Wood \"Wood\" x50 q3 crafter Ragnar"));
            Assert.Equal(1, Count(state, "Wood \"Wood\" x20 q3 crafter Ragnar"));
        }

        [Fact]
        public void SpawnsCreaturesAtLevel()
        {
            using var host = TestHost.Open("Entities");
            Click(host, "E · Boar");
            host.SetRow("Quantity", "3");
            host.SetRow("Creature level", "2");
            Click(host, "Spawn entity");
            Assert.Contains("Spawned 3 Boar", Click(host, "Confirm"));
            // Four level-2 lines are expected: the three spawned boars plus one the world already
            // held.
            Assert.Equal(4, Count(host.Run("world"), "level 2 wild"));
        }

        [Fact]
        public void EditsAndRestoresAnEquippedItem()
        {
            using var host = TestHost.Open("Equipment");
            Click(host, "Choose item");
            Click(host, "Bronze sword");
            host.SetRow("Weight per item", "5");
            host.ClickRow("Override damage");
            host.SetRow("Slash", "80");
            Click(host, "Save item");
            // Saving sets weight 5 and slash 80 on the equipped sword.
            Assert.Contains("equipped weight 5 slash 80", host.Run("state"));
            Click(host, "Restore");
            Click(host, "Confirm");
            // Restore returns it to the prefab's weight 2 and slash 35.
            Assert.Contains("equipped weight 2 slash 35", host.Run("state"));
        }

        [Fact]
        public void EditedItemsStayApartFromPlainOnes()
        {
            using var host = TestHost.Open("Items", "Wood · Wood");
            host.SetRow("Quantity", "5");
            host.ClickRow("No crafter");
            Click(host, "Chest");
            Click(host, "Spawn item");
            Click(host, "Edit before spawn");
            host.SetRow("Weight", "1");
            Click(host, "Spawn item");
            // The plain five wood merged into the chest's existing wood stack. The edited five sit
            // in a separate stack at the end.
            Assert.Contains("contents Wood x15, Stone x15, Flint x3, Bronze x2, Wood x5", host.Run("world"));
            Click(host, "Ground");
            Click(host, "Spawn item");
            Click(host, "Edit before spawn");
            Click(host, "Spawn item");
            string world = host.Run("frames 3", "world");
            Assert.Contains("item Wood \"Wood\" x5 q1 weight 10", world);
            // Both ground drops stay separate: the plain one with weight 10, and the edited one
            // carrying its edits under SpawnPresets.EditsKey in custom data.
            Assert.Contains("item Wood \"Wood\" x5 q1 {" + SpawnPresets.EditsKey + "=", world);
        }

        [Fact]
        public void DamageMaskReplacesOnlyItsFields()
        {
            using var host = TestHost.Open("Items", "Antler pickaxe · PickaxeAntler");
            Click(host, "Edit before spawn");
            host.SetRow("slash", "50");
            host.SetRow("Knockback", "99");
            Click(host, "Spawn item");
            // Blank fields leave those values unmasked, so the second pickaxe keeps the prefab's
            // slash and knockback.
            host.SetRow("slash", "");
            host.SetRow("Knockback", "");
            Click(host, "Spawn item");
            string state = host.Run("state");
            Assert.Contains("weight 2 blunt 5 slash 50 pickaxe 20", state);
            // Only one pickaxe shows the untouched stats blunt 5 and pickaxe 20 without slash.
            Assert.Equal(1, Count(state, "crafter Ragnar weight 2 blunt 5 pickaxe 20"));
            var picks = host.Session.LocalPlayer.GetInventory().GetAllItems().Where(i => i.m_crafterName == "Ragnar" && i.m_dropPrefab.name == "PickaxeAntler");
            // The two pickaxes have attack force 99 (edited) and 20 (prefab).
            Assert.Equal(new[] { 99f, 20f }, picks.Select(i => i.m_shared.m_attackForce));
        }

        [Fact]
        public void OnKillDropsOnceOrEveryKill()
        {
            using var host = TestHost.Open("Items", "Honey · Honey");
            Click(host, "On kill");
            Assert.Contains("Queued 1 Honey for the next kill.", Click(host, "Queue item drop"));
            Kill(host, "Boar1");
            Kill(host, "Greyling");
            const string drop = "item Honey \"Honey\" x1 q1 crafter Ragnar";
            // In On kill mode only the first of two kills drops the honey.
            Assert.Equal(1, Count(host.Run("world"), drop));
            host.ClickRow("Every kill");
            Click(host, "Queue item drop");
            Kill(host, "Boar2");
            Kill(host, "Neck");
            // In Every kill mode both following kills drop one, for three in all.
            Assert.Equal(3, Count(host.Run("world"), drop));
            Click(host, "Clear queued drops");
            Click(host, "Confirm");
            Kill(host, "Boar3");
            // Once the queue is cleared, further kills drop nothing.
            Assert.Equal(3, Count(host.Run("world"), drop));
        }

        [Fact]
        public void InvalidEditsAreRefused()
        {
            using var host = TestHost.Open("Equipment");
            Click(host, "Choose item");
            Click(host, "Bronze sword");
            host.SetRow("Weight per item", "-5");
            // The allowed weight range is -1 to 1000000, so -5 is refused before anything is
            // applied.
            Assert.Contains("message: Weight must be between -1 and 1000000.", Click(host, "Save item"));
            host.SetRow("Weight per item", "3");
            host.SetRow("Quality / refinement", "0");
            // A quality of 0 is refused because the range starts at 1.
            Assert.Contains("message: Quality must be between 1 and 99999.", Click(host, "Save item"));
            // Both refused saves left the sword at weight 2 and slash 35.
            Assert.Contains("equipped weight 2 slash 35", host.Run("state"));
            // The menu checks each field first; the editor still refuses overrides out of range.
            var sword = host.Session.LocalPlayer.GetInventory().GetAllItems().First(i => i.m_dropPrefab.name == "SwordBronze");
            Assert.Throws<ArgumentException>(() => ItemEditor.Apply(sword, new ItemEdits { armor = -3f }, 10f, 1));
            sword.m_customData = new() { [SpawnPresets.EditsKey] = "{\"weight\":-7}" };
            // A stored weight of -7 is ignored, and the sword keeps its prefab weight of 2.
            Assert.Equal(2f, sword.GetWeight());
        }
    }
}
