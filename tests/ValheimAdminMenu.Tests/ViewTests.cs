/*
 * Tests the camera controls, ESP labels and visual effects through the state, world and screen
 * reports. Overlay pulls the ESP label lines from the screen. Vfx fills the VFX page and spawns
 * one effect. The ESP test restarts on the same DataDir to show that hidden prefabs are saved.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    /// <summary>The Camera, ESP and VFX tabs.</summary>
    public sealed class ViewTests
    {
        /// <summary>
        /// Only lines starting with "overlay " are ESP labels.
        /// </summary>
        static string[] Overlay(TestHost host) => host.Run("screen").Split('\n').Where(l => l.StartsWith("overlay ")).ToArray();

        /// <summary>
        /// Duration, placement and attach target are set before Spawn / attach. Two frames let the
        /// effect appear.
        /// </summary>
        static void Vfx(TestHost host, string effect, string place, string attach, string seconds)
        {
            host.Run("click " + effect, "frames 1");
            host.SetRow("Duration (s)", seconds);
            host.ClickRow("World placement");
            host.Run("click " + place);
            host.ClickRow("Attach to");
            host.Run("click " + attach, "click Spawn / attach", "frames 2");
        }

        [Fact]
        public void CameraTabHidesHudScalesTheViewFliesFreeAndZoomsTheMap()
        {
            using var host = TestHost.Open("Camera", "Hide HUD", "Freecam (free-fly)");
            host.SetRow("Field of view scale", "1.5");
            host.SetRow("Max camera distance", "2");
            host.Run("click Minimap zoom control");
            host.SetRow("Minimap zoom control", "2", 1);
            host.Run("key Insert", "hold W", "frames 10", "release W");
            string state = host.Run("state");
            // The player has not moved, because W drove the free camera instead.
            Assert.Contains("player \"Ragnar\" id 1001 at (0.0, 32.0, 0.0)", state);
            // With an FOV scale of 1.5 the FOV reads 97.5, and the camera has flown to z 11.
            Assert.Contains("camera free-fly at (0.0, 33.6, 11.0) fov 97.5 distance 0.0/12.0 boat 6.0, hud hidden, time scale 1", state);
            Assert.Contains("minimap zoom 0.02 large 0.2 (0.005..2.5)", state);
            // This turns off freecam, HUD hiding and minimap zoom control, then enters photo mode
            // with the world frozen.
            host.Run("key Insert", "click Freecam (free-fly)", "click Hide HUD", "click Minimap zoom control", "click Photo freeze world", "click Photo mode", "frames 1");
            state = host.Run("state");
            // A frozen world sets the time scale to 0.0001, and photo mode keeps the HUD hidden.
            Assert.Contains("camera follow at (0.0, 33.6, 0.0) fov 97.5 distance 0.0/12.0 boat 6.0, hud hidden, time scale 0.0001", state);
            Assert.Contains("minimap zoom 0.01 large 0.1 (0.01..1)", state);
            host.Run("click Photo mode", "frames 1");
            // Leaving photo mode shows the HUD again and restores time scale 1.
            Assert.Contains("hud visible, time scale 1", host.Run("state"));
        }

        [Fact]
        public void BuildingFromTheFreecamPlacesWhereItLooks()
        {
            using var host = TestHost.Start();
            host.Run("key Alpha3", "key Insert", "click Camera", "frames 2", "click Freecam (free-fly)", "click Build in freecam", "key Insert");
            host.Run("hold W", "frames 20", "release W", "look 0 32 26", "frames 2", "key Mouse0", "frames 2");
            // The workbench lands at about (0, 32.3, 25.2), near the look point and not at the
            // player.
            Assert.Contains("piece_workbench (0.0, 32.3, 25.2)", host.Run("world"));
        }

        [Fact]
        public void EspLabelsNearbyThingsAndAHiddenPrefabStaysHiddenAfterRestart()
        {
            string dir;
            using (var host = TestHost.Open("ESP", "Enable ESP"))
            {
                dir = host.DataDir;
                host.Run("click Containers", "key Insert", "frames 12");
                var labels = Overlay(host);
                // Each label holds the name and distance, and the chest label also holds a number.
                foreach (string label in new[] { "Chest  4  4m", "Ragnar's tombstone  8m", "Boar  10m", "Greyling  18m", "Tin ore  18m" })
                    Assert.Contains(labels, l => l.StartsWith("overlay \"" + label + "\""));
                host.Run("key Insert", "click Filters", "frames 2", "click Players", "click Creatures", "frames 2", "click Hide Boar", "frames 2");
                // Hiding Boar removes its label at once.
                Assert.DoesNotContain(Overlay(host), l => l.Contains("Boar"));
                host.Run("key Insert");
            }
            using (var host = TestHost.Start(dir))
            {
                host.Run("frames 12");
                var labels = Overlay(host);
                Assert.Contains(labels, l => l.StartsWith("overlay \"Greyling  18m\""));
                // The hidden Boar stays hidden after the restart, while Greyling is still
                // labelled.
                Assert.DoesNotContain(labels, l => l.Contains("Boar"));
            }
        }

        [Fact]
        public void VfxSpawnsAtTheCrosshairAttachesToTheWeaponAndClearsAll()
        {
            using var host = TestHost.Open("VFX");
            host.Run("look 2 32 10");
            Vfx(host, "vfx_fire", "At crosshair", "World spawn (no attach)", "12");
            Assert.Contains("effects: vfx_fire (1.9, 32.1, 9.5)\n", host.Run("world"));
            Vfx(host, "fx_smoke", "At crosshair", "Equipped weapon", "12");
            Assert.Contains("effects: vfx_fire (1.9, 32.1, 9.5); fx_smoke (0.4, 33.1, 0.1) on SwordBronze\n", host.Run("world"));
            Vfx(host, "vfx_lightning", "At crosshair", "World spawn (no attach)", "12");
            // The lightning's network record is taken before Clear all so it can be checked after
            // its object is gone.
            ZDO record = Object.FindObjectsByType<ZNetView>(FindObjectsSortMode.None).Single(v => Utils.GetPrefabName(v.gameObject) == "vfx_lightning").GetZDO();
            host.Run("click Clear all", "frames 2");
            // A networked effect goes with its network record.
            Assert.False(record.IsValid());
            Assert.Contains("effects: \n", host.Run("world"));
            Assert.Contains("message: " + L.T("ui.cleared_all_vfx_world_attachments"), host.Run("screen"));
        }

        [Fact]
        public void FilterSearchMatchesNameIdAndTags()
        {
            using var host = TestHost.Open("ESP", "Filters");
            // Index 1 picks the second Category row, where the filter search is typed.
            host.SetRow("Category", "player", 1);
            Assert.Contains("Hide Human (Player)", host.Run("screen"));
            host.Run("click Players", "click Creatures", "frames 2");
            host.SetRow("Category", "enemy_boar", 1);
            string screen = host.Run("screen");
            Assert.Contains("Hide Boar (Boar)", screen);
            Assert.DoesNotContain("Hide Troll", screen);
            // The match ignores case: "TROLL" finds Troll and drops Boar.
            host.SetRow("Category", "TROLL", 1);
            screen = host.Run("screen");
            Assert.Contains("Hide Troll (Troll)", screen);
            Assert.DoesNotContain("Hide Boar", screen);
        }

        [Fact]
        public void LabelsTakeTheirKindsColourAndStopAtTheLimit()
        {
            using var host = TestHost.Open("ESP", "Enable ESP", "Pickables", "Ground drops");
            // The extra clicks turned ESP on without drawing the toggle twice.
            Assert.Single(host.Run("screen").Split('\n'), l => l.Contains("\"Enable ESP\""));
            host.SetRow("CREATURES COLOR", "0");
            host.SetRow("Maximum labels", "10");
            host.Run("key Insert", "frames 12");
            var labels = Overlay(host).Select(l => l.Split('"')[1]).ToList();
            // With the limit at 10 exactly ten labels are drawn, and the last is Tin ore at 18 m.
            Assert.Equal(10, labels.Count);
            Assert.Equal("Tin ore  18m", labels.Last());
            var boar = EngineDriver.GuiDraws.Last(d => d.Text == "Boar  10m");
            // The boar's label is drawn in the creatures colour set by the CREATURES COLOR row.
            Assert.Equal(new Color(0f, 0.4f, 0.35f, 1f), boar.Color);
        }

        [Fact]
        public void WorldVfxExpiresAndClearLastTakesTheNewest()
        {
            using var host = TestHost.Open("VFX");
            Vfx(host, "vfx_fire", "At player", "World spawn (no attach)", "1");
            Assert.Contains("effects: vfx_fire", host.Run("world"));
            host.Run("frames 25");
            // A 1-second world effect has expired within 25 frames.
            Assert.Contains("effects: \n", host.Run("world"));
            Vfx(host, "vfx_fire", "At player", "World spawn (no attach)", "0");
            // Both effects get duration 0 and are still present after 25 frames.
            Vfx(host, "fx_smoke", "At player", "World spawn (no attach)", "0");
            host.Run("frames 25");
            host.ClickRow("Last world VFX");
            host.Run("frames 1");
            // The first clear removes the newer fx_smoke and leaves vfx_fire.
            Assert.Contains("effects: vfx_fire (0.0, 33.1, 0.0)\n", host.Run("world"));
            host.ClickRow("Last world VFX");
            // The second clear removes vfx_fire, so the third finds nothing and shows the message.
            Assert.Contains("message: " + L.T("ui.no_world_vfx_to_clear"), host.ClickRow("Last world VFX"));
            Assert.Contains("effects: \n", host.Run("world"));
        }
    }
}
