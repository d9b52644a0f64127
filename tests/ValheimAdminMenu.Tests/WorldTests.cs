/*
 * Exercises the admin menu's world, farming, event, teleport and terrain features end to end
 * through a scripted test host. Each test opens a host on a menu page with some toggles on, drives
 * it with text commands, clicks and row edits, and then checks the text dumps that `Run` returns.
 * The "world", "state" and "screen" commands feed those assertions. Most checks match a prefix
 * such as "at (45.0, 3" so small height differences don't matter.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    public sealed class WorldTests
    {
        /// <summary>
        /// Returns the first dump line containing the key, and `First` throws if none does, which
        /// fails the test. Keys carry a position prefix such as "sapling_carrot (2.0", so they pick
        /// one object among several of the same kind.
        /// </summary>
        static string Line(string text, string key) => text.Split('\n').First(l => l.Contains(key));

        [Fact]
        public void FarmingPlantsGrowsFeedsHealsAndBreeds()
        {
            // Disposing the host at the end of the test runs through `using`, so each test starts
            // from a freshly opened host.
            using var host = TestHost.Open("Farming", "Plant everything");
            host.Run("frames 45", "key Insert", "key Alpha4", "frames 2");
            Player player = host.Session.LocalPlayer;
            // Takes the build piece table from the player's Cultivator, so the planting below uses
            // a real cultivator piece rather than a spawned object.
            var cultivator = player.GetInventory().GetAllItems().First(i => i.m_dropPrefab.name == "Cultivator").m_shared.m_buildPieces;
            player.SetSelectedPiece(cultivator.GetAvailablePieces().First(p => p.name == "VHPlant_sapling_carrot"));
            // The look target's x of 2 is why the lines checked below are keyed on "(2.0".
            host.Run("look 2 32 4", "key Mouse0", "frames 2");
            Assert.Contains(".planted.owner=1001", Line(host.Run("world"), "sapling_carrot (2.0"));
            var boar = host.Session.World.Named["Boar3"].GetComponent<Character>();
            // Dropping the boar to 5 hp means that the "hp 40.0/40.0" check can only pass if Heal
            // raised it.
            boar.SetHealth(5f);
            host.Run("key Insert", "frames 2", "click Force grow", "click Auto-feed tames", "click Make pregnant", "click Heal", "frames 2");
            string world = host.Run("world");
            Assert.Contains(".planted.owner=1001", Line(world, "Pickable_Carrot (2.0"));
            Assert.Contains("hp 40.0/40.0, level 1 tamed, fed, pregnant", Line(world, "Boar (5.0"));
            // The Piglet check depends on these frames passing after the pregnancy was set.
            host.Run("frames 1220");
            Assert.Contains("level 1 tamed", Line(host.Run("world"), "Piglet"));
        }

        [Fact]
        public void EnvironmentSetsDayWeatherGatesAndLocations()
        {
            using var host = TestHost.Open("World", "Always day");
            // The day fraction maps onto a 24-hour clock, so 0.50 of 24 hours is 12:00.
            Assert.Contains("12:00 (0.50, day)", host.Run("world"));
            host.Run("click Choose weather", "click ThunderStorm", "click Apply", "frames 6");
            Assert.Contains("(0.35, day), weather ThunderStorm", host.Run("world"));
            // Choosing a weather leaves the day at 0.35 and shows "Always day" switched off on
            // screen.
            Assert.Contains("toggle \"Always day\" off", host.Run("screen"));
            // Before the gates are opened, pressing E at the door leaves it closed.
            host.Run("key Insert", "goto 14 -2", "look 14 33.5 -4", "key E");
            Assert.Contains("door closed, key CryptKey", host.Run("world"));
            host.Run("key Insert", "click World", "frames 2", "click Dungeon gates open", "click Unlock all");
            // The message total adds up as 8 + 12 + 2 = 22.
            Assert.Contains("message: Discovered 22 entries (8 recipes/pieces, 12 materials, 2 stations).", host.Run("screen"));
            host.Run("key Insert", "key E");
            Assert.Contains("door open, key CryptKey", host.Run("world"));
            host.Run("key Insert", "click World", "frames 2", "click Choose location", "click (ForgeOfPotential)");
            host.ClickRow("Selected location", 1);
            Assert.Contains("at (45.0, 3", host.Run("frames 2", "state"));
        }

        [Fact]
        public void CreaturesWithinTheRadiusAreKilled()
        {
            using var host = TestHost.Open("World", "Creatures");
            // With a radius of 20, the Boar and Greyling are killed. The Neck at x 22 and the
            // Troll at (-12, 58) lie outside the radius and survive.
            host.SetRow("World radius", "20");
            host.Run("click Kill", "click Confirm", "frames 2");
            string world = host.Run("world");
            Assert.DoesNotContain("Boar (", world);
            Assert.DoesNotContain("Greyling (", world);
            Assert.Contains("Neck (22.0", world);
            Assert.Contains("Troll (-12.0", world);
        }

        [Fact]
        public void EventsStartStopAndRaidsWait()
        {
            using var host = TestHost.Open("Events", "Never get raided");
            var raids = RandEventSystem.instance;
            // A short interval and a 100 chance make an event likely within 40 frames, so "event
            // none" after those frames shows that the toggle held raids off.
            raids.m_eventIntervalMin = 0.5f;
            raids.m_eventChance = 100f;
            host.Run("frames 40");
            Assert.Contains("event none", host.Run("world"));
            host.ClickRow("foresttrolls");
            Assert.Contains("event foresttrolls", host.Run("frames 2", "world"));
            host.Run("click Stop", "frames 2");
            Assert.Contains("event none", host.Run("world"));
            // Clicking the toggle switches it off, and an event then appears within the same 40
            // frames.
            host.Run("click Never get raided", "frames 40");
            Assert.DoesNotContain("event none", host.Run("world"));
        }

        [Fact]
        public void TeleportToBookmarkPingAndMoveAnotherPlayer()
        {
            using var host = TestHost.Open("Teleport");
            Assert.Contains("Enter a bookmark name.", host.ClickRow("Current position"));
            host.SetRow("Bookmark name", "Camp");
            host.Run("goto 4 5", "click Add", "goto -20 -20");
            // The landing at Camp below shows that the chosen bookmark, not the text in the name
            // field, sets the target.
            host.SetRow("Bookmark name", "x");
            host.Run("click Choose bookmark", "click Camp");
            host.ClickRow("Selected bookmark");
            Assert.Contains("at (4.0, 32.0, 5.0)", host.Run("frames 2", "state"));
            host.Run("key Insert", "frames 2", "click Choose player", "click Remote");
            // Row offsets 2, 3 and 4 hold x, y and z, which gives the expected (10.0, 40.0,
            // -12.0).
            host.SetRow("PLAYERS", "10", 2);
            host.SetRow("PLAYERS", "40", 3);
            host.SetRow("PLAYERS", "-12", 4);
            host.ClickRow("Move selected player");
            Assert.Contains("Player (10.0, 40.0, -12.0)  player \"Remote\"", host.Run("frames 2", "world"));
            // A ping at x 10 lands the player near 9.9, so the check matches only that prefix.
            host.Run("click Teleport to map ping", "key Insert", "look 10 32 20", "key G", "frames 2");
            Assert.Contains("at (9.9, 3", host.Run("state"));
        }

        [Fact]
        public void BookmarksIgnoreCaseAndArePerWorld()
        {
            using var host = TestHost.Open("Teleport");
            host.SetRow("Bookmark name", "Gate");
            host.Run("goto 1 2", "click Add");
            host.SetRow("Bookmark name", "GATE");
            host.Run("goto 3 4", "click Add");
            host.SetRow("Bookmark name", "x");
            Assert.DoesNotContain("button \"Gate\"", host.Run("click Choose bookmark", "screen"));
            host.Run("click GATE");
            // Under another world name the same selection finds nothing, and restoring the name
            // brings the bookmark back.
            ZNet.instance.m_worldName = "OtherWorld";
            Assert.Contains("message: Choose a bookmark.", host.ClickRow("Selected bookmark"));
            Assert.DoesNotContain("button \"GATE\"", host.Run("click Choose bookmark", "screen"));
            ZNet.instance.m_worldName = Host.World.WorldName;
            host.ClickRow("Selected bookmark");
            Assert.Contains("at (3.0, 32.0, 4.0)", host.Run("frames 2", "state"));
            host.Run("key Insert", "click Teleport", "frames 2");
            host.ClickRow("Selected bookmark", 1);
            Assert.DoesNotContain("button \"GATE\"", host.Run("click Choose bookmark", "screen"));
        }

        [Fact]
        public void NearbyFreezeReachesAtLeastEightMetres()
        {
            using var host = TestHost.Open("World", "Creatures", "Freeze AI nearby");
            // A radius of 1 keeps the World radius from reaching the creatures. The Greyling about
            // 7 m away stays frozen in place, and the Troll about 14.1 m away (from (-10, 44) to
            // (-12, 58)) moves.
            host.SetRow("World radius", "1");
            host.Run("goto -8 9", "frames 60");
            Assert.Contains("Greyling (-8.0, 32.8, 16.0)", host.Run("world"));
            host.Run("goto -10 44", "frames 60");
            Assert.DoesNotContain("Troll (-12.0, 32.0, 58.0)", host.Run("world"));
        }

        [Fact]
        public void LocationSearchTimesOutAndTakesOnlyItsAnswer()
        {
            using var host = TestHost.Open("Teleport");
            host.SetRow("Location name", "Nowhere");
            Assert.Contains("Finding nearest Nowhere.", host.ClickRow("Nearest location"));
            var expansion = Plugin.Instance.Expansion;
            // Reads the private token by reflection so the test can answer the pending search with
            // it.
            string token = Reflection.Get<string>(expansion, "pendingLocation");
            var answer = Reflection.Method(typeof(Game), "RPC_DiscoverLocationResponse");
            // A reply under any other name only shows the location in the world dump and doesn't
            // move the player.
            answer.Invoke(Game.instance, new object[] { 0L, "other", 0, new Vector3(20f, 35f, 20f), false });
            Assert.Contains("other (20.0, 35.0, 20.0)", host.Run("frames 2", "world"));
            answer.Invoke(Game.instance, new object[] { 0L, token, 0, new Vector3(30f, 35f, 30f), false });
            Assert.Contains("at (30.0, 3", host.Run("frames 2", "state"));
            host.Run("key Insert", "click Teleport", "frames 2");
            host.ClickRow("Nearest location");
            // No timeout message appears after 225 frames, and one does after 20 more, which
            // places the timeout between them.
            host.Run("frames 225");
            Assert.DoesNotContain("No location response", host.Run("screen"));
            host.Run("frames 20");
            Assert.Contains("No location response. Try another.", host.Run("screen"));
        }

        [Fact]
        public void TerrainRaiseIsUndoneToTheSameHeights()
        {
            using var host = TestHost.Open("World", "Terrain");
            host.Run("goto 20 0");
            Assert.Contains("Nothing to undo.", host.ClickRow("Last brush stroke"));
            Assert.Contains("No paste footprint yet. Confirm a paste first.", host.ClickRow("Last paste"));
            Heightmap map = Heightmap.FindHeightmap(new Vector3(20f, 0f, 0f));
            // Reads the 65 × 65 grid row by row, so for example i = 66 reads the point (1, 1).
            float[] Heights() => Enumerable.Range(0, 65 * 65).Select(i => map.GetHeight(i % 65, i / 65)).ToArray();
            float[] before = Heights();
            host.ClickRow("Raise terrain");
            host.Run("screen", "click Confirm");
            Assert.Contains("ground under player 33.00", host.Run("world"));
            Assert.Contains("Undid last terrain op (raise)", host.ClickRow("Last brush stroke"));
            // Undo must restore every height exactly, since the arrays are compared element by
            // element with no tolerance.
            Assert.Equal(before, Heights());
        }
    }
}
