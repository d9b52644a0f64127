/*
 * Tests settings that outlive a restart, key binding, locale files, input blocking and the cheat
 * flag. Restart tests run one host and then start a second on the first host's DataDir, so
 * anything not written there is lost.
 */
using System.IO;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    public sealed class SettingsTests
    {
        /// <summary>
        /// Index 1 picks the second control on the God mode row. The next key pressed becomes the
        /// bind.
        /// </summary>
        static void BindGodTo(TestHost host, string key)
        {
            host.Run("key Insert", "click Hotkeys", "frames 2");
            host.ClickRow("God mode (toggle)", 1);
            host.Run("frames 2", "key " + key);
        }

        [Fact]
        public void SettingsAndBindsComeBackAfterRestart()
        {
            string dir;
            using (var host = TestHost.Start())
            {
                dir = host.DataDir;
                BindGodTo(host, "G");
                host.Run("key G");
                // G now toggles god mode on.
                Assert.Contains("god on", host.Run("state"));
                host.Run("click Settings", "frames 2");
                host.SetRow("Menu scale", "1.3");
                // Remember character switches is turned on so god mode comes back after the
                // restart.
                host.SetRow("Remember character switches", "on");
                host.Run("click Auto (English)", "click Deutsch", "frames 2");
                // Clicking Current settings happens before the first host is disposed.
                host.ClickRow("Current settings");
            }
            using (var host = TestHost.Start(dir))
            {
                // God mode is still on in the new host, and the G bind still toggles it.
                Assert.Contains("god on", host.Run("state"));
                host.Run("key G");
                Assert.Contains("god off", host.Run("state"));
                host.Run("key Insert", "click Settings", "frames 2");
                string screen = host.Run("screen");
                Assert.Contains("\"Deutsch   v\"", screen);
                Assert.Contains("\"Menu scale\" 1.30", screen);
                host.ClickRow("Default settings");
                // After defaults are confirmed, G no longer toggles god, as the next state shows.
                host.Run("click Confirm", "frames 2", "key G");
                screen = host.Run("screen");
                Assert.Contains("\"Auto (English)   v\"", screen);
                Assert.Contains("\"Menu scale\" 1.00", screen);
                Assert.Contains("god off", host.Run("state"));
            }
        }

        [Fact]
        public void MenuKeyIsRefusedForAFeature()
        {
            using var host = TestHost.Start();
            BindGodTo(host, "Insert");
            string screen = host.Run("screen");
            Assert.Contains("message: " + L.T("toast.conflicts_menu"), screen);
            // Insert is the menu key, so binding it to a feature is refused and the row stays
            // Unbound.
            Assert.Contains("God mode (toggle)\nUnbound", screen);
        }

        [Fact]
        public void LocaleFileOverridesAKeyAndAMissingKeyFallsBackToEnglish()
        {
            using var host = TestHost.Open("Settings");
            // This writes the locale files into DataDir/ValheimAdminMenu/locales so the test can
            // edit de.json.
            host.ClickRow("Locale files");
            host.Run("click Auto (English)", "click Deutsch", "frames 2");
            string de = Path.Combine(host.DataDir, "ValheimAdminMenu", "locales", "de.json");
            // Two values are changed, and the settings.block_inputs key is renamed so it is
            // missing from the file.
            string text = File.ReadAllText(de).Replace("\"Tooltips\"", "\"Kurzinfos\"").Replace("\"Hotkeys\"", "\"Tasten\"")
                .Replace("\"settings.block_inputs\":", "\"gone\":");
            File.WriteAllText(de, text);
            string screen = host.ClickRow("Edited locale files");
            Assert.Contains("button \"Tasten\"", screen);
            Assert.Contains("toggle \"Kurzinfos\"", screen);
            // The missing key falls back to the English "Block game input".
            Assert.Contains("toggle \"Block game input\"", screen);
        }

        [Fact]
        public void OpenMenuBlocksGameInputWhileTheSettingIsOn()
        {
            using var host = TestHost.Start();
            string before = host.Run("state");
            host.Run("key Insert", "hold W", "frames 10", "release W");
            // The first state line holds the player's position, which stays put while the open
            // menu blocks W.
            Assert.Equal(before.Split('\n')[0], host.Run("state").Split('\n')[0]);
            host.Run("click Settings", "frames 2");
            host.SetRow("Block game input", "off");
            host.Run("hold W", "frames 10", "release W");
            // With blocking off, the same W moves the player.
            Assert.NotEqual(before.Split('\n')[0], host.Run("state").Split('\n')[0]);
        }

        [Fact]
        public void CheatFlagIsCleared()
        {
            using var host = TestHost.Open("God mode");
            // Turning god mode on marks the character as cheated.
            Assert.Contains("cheated yes", host.Run("state"));
            host.Run("click Settings", "frames 2");
            host.ClickRow("Cheat flag");
            host.Run("click Confirm");
            Assert.Contains("cheated no", host.Run("state"));
        }
    }
}
