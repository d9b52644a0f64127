/*
 * Exercises the build tools: copying the hut between two corners, previewing and pasting it
 * turned, raised, nudged and on levelled ground, saving, exporting, renaming and importing
 * blueprints, the library's limits and failures, piece scaling, and repair. Most tests copy the
 * hut through CopyHut, paste at a second spot, and read piece positions and health from the host's
 * "world" text. One test closes a session and starts another on the same data folder; because
 * TestHost clears the mod's in-memory blueprint store for each session, what the second one finds
 * must come from disk.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    public sealed class BuildToolsTests
    {
        /// <summary>
        /// Selects the hut by looking at two opposite corners from a fixed standing point and
        /// copies what lies between them; pieces is the count the copy message must report, 7 for
        /// the unchanged hut.
        /// </summary>
        static void CopyHut(TestHost host, int pieces = 7)
        {
            host.Run("goto -10 -1", "look -12.5 32 -8.5");
            host.ClickRow("Corner A (look or feet)");
            host.Run("look -7.5 32 -3.5");
            host.ClickRow("Corner B (look or feet)");
            host.ClickRow("Selection");
            Assert.Contains("message: Copied " + pieces + " pieces.", host.ClickRow("Copy volume"));
        }

        /// <summary>
        /// Finds every live Piece whose prefab name matches, so the original hut and any pasted
        /// copy are both counted.
        /// </summary>
        static Piece[] Pieces(string prefab) => UnityEngine.Object.FindObjectsByType<Piece>(FindObjectsSortMode.None)
            .Where(p => Utils.GetPrefabName(p.gameObject) == prefab).ToArray();

        [Fact]
        public void CopiesTheHutAndPastesItTurnedRaisedAndNudgedOnLevelledGround()
        {
            using var host = TestHost.Open("Build", "Tools");
            // With nothing copied yet, preview reports the empty clipboard instead of showing
            // anything.
            Assert.Contains("Clipboard is empty. Copy a volume or load a blueprint first.", host.ClickRow("Preview at feet"));
            CopyHut(host);
            host.Run("goto 10 -20");
            Assert.Contains("Paste preview of 7 pieces", host.ClickRow("Preview at feet"));
            host.SetRow("Paste yaw", "90");
            host.SetRow("Paste height", "2");
            host.SetRow("Paste nudge X", "1");
            host.SetRow("Level ground on paste", "on");
            // The reported paste point is the player's feet at (10, 32, -20); the yaw and nudge
            // show up only in the piece positions checked below.
            Assert.Contains("Pasted 7 pieces at (10, 32, -20), yaw 90°, height 2 m; ground levelled.", host.ClickRow("Confirm paste"));
            string world = host.Run("world");
            // The levelled ground is at 34, the feet height of 32 plus the 2 m paste height, and
            // the walls and forge rest at that height.
            Assert.Contains("ground under player 34.00", world);
            Assert.Contains("wood_roof (9.8, 37.0, -20.8)", world);
            Assert.Contains("wood_wall (7.8, 34.0, -20.8)", world);
            Assert.Contains("forge (8.8, 34.0, -21.8)", world);
            // Each piece keeps its own turn under the paste's yaw: the back wall 0° and the side walls 90°.
            Assert.Equal(new[] { 90, 180, 180 }, Pieces("wood_wall").Where(p => p.transform.position.x > 0)
                .Select(p => Mathf.RoundToInt(p.transform.rotation.eulerAngles.y)).OrderBy(y => y));
        }

        [Fact]
        public void SavedBlueprintLoadsAndPastesAfterARestart()
        {
            string dir;
            using (var host = TestHost.Open("Build", "Tools"))
            {
                // The data folder is kept so the second session can start on it and find the saved
                // library.
                dir = host.DataDir;
                CopyHut(host);
                // Saving with no name set only asks for one.
                Assert.Contains("message: Enter a blueprint name.", host.ClickRow("Current clipboard"));
                host.SetRow("Blueprint name", "Hut");
                Assert.Contains("Saved \"Hut\" (7 pieces).", host.ClickRow("Current clipboard"));
            }
            // Start reuses the folder, and the blueprint store has been cleared, so the list below
            // is read from the file saved above.
            using (var host = TestHost.Start(dir))
            {
                // Opens the menu in the new session, picks the saved Hut from the blueprint list
                // and pastes it at the player's feet.
                host.Run("key Insert", "click Build", "click Tools", "frames 2", "goto 12 20", "screen", "click Choose blueprint", "screen", "click Hut (7)", "screen", "click Paste at feet");
                Assert.Contains("wood_roof (11.8, 35.0, 19.8)", host.Run("world"));
                host.Run("screen", "click Export .vbp");
                // Export writes the chosen blueprint into BlueprintStore.ExportDir under its name
                // with the .vbp extension.
                Assert.True(File.Exists(Path.Combine(BlueprintStore.ExportDir, "Hut.vbp")));
                host.SetRow("Blueprint name", "Shed");
                // Renaming turns the chosen Hut into Shed, so importing the exported Hut.vbp adds
                // Hut back and the library ends with both names.
                host.Run("screen", "click Rename");
                host.SetRow("Import file / path", "Hut.vbp");
                Assert.Contains("Imported \"Hut\" (7 pieces).", host.ClickRow("Import into library"));
                Assert.Equal(new[] { "Hut", "Shed" }, BlueprintStore.List().Select(b => b.name));
            }
        }

        [Fact]
        public void ImportTellsTheFormatsApartCutsLongNamesAndSkipsBadFiles()
        {
            using var host = TestHost.Open("Build", "Tools");
            // A one-piece blueprint in the .vbp JSON form; the library case reuses it with the
            // name replaced.
            const string gate = "{\"name\":\"Gate\",\"pieces\":[{\"prefab\":\"wood_wall\",\"x\":1,\"qw\":1}]}";
            Directory.CreateDirectory(BlueprintStore.ExportDir);
            // Each case writes a file into the export folder, imports it by file name and checks
            // the message shown.
            foreach (var (file, text, said) in new[]
            {
                ("gate.vbp", gate, "Imported \"Gate\" (1 pieces)."),
                ("lib.vbp", "{\"blueprints\":[" + gate.Replace("Gate", "Pen") + "," + gate.Replace("Gate", new string('n', 70)) + "]}", "Imported 2 blueprint(s)."),
                ("shed.blueprint", "#Name:Shed\n#Pieces\nwood_floor;Building;0;0;0;0;0;0;1\nwood_wall;Building;0;0;2;0;0.7071068;0;0.7071068\n", "blueprint \"Shed\" (2 pieces)."),
                ("junk.vbp", "hello", "message: Unrecognized blueprint file format."),
                ("blank.vbp", "{\"name\":\"Blank\",\"pieces\":[{\"prefab\":\"\"}]}", "message: Imported blueprint \"Blank\" had no valid pieces."),
                ("blank-gate.vbp", "{\"name\":\"Gate\",\"pieces\":[{\"prefab\":\"\"}]}", "message: Imported blueprint \"Gate\" had no valid pieces."),
            })
            {
                File.WriteAllText(Path.Combine(BlueprintStore.ExportDir, file), text);
                host.SetRow("Import file / path", file);
                Assert.Contains(said, host.ClickRow("Import into library"));
            }
            string list = host.Run("click Choose blueprint", "screen");
            // The 70-character name is listed cut to 64, and Gate is listed with 1 piece, so the
            // later blank import named Gate did not replace it.
            foreach (string b in new[] { "Gate (1)", "Pen (1)", "Shed (2)", new string('n', 64) + " (1)" }) Assert.Contains("button \"" + b + "\"", list);
            // No blueprint named Blank was added, since its only piece had an empty prefab.
            Assert.DoesNotContain("button \"Blank", list);
        }

        [Fact]
        public void LibraryKeepsAHundredBlueprints()
        {
            using var host = TestHost.Open("Build", "Tools");
            CopyHut(host);
            // Fills the library to 100 entries, bp0 to bp99, by calling the store directly.
            for (int i = 0; i < 100; i++) BlueprintStore.SaveFromClipboard("bp" + i);
            host.SetRow("Blueprint name", "bp100");
            // A new name is refused while the library holds 100.
            Assert.Contains("message: Blueprint library is full (100). Delete one first.", host.ClickRow("Current clipboard"));
            host.SetRow("Blueprint name", "BP1");
            // BP1 is still saved while the library is full, so it is taken as the existing bp1
            // rather than as a new entry.
            Assert.Contains("message: Saved \"BP1\" (7 pieces).", host.ClickRow("Current clipboard"));
        }

        [Fact]
        public void FailedSaveLeavesTheLibraryUnchanged()
        {
            using var host = TestHost.Open("Build", "Tools");
            // A library file cut short is reported and kept as it is, not replaced by the save.
            const string cut = "{\"blueprints\":[{\"name\":\"Hut\",\"pieces\":[";
            File.WriteAllText(BlueprintStore.LibraryPath, cut);
            // One piece is put on the clipboard directly, so no copy is needed before saving.
            Release250.Clipboard.Add(new Release250.CopiedPiece { Prefab = "wood_floor" });
            host.SetRow("Blueprint name", "Floor");
            Assert.Contains("message: Blueprint library " + BlueprintStore.LibraryPath + " could not be read", host.ClickRow("Current clipboard"));
            // The unreadable file is left exactly as written.
            Assert.Equal(cut, File.ReadAllText(BlueprintStore.LibraryPath));
            // Deleting it lets the later saves start a new library.
            File.Delete(BlueprintStore.LibraryPath);
            // Copying takes only named pieces; a blank prefab stands for a clipboard gone bad.
            Release250.Clipboard[0].Prefab = " ";
            host.SetRow("Blueprint name", "Empty");
            // A clipboard whose only prefab is blank saves nothing.
            Assert.Contains("message: Clipboard had no valid pieces to save.", host.ClickRow("Current clipboard"));
            Release250.Clipboard[0].Prefab = "wood_floor";
            host.SetRow("Blueprint name", "Floor");
            host.ClickRow("Current clipboard");
            // After the valid Floor save the library file exists and holds no "Empty" entry.
            Assert.DoesNotContain("Empty", File.ReadAllText(BlueprintStore.LibraryPath));
        }

        [Fact]
        public void ScaledPieceKeepsItsScaleThroughCopyAndPaste()
        {
            using var host = TestHost.Open("Build", "Tools");
            host.Run("goto -10 -10", "look -10 33 -8");
            host.SetRow("Scale", "2");
            // Scaling applies to the piece being looked at, the wall at (-10, 32, -8), which then
            // reports scale 2 on each axis with its health unchanged.
            Assert.Contains("Scaled wood_wall to 2x.", host.ClickRow("Look-at piece"));
            Assert.Contains("wood_wall (-10.0, 32.0, -8.0)  hp 400.0/400.0, scale (2, 2, 2)", host.Run("world"));
            // The same corners now take in 9 pieces rather than 7.
            CopyHut(host, 9);
            host.Run("goto 10 -20");
            host.ClickRow("Preview at feet");
            // Pasted with the session's default yaw, height and nudge, the copy of that wall keeps
            // scale (2, 2, 2).
            host.ClickRow("Confirm paste");
            Assert.Contains("wood_wall (8.1, 32.0, -22.2)  hp 400.0/400.0, scale (2, 2, 2)", host.Run("world"));
        }

        [Fact]
        public void RepairsOnceAndWithTheHammerOverTheRadius()
        {
            using var host = TestHost.Open("Build", "Tools");
            // Two walls are damaged by 50 each so that there is something to repair.
            var walls = new[] { "WallBack", "WallLeft" }.Select(n => host.Session.World.Named[n].GetComponent<WearNTear>()).ToArray();
            foreach (var w in walls) w.ApplyDamage(50f);
            host.Run("goto -10 -10", "look -10 33 -8");
            // One click repairs both damaged walls within 10 m of the player.
            Assert.Contains("Repaired 2 damaged pieces within 10 m.", host.ClickRow("Repair once now"));
            foreach (var w in walls) w.ApplyDamage(50f);
            host.ClickRow("Repair while hammering");
            // Insert closes the menu and Alpha3 selects a hotbar slot; the 2 frames let the
            // selection take hold.
            host.Run("key Insert", "key Alpha3", "frames 2");
            Player player = host.Session.LocalPlayer;
            // Right clicks step through the selected build piece until the repair piece comes up,
            // at most 20 tries, so a missing repair piece ends the loop instead of hanging.
            for (int i = 0; i < 20 && !player.GetSelectedPiece().m_repairPiece; i++) host.Run("key Mouse1");
            // One left click with the repair piece brings both walls back to their full 400
            // health.
            host.Run("key Mouse0", "frames 2");
            Assert.All(walls, w => Assert.Equal(400f, w.GetHealth()));
        }
    }
}
