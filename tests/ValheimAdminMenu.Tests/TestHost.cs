using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimAdminMenu.Tests
{
    /// <summary>
    /// The console host's world with the mod loaded, in a fresh data folder; the tests drive it
    /// with the host's own commands, as a user does.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        internal readonly HostSession Session;
        internal readonly string DataDir;

        TestHost(string dataDir)
        {
            DataDir = dataDir;
            NewProcess();
            Session = new HostSession(dataDir);
            Session.Start();
            L.Reload();
        }

        /// <summary>The mod keeps these for the whole game process (another world or data folder
        /// does not reset them); a session here starts them as a new process has them, and L
        /// then reads this data folder's locale files.</summary>
        static void NewProcess()
        {
            Release250.Clipboard.Clear();
            Release250.CornerA = Release250.CornerB = null;
            Release250.PasteYaw = Release250.PasteHeightOffset = Release250.PasteNudgeX = Release250.PasteNudgeZ = 0f;
            Release250.PasteLevelGround = Release250.PasteLevelPerPiece = Release250.IncludeWorldStructures = false;
            foreach (Type t in new[] { typeof(BlueprintStore), typeof(TeleportBookmarks) })
                t.GetField("store", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ChestInventory.Radius = 15f;
            ChestInventory.DepositSkipEquipped = true;
            ChestInventory.DepositMaterialsOnly = false;
            ChestInventory.WithdrawSearch = "";
            InventoryCapacity.OverrideBagSize = false;
            InventoryCapacity.PlayerRows = InventoryCapacity.DefaultRows;
            InventoryCapacity.PlayerExtraCols = InventoryCapacity.ChestBonusRows = InventoryCapacity.StackOverride = 0;
            InventoryCapacity.StackMult = 1f;
        }

        internal static TestHost Start(string dataDir = null)
        {
            return new TestHost(dataDir ?? Path.Combine(Path.GetTempPath(), "vam-tests", Guid.NewGuid().ToString("N")));
        }

        /// <summary>Starts a session, opens the menu and clicks each caption in turn.</summary>
        internal static TestHost Open(params string[] clicks)
        {
            var host = Start();
            host.Run("key Insert");
            foreach (string c in clicks) host.Run("click " + c, "frames 2");
            return host;
        }

        internal string Run(params string[] commands)
        {
            string last = "";
            foreach (string c in commands) last = Session.Execute(c);
            return last;
        }

        /// <summary>Clicks the first control printed after the row caption (a row's button has
        /// its own caption, such as "Teleport", so the row is found by its label: a line that is
        /// the caption, else the first line containing it); returns the screen after.</summary>
        internal string ClickRow(string caption, int nth = 0)
        {
            return Run("click " + Control(caption, nth), "screen");
        }

        /// <summary>Sets the first control printed after the caption.</summary>
        internal string SetRow(string caption, string value, int nth = 0)
        {
            return Run("set " + Control(caption, nth) + " " + value);
        }

        int Control(string caption, int nth)
        {
            string[] lines = Run("screen").Split('\n');
            int at = Array.FindIndex(lines, l => l.Trim() == caption);
            if (at < 0) at = Array.FindIndex(lines, l => l.Contains(caption));
            Assert.True(at >= 0, "no row \"" + caption + "\" on screen");
            var found = lines.Skip(at).Select(l => l.Trim()).Where(l => l.StartsWith("[")).ElementAt(nth);
            return int.Parse(found.Substring(1, found.IndexOf(']') - 1));
        }

        public void Dispose()
        {
            Session.Stop();
        }
    }
}
