using System;
using System.IO;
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

        public void Dispose()
        {
            Session.Stop();
        }
    }
}
