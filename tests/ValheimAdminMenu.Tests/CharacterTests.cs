/*
 * Drives the Character pages through a TestHost. Each test opens the menu on a page and feeds it
 * text commands such as click, key, frames, goto and look. It then checks the text from "state"
 * and "screen", or reads live game objects. The scene already holds a player called Ragnar, a boar
 * at z 12 named Boar2 and a tombstone, and several tests rely on those positions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    public sealed class CharacterTests
    {
        /// <summary>
        /// First throws when no line starts with "foods:", so the state report must always include
        /// that line. Two snapshots compare equal only when every food timer matches.
        /// </summary>
        static string Foods(TestHost host) => host.Run("state").Split('\n').First(l => l.StartsWith("foods:"));

        /// <summary>
        /// After a kill the destroyed Unity object compares equal to null, which is what
        /// OneHitKillKillsTheCreatureHit checks.
        /// </summary>
        static GameObject Boar(TestHost host) => host.Session.World.Named["Boar2"];

        [Fact]
        public void SetSkillLevelOnCombatPage()
        {
            using var host = TestHost.Open("Combat");
            host.SetRow("Skill level", "42");
            host.Run("click Set skill level");
            // Only Swords changes, so Set skill level acts on the selected skill and not on all of
            // them.
            Assert.Contains("Swords 42", host.Run("state"));
            host.SetRow("Skill level", "150");
            host.Run("click Set all skills");
            // A value of 150 is out of the allowed range and is refused.
            Assert.Contains("Skill level must be between 0 and 100.", host.Run("screen"));
            // Axes is still 8 and Swords still 42, so the refused Set all skills changed nothing.
            Assert.Contains("Swords 42, Axes 8", host.Run("state"));
        }

        [Fact]
        public void KeepRestedBringsRestedBack()
        {
            using var host = TestHost.Open("Survival");
            host.Run("click Remove all status effects");
            Assert.DoesNotContain("Rested", host.Run("state"));
            // Two frames give the toggle time to add Rested back with its full 600 s.
            host.Run("click Keep rested", "frames 2");
            Assert.Contains("Rested 600 s", host.Run("state"));
        }

        [Fact]
        public void EquipPowerRefusesAnEffectThatIsNoGuardianPower()
        {
            // The extra names are clicked in order, so Equip power is pressed while the Rested
            // effect, which is no Guardian Power, is chosen.
            using var host = TestHost.Open("Powers", "Choose power", "Rested", "Equip power");
            Assert.Contains("message: Choose a Guardian Power.", host.Run("screen"));
            host.Run("click Rested", "frames 2", "click The Elder", "click Equip power");
            Assert.Contains("guardian power GP_TheElder", host.Run("state"));
        }

        [Fact]
        public void NoFoodDecayHoldsTheTimers()
        {
            using var host = TestHost.Open("Food");
            host.Run("click No food decay");
            string before = Foods(host);
            host.Run("frames 100");
            // The same foods line after 100 frames shows that no timer counted down.
            Assert.Equal(before, Foods(host));
            host.Run("click No food decay", "frames 100");
            // The second click turns the toggle off, and the timers move again.
            Assert.NotEqual(before, Foods(host));
        }

        [Fact]
        public void AlwaysEatUsesTheFoodUpAndInfiniteFoodKeepsIt()
        {
            using var host = TestHost.Open("Food");
            // The raspberry timer is cut to 100 s so that a successful eat must show it reset to
            // 600 s.
            host.Session.LocalPlayer.GetFoods().First(f => f.m_name == "Raspberry").m_time = 100f;
            host.Run("click Choose food", "frames 2", "click Raspberries", "click Eat food");
            Assert.Contains("Raspberry 600 s", host.Run("state"));
            // Insert closes the menu before Alpha6 eats from the hotbar, so the eat goes through
            // the game's own input.
            host.Run("click Always able to eat", "key Insert", "key Alpha6");
            string state = host.Run("state");
            Assert.Contains("CookedMeat 1200 s", state);
            // The stack reads x3 after this first eat.
            Assert.Contains("CookedMeat \"Cooked boar meat\" x3", state);
            host.Session.LocalPlayer.GetFoods().First(f => f.m_name == "CookedMeat").m_time = 100f;
            // Insert reopens the menu. Always able to eat goes off and Infinite food goes on, then
            // the menu closes for a second eat.
            host.Run("key Insert", "click Always able to eat", "click Infinite food", "key Insert", "key Alpha6");
            state = host.Run("state");
            Assert.Contains("CookedMeat 1200 s", state);
            // The stack is still x3 after the second eat, so Infinite food did not use an item up.
            Assert.Contains("CookedMeat \"Cooked boar meat\" x3", state);
        }

        [Fact]
        public void WalkSpeedMultipliesTheStep()
        {
            using var host = TestHost.Open("Movement");
            host.SetRow("Walk speed", "3");
            host.Run("key Insert", "hold W", "frames 10", "release W");
            // Ten frames of W at walk speed 3 end at z 6.6, with x and y unchanged.
            Assert.Contains("at (0.0, 32.1, 6.6)", host.Run("state"));
        }

        [Fact]
        public void NoclipFallsThroughTheRoof()
        {
            using var host = TestHost.Open("Movement");
            // The player is placed above the roof and rests there for 20 frames, staying above 35.
            host.Run("goto -10 36.5 -6", "frames 20");
            Assert.True(host.Session.LocalPlayer.transform.position.y > 35f);
            host.Run("click Noclip", "frames 20");
            // With noclip on, the same 20 frames drop the player below 33, through the roof.
            Assert.True(host.Session.LocalPlayer.transform.position.y < 33f);
            host.Session.Stop();
            // Stopping the session turns the player's collider back on.
            Assert.True(host.Session.LocalPlayer.GetComponent<Collider>().enabled);
        }

        [Fact]
        public void OneHitKillKillsTheCreatureHit()
        {
            using var host = TestHost.Open("Combat");
            // The player stands at (1, 10.5) and looks toward (1, 33, 12), where the boar stands,
            // before attacking with Mouse0.
            host.Run("click One-hit kill", "key Insert", "goto 1 10.5", "look 1 33 12", "key Mouse0", "frames 3");
            Assert.True(Boar(host) == null);
        }

        /// <summary>
        /// A fresh host per call puts every hit into the same starting scene. The boar's z after 10
        /// frames shows how far it was pushed.
        /// </summary>
        static float PushedTo(string knockback)
        {
            using var host = TestHost.Open("Combat");
            host.SetRow("Knockback dealt", knockback);
            host.Run("key Insert", "goto 1 10.5", "look 1 33 12", "key Mouse0", "frames 10");
            return Boar(host).transform.position.z;
        }

        [Fact]
        public void KnockbackScalesThePushOfAHit()
        {
            float none = PushedTo("0"), plain = PushedTo("1"), most = PushedTo("20");
            // With knockback 0 the boar stays at z 12 to three decimal places.
            Assert.Equal(12f, none, 3);
            // A factor of 1 pushes it past 12.1, and 20 pushes it more than 3 units further than
            // that.
            Assert.True(plain > 12.1f && most > plain + 3f, plain + " / " + most);
        }

        [Fact]
        public void OneHitKillSparesPlayers()
        {
            using var host = TestHost.Open("Combat");
            host.Run("click One-hit kill");
            // The hit ignores PvP and carries 1 damage from the local player.
            var hit = new HitData { m_ignorePVP = true };
            hit.m_damage.m_damage = 1f;
            hit.SetAttacker(host.Session.LocalPlayer);
            host.Session.World.RemotePlayer.Damage(hit);
            // Health ends at 24 after that 1 damage, so One-hit kill did not turn the hit on
            // another player into a kill.
            Assert.Equal(24f, host.Session.World.RemotePlayer.GetHealth());
        }

        [Fact]
        public void MeleeTargetLockHitsTheCreatureBehind()
        {
            using var host = TestHost.Open("Combat");
            // The look point (1, 33, 0) faces away from the boar at z 12, so only the lock can
            // land the hit.
            host.Run("click Melee target lock", "key Insert", "goto 1 10.5", "look 1 33 0", "key Mouse0", "frames 3");
            // The boar's health is 45 afterwards, which shows it was struck.
            Assert.Equal(45f, Boar(host).GetComponent<Character>().GetHealth());
        }

        [Fact]
        public void KeepInventoryLeavesNoTombstone()
        {
            using var host = TestHost.Open("Survival");
            host.Run("click Keep inventory on death", "click Kill yourself", "frames 3");
            Assert.Contains("dead yes", host.Run("state"));
            // The one tombstone is the one the scene already holds, so the death left no new
            // grave. All 24 items stay in the inventory.
            Assert.Single(Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None));
            Assert.Equal(24, host.Session.LocalPlayer.GetInventory().NrOfItems());
        }

        [Fact]
        public void TeleportToTombstoneThenNoneLeft()
        {
            using var host = TestHost.Open("Survival");
            host.Run("click Teleport to tombstone", "frames 2");
            // The player arrives beside the scene's tombstone at (-6, 33.2, 6).
            Assert.Contains("at (-6.0, 33.2, 6.0)", host.Run("state"));
            // Pressing E on the tombstone empties it. The menu is reopened on Survival to try the
            // teleport again.
            host.Run("look -6 32.7 6", "key E", "frames 2", "key Insert", "click Survival", "frames 2", "click Teleport to tombstone");
            Assert.Contains("message: You have no tombstone.", host.Run("screen"));
        }

        [Fact]
        public void MountAnyCreatureRidesAndFlies()
        {
            using var host = TestHost.Open("Movement");
            // Holding Space for 20 frames while riding a flying mount lifts the boar above y 40.
            host.Run("click Mount any creature", "click Flying mount", "key Insert", "goto 1 10.5", "look 1 33 12", "key E", "hold Space", "frames 20");
            Assert.Contains("riding Boar", host.Run("state"));
            Assert.True(Boar(host).transform.position.y > 40f);
        }

        [Fact]
        public void MountNextIsUsedOnce()
        {
            using var host = TestHost.Open("Movement");
            host.Run("click Mount next creature", "key Insert", "goto 1 10.5", "look 1 33 12", "key E", "frames 2");
            Assert.Contains("riding Boar", host.Run("state"));
            // After one mount the toggle has switched itself off.
            Assert.Contains("toggle \"Mount next creature\" off", host.Run("key Insert", "screen"));
        }
    }
}
