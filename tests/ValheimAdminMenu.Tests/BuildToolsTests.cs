using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    public sealed class BuildToolsTests
    {
        /// <summary>A new world with Build ▸ Tools open; the mod's static copy state and the cached
        /// blueprint library are cleared, as a new game process would have them.</summary>
        static TestHost Open(string dataDir = null, string tab = "Build", string sub = "Tools")
        {
            Release250.Clipboard.Clear();
            Release250.CornerA = Release250.CornerB = null;
            Release250.PasteYaw = Release250.PasteHeightOffset = Release250.PasteNudgeX = Release250.PasteNudgeZ = 0f;
            Release250.PasteLevelGround = Release250.PasteLevelPerPiece = Release250.IncludeWorldStructures = false;
            typeof(BlueprintStore).GetField("store", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var host = TestHost.Start(dataDir);
            host.Run("key Insert", "click " + tab, "click " + sub, "frames 2");
            return host;
        }

        static string Click(TestHost host, string row) { host.ClickRow(row); return host.Run("screen"); }

        static void CopyHut(TestHost host)
        {
            host.Run("goto -10 -1", "look -12.5 32 -8.5");
            host.ClickRow("Corner A (look or feet)");
            host.Run("look -7.5 32 -3.5");
            host.ClickRow("Corner B (look or feet)");
            host.ClickRow("Selection");
            Assert.Contains("message: Copied 7 pieces.", Click(host, "Copy volume"));
        }

        static Piece[] Pieces(string prefab) => UnityEngine.Object.FindObjectsByType<Piece>(FindObjectsSortMode.None)
            .Where(p => Utils.GetPrefabName(p.gameObject) == prefab).ToArray();

        [Fact]
        public void CopiesTheHutAndPastesItTurnedAndRaised()
        {
            using var host = Open();
            Assert.Contains("Clipboard is empty. Copy a volume or load a blueprint first.", Click(host, "Preview at feet"));
            CopyHut(host);
            host.Run("goto 10 -20");
            Assert.Contains("Paste preview of 7 pieces", Click(host, "Preview at feet"));
            host.SetRow("Paste yaw", "90");
            host.SetRow("Paste height", "2");
            Assert.Contains("Pasted 7 pieces at (10, 32, -20), yaw 90°, height 2 m.", Click(host, "Confirm paste"));
            string world = host.Run("world");
            Assert.Contains("wood_roof (9.8, 37.0, -19.8)", world);
            Assert.Contains("wood_wall (7.8, 34.0, -19.8)", world);
            Assert.Contains("forge (8.8, 34.0, -20.8)", world);
        }

        [Fact]
        public void PasteTurnsEachPieceByYawAndAddsHeightAndNudge()
        {
            using var host = Open();
            Quaternion tilt = Quaternion.Euler(0f, 30f, 0f);
            Release250.Clipboard.Add(new Release250.CopiedPiece { Prefab = "stone_floor", LocalPos = new Vector3(1f, 0f, 0f) });
            Release250.Clipboard.Add(new Release250.CopiedPiece { Prefab = "stone_wall", LocalPos = new Vector3(0f, 1f, 2f), LocalRot = tilt, Scale = Vector3.one * 2f });
            Release250.PasteYaw = 90f; Release250.PasteHeightOffset = 1.5f; Release250.PasteNudgeX = 1f; Release250.PasteNudgeZ = -2f;
            Release250.PasteLevelGround = true;
            Vector3 feet = host.Session.LocalPlayer.transform.position;
            Release250.PasteStructure(false);
            Quaternion yaw = Quaternion.Euler(0f, 90f, 0f);
            Transform floor = Pieces("stone_floor").Single().transform, wall = Pieces("stone_wall").Single().transform;
            Assert.True((floor.position - (feet + new Vector3(0f, 1.5f, 0f) + yaw * new Vector3(2f, 0f, -2f))).magnitude < 0.01f);
            Assert.True((wall.position - (feet + new Vector3(0f, 1.5f, 0f) + yaw * new Vector3(1f, 1f, 0f))).magnitude < 0.01f);
            Assert.True(Quaternion.Angle(wall.rotation, yaw * tilt) < 0.1f);
            Assert.Equal(Vector3.one * 2f, wall.localScale);
            // The ground under the paste is levelled to its base, and World ▸ terrain keeps the pad.
            var pad = Plugin.Instance.World.LastPad;
            Assert.Equal(feet.y + 1.5f, pad.TargetY, 3);
            Assert.Equal(feet.y + 1.5f, ZoneSystem.instance.GetGroundHeight(new Vector3((pad.MinX + pad.MaxX) / 2f, 0f, (pad.MinZ + pad.MaxZ) / 2f)), 2);
        }

        [Fact]
        public void SavedBlueprintLoadsAndPastesAfterARestart()
        {
            string dir = Path.Combine(Path.GetTempPath(), "vam-tests", Guid.NewGuid().ToString("N"));
            using (var host = Open(dir))
            {
                CopyHut(host);
                Assert.Contains("message: Enter a blueprint name.", Click(host, "Current clipboard"));
                host.SetRow("Blueprint name", "Hut");
                Assert.Contains("Saved \"Hut\" (7 pieces).", Click(host, "Current clipboard"));
            }
            using (var host = Open(dir))
            {
                host.Run("goto 12 20", "screen", "click Choose blueprint", "screen", "click Hut (7)", "screen", "click Paste at feet");
                Assert.Contains("wood_roof (11.8, 35.0, 19.8)", host.Run("world"));
                host.Run("screen", "click Export .vbp");
                Assert.True(File.Exists(Path.Combine(BlueprintStore.ExportDir, "Hut.vbp")));
                host.SetRow("Blueprint name", "Shed");
                host.Run("screen", "click Rename");
                host.SetRow("Import file / path", "Hut.vbp");
                Assert.Contains("Imported \"Hut\" (7 pieces).", Click(host, "Import into library"));
                Assert.Equal(new[] { "Hut", "Shed" }, BlueprintStore.List().Select(b => b.name));
            }
        }

        [Fact]
        public void BlueprintJsonRoundTripsAndImportTellsTheFormatsApart()
        {
            using var host = Open();
            var rec = new BlueprintRecord { name = "Gate", savedUtc = "2026-01-01T00:00:00Z", pieceCount = 1,
                pieces = new[] { new BlueprintPieceDto { prefab = "wood_wall", x = 1.25f, y = -0.5f, z = 3f, qy = 0.7071068f, qw = 0.7071068f, sx = 2f, sy = 2f, sz = 2f } } };
            string json = BlueprintJson.WriteRecord(rec);
            var back = BlueprintJson.ParseRecord(json);
            Assert.Equal(JsonUtility.ToJson(rec.pieces[0]), JsonUtility.ToJson(back.pieces[0]));
            Assert.Equal("Gate", back.name);
            string library = BlueprintJson.WriteLibrary(new BlueprintLibrary { blueprints = { rec, new BlueprintRecord { name = "Pen", pieces = rec.pieces } } });
            Assert.Equal("", BlueprintJson.ParseRecord(library).name);
            Assert.Null(BlueprintJson.ParseRecord("#Name:Shed"));
            Assert.Null(BlueprintJson.ParseLibrary("not json"));

            Directory.CreateDirectory(BlueprintStore.ExportDir);
            void Write(string file, string text) => File.WriteAllText(Path.Combine(BlueprintStore.ExportDir, file), text);
            Write("gate.vbp", json);
            Write("lib.vbp", library);
            Write("shed.blueprint", "#Name:Shed\n#Pieces\nwood_floor;Building;0;0;0;0;0;0;1\nwood_wall;Building;0;0;2;0;0.7071068;0;0.7071068\n");
            Write("junk.vbp", "hello");
            BlueprintStore.ImportFile("gate.vbp");
            Assert.Contains("Imported \"Gate\" (1 pieces).", host.Run("screen"));
            BlueprintStore.ImportFile("lib.vbp");
            Assert.Contains("Imported 2 blueprint(s).", host.Run("screen"));
            BlueprintStore.ImportFile("shed.blueprint");
            Assert.Contains("blueprint \"Shed\" (2 pieces).", host.Run("screen"));
            Assert.Equal("Unrecognized blueprint file format.", Assert.Throws<InvalidOperationException>(() => BlueprintStore.ImportFile("junk.vbp")).Message);
            Assert.Equal(new[] { "Gate", "Pen", "Shed" }, BlueprintStore.List().Select(b => b.name));
        }

        [Fact]
        public void LibraryKeepsAHundredBlueprintsAndCutsLongNames()
        {
            using var host = Open();
            Release250.Clipboard.Add(new Release250.CopiedPiece { Prefab = "wood_floor" });
            BlueprintStore.SaveFromClipboard(new string('n', 70));
            Assert.NotNull(BlueprintStore.Find(new string('n', 64)));
            for (int i = 1; i < 100; i++) BlueprintStore.SaveFromClipboard("bp" + i);
            Assert.Equal("Blueprint library is full (100). Delete one first.",
                Assert.Throws<InvalidOperationException>(() => BlueprintStore.SaveFromClipboard("bp100")).Message);
            BlueprintStore.SaveFromClipboard("BP1");
            Assert.Equal(100, BlueprintStore.List().Count());
        }

        [Fact]
        public void FailedSaveOrImportLeavesTheLibraryUnchanged()
        {
            using var host = Open();
            Release250.Clipboard.Add(new Release250.CopiedPiece { Prefab = " " });
            Assert.Throws<InvalidOperationException>(() => BlueprintStore.SaveFromClipboard("Empty"));
            Directory.CreateDirectory(BlueprintStore.ExportDir);
            File.WriteAllText(Path.Combine(BlueprintStore.ExportDir, "blank.vbp"), "{\"name\":\"Blank\",\"pieces\":[{\"prefab\":\"\"}]}");
            Assert.Throws<InvalidOperationException>(() => BlueprintStore.ImportFile("blank.vbp"));
            Release250.Clipboard[0].Prefab = "wood_floor";
            BlueprintStore.SaveFromClipboard("Floor");
            Assert.Equal(new[] { "Floor" }, BlueprintStore.List().Select(b => b.name));
            Assert.DoesNotContain("Empty", File.ReadAllText(BlueprintStore.LibraryPath));
        }

        [Fact]
        public void ScalesTheAimedPiece()
        {
            using var host = Open();
            host.Run("goto -10 -10", "look -10 33 -8");
            host.SetRow("Scale", "2");
            Assert.Contains("Scaled wood_wall to 2x.", Click(host, "Look-at piece"));
            Assert.Contains("wood_wall (-10.0, 32.0, -8.0)  hp 400.0/400.0, scale (2, 2, 2)", host.Run("world"));
        }

        [Fact]
        public void RepairsOnceAndWithTheHammerOverTheRadius()
        {
            using var host = Open();
            var walls = new[] { "WallBack", "WallLeft" }.Select(n => host.Session.World.Named[n].GetComponent<WearNTear>()).ToArray();
            foreach (var w in walls) w.ApplyDamage(50f);
            host.Run("goto -10 -10", "look -10 33 -8");
            Assert.Contains("Repaired 2 damaged pieces within 10 m.", Click(host, "Repair once now"));
            foreach (var w in walls) w.ApplyDamage(50f);
            host.ClickRow("Repair while hammering");
            host.Run("key Insert", "key Alpha3", "frames 2");
            Player player = host.Session.LocalPlayer;
            for (int i = 0; i < 20 && !player.GetSelectedPiece().m_repairPiece; i++) host.Run("key Mouse1");
            host.Run("key Mouse0", "frames 2");
            Assert.All(walls, w => Assert.Equal(400f, w.GetHealth()));
        }

        [Fact]
        public void TerrainRaiseIsUndoneToTheSameHeights()
        {
            using var host = Open(tab: "World", sub: "Terrain");
            host.Run("goto 20 0");
            Assert.Contains("Nothing to undo.", Click(host, "Last brush stroke"));
            Assert.Contains("No paste footprint yet. Confirm a paste first.", Click(host, "Last paste"));
            Heightmap map = Heightmap.FindHeightmap(new Vector3(20f, 0f, 0f));
            float[] Heights() => Enumerable.Range(0, 65 * 65).Select(i => map.GetHeight(i % 65, i / 65)).ToArray();
            float[] before = Heights();
            host.ClickRow("Raise terrain");
            host.Run("screen", "click Confirm");
            Assert.Contains("ground under player 33.00", host.Run("world"));
            Assert.Contains("Undid last terrain op (raise)", Click(host, "Last brush stroke"));
            Assert.Equal(before, Heights());
        }
    }
}
