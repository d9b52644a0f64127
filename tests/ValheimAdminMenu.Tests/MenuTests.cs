/*
 * Walks the menu as a whole: the tab table, search, tooltips, window dragging and the status line.
 * Tabs mirrors the tab bar in order. PageControls subtracts the fixed chrome from the control
 * count so that each page is shown to draw at least one control of its own.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    public sealed class MenuTests
    {
        /// <summary>
        /// A null sub-tab list means the tab has one page and no sub-tab bar.
        /// </summary>
        static readonly (string tab, string[] subs)[] Tabs =
        {
            ("Character", new[] { "Combat", "Survival", "Food", "Movement", "Powers" }),
            ("Build", new[] { "Placement", "Crafting", "Structure", "Stations", "Loot", "Tools" }),
            ("Items", null), ("Entities", null), ("VFX", null), ("Equipment", null), ("Farming", null),
            ("World", new[] { "Environment", "Creatures", "Terrain" }),
            ("Teleport", null), ("Camera", null), ("ESP", new[] { "Settings", "Filters" }),
            ("Hotkeys", null), ("Settings", null), ("Events", null),
        };

        /// <summary>Controls of the page body: the title bar, the 14 tabs and the sub-tab bar come first.</summary>
        static int PageControls(TestHost host, int subTabs)
        {
            host.Run("screen");
            // For example, 40 controls on Character · Combat leave 40 - 2 - 14 - 5 = 19 body
            // controls.
            return host.Session.Screen.Controls.Count - 2 - Tabs.Length - subTabs;
        }

        [Fact]
        public void MenuKeyOpensEveryTabAndSubTab()
        {
            using var host = TestHost.Start();
            Assert.Contains("(no menu)", host.Run("screen"));
            host.Run("key Insert");
            Assert.Contains("button \"Character\"", host.Run("screen"));
            // The error count is taken before the walk, and it must be unchanged at the end, so no
            // page may log an error.
            int errors = Debug.Lines.Count(l => l.StartsWith("[Error]"));
            foreach (var (tab, subs) in Tabs)
            {
                host.Run("click " + tab, "frames 2");
                // Tabs without sub-tabs run the loop once.
                for (int i = 0; i < (subs?.Length ?? 1); i++)
                {
                    string heading = tab;
                    if (subs != null)
                    {
                        // Index i picks the i-th sub-tab button whose row label begins with the
                        // tab name and the separator.
                        host.ClickRow(tab + "  ·  ", i);
                        heading += "  ·  " + subs[i];
                    }
                    // The heading must stand alone on its own line.
                    Assert.Contains("\n" + heading + "\n", host.Run("frames 2", "screen"));
                    Assert.True(PageControls(host, subs?.Length ?? 0) > 0, heading + " has no control");
                }
            }
            Assert.Equal(errors, Debug.Lines.Count(l => l.StartsWith("[Error]")));
            host.Run("key Escape");
            Assert.Contains("(no menu)", host.Run("screen"));
        }

        [Fact]
        public void SearchHitOpensItsTab()
        {
            using var host = TestHost.Open("Build");
            host.SetRow("Search the menu", "god");
            host.Run("click God mode", "frames 2");
            string screen = host.Run("screen");
            Assert.Contains("Character  ·  Combat", screen);
            // Clicking a search hit opens the tab holding the control without toggling it.
            Assert.Contains("toggle \"God mode\" off", screen);
        }

        [Fact]
        public void HoveredRowShowsItsTooltip()
        {
            using var host = TestHost.Open("Settings");
            host.Run("screen", "hover Tooltips", "frames 15");
            // The expected text is read through the same L.T lookup the menu uses.
            string help = L.T("settings.tooltips.help");
            Assert.Contains(help.Substring(0, 20), host.Run("screen"));
        }

        [Fact]
        public void DraggedWindowStaysOnScreen()
        {
            using var host = TestHost.Start();
            host.Run("key Insert");
            Assert.Equal("dragged to (550, -220)", host.Run("drag Valheim Admin Menu 100 -40"));
            // A drag of 5000 is held at x 900 and leaves y at -220, so the window cannot leave the
            // screen.
            Assert.Equal("dragged to (900, -220)", host.Run("drag Valheim Admin Menu 5000 0"));
        }

        [Fact]
        public void FailingActionReportsOnTheStatusLine()
        {
            using var host = TestHost.Open("Teleport");
            string screen = host.ClickRow("Move to marker");
            // Only the text before "message:" is searched, so the error must appear on the status
            // line and not just in the toast.
            Assert.Contains("Choose a map marker first.", screen.Substring(0, screen.IndexOf("message:")));
        }
    }
}
