using System;
using System.IO;
using System.Linq;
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
            Session = new HostSession(dataDir);
            Session.Start();
        }

        internal static TestHost Start(string dataDir = null)
        {
            return new TestHost(dataDir ?? Path.Combine(Path.GetTempPath(), "vam-tests", Guid.NewGuid().ToString("N")));
        }

        internal string Run(params string[] commands)
        {
            string last = "";
            foreach (string c in commands) last = Session.Execute(c);
            return last;
        }

        /// <summary>Clicks the first control printed after the row caption (a row's button has
        /// its own caption, such as "Teleport", so the row is found by its label).</summary>
        internal string ClickRow(string caption, int nth = 0)
        {
            return Run("click " + Control(caption, nth));
        }

        /// <summary>Sets the first control printed after the caption.</summary>
        internal string SetRow(string caption, string value, int nth = 0)
        {
            return Run("set " + Control(caption, nth) + " " + value);
        }

        int Control(string caption, int nth)
        {
            string[] lines = Run("screen").Split('\n');
            int at = Array.FindIndex(lines, l => l.Contains(caption));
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
