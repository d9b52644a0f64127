/*
 * Builds the world menu pages for the environment, creatures and teleports. Each page first calls
 * RequireCharacter and stops there when it fails; the rows after that bind getters and setters to
 * app.Expansion, app.World, app.Phase and the saved settings data. Fields on the view carry the
 * user's picks between rows. locationName is fed by both the location chooser and the free-text
 * location field. playerDestination, set by the player chooser, is turned back into a live network
 * view by PlayerDestination each time a teleport or a remote move needs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal sealed partial class MenuView
    {
        private void EnvironmentPage(RectTransform page)
        {
            if (!RequireCharacter(page)) return;
            ExpansionFeatures ex = app.Expansion;
            SettingsData data = app.Settings.Data;
            Section(page, "Time and weather");
            // Turning always-day off also calls ClearAlwaysDay; turning it on only sets the flag
            // in the settings data.
            ToggleRow(page, "Always day", () => data.alwaysDay, v => { data.alwaysDay = v; if (!v) ex.ClearAlwaysDay(); },
                "Holds the sky at midday. Forcing a weather turns it off.");
            // The choices are passed as a function, so the environment names are read when
            // SelectRow calls it rather than once while this page is built.
            SelectRow(page, "Weather", () => string.IsNullOrEmpty(ex.SelectedWeather) ? "Choose weather" : ex.SelectedWeather,
                () => ex.EnvironmentNames().Select(n => Choice(n, () => ex.SelectedWeather = n)));
            SliderRow(page, "Duration (s)", () => ex.WeatherDuration, v => ex.WeatherDuration = v, 0f, 3600f,
                "How long the weather holds; 0 keeps it until cleared.", true);
            ToggleRow(page, "Switch instantly", () => weatherInstant, v => weatherInstant = v, "Skips the change-over to the new weather.");
            // Apply reads the chosen weather, the duration and the instant flag at click time, so
            // it always uses what the rows above currently hold.
            ActionRow(page, "Weather override", "Apply", () => ex.ApplyWeather(ex.SelectedWeather, ex.WeatherDuration, weatherInstant),
                "Host only; other players keep their own weather.");
            ActionRow(page, "Weather override", "Clear", () => ex.ClearWeather(true), "Gives the weather back to the game.");
            Section(page, "Knowledge");
            ActionRow(page, "Recipes and pieces", "Unlock all", ex.UnlockRecipes,
                "Marks every recipe, build piece, material and station as known.");
            Section(page, "Locations");
            // Each choice stores a prefab name in locationName, the same field that the teleport
            // page's text box edits.
            SelectRow(page, "Location", () => string.IsNullOrEmpty(locationName) ? "Choose location" : LocationLabel(locationName), LocationChoices);
            // Both actions go through LocationNames, so with no location chosen they receive an
            // empty array.
            ActionRow(page, "Selected location", "Reveal", () => ex.DiscoverNamedLocations(LocationNames()), "Pins the nearest one on the map.");
            ActionRow(page, "Selected location", "Teleport", () => ex.TeleportToNamedLocations(LocationNames()), "Teleports to the nearest one.");
            ActionRow(page, "Forge of Potential", "Reveal", ex.DiscoverForgeOfPotential, "Pins every Forge of Potential on the map.");
            ActionRow(page, "Forge of Potential", "Teleport", ex.TeleportToForgeOfPotential, "Teleports to the nearest Forge of Potential.");
            Section(page, "Dungeons");
            ToggleRow(page, "Dungeon gates open", () => data.bypassDungeonGates, v => data.bypassDungeonGates = v,
                "Gates that need a crypt key or a sealbreaker open without one.");
        }

        /// <summary>
        /// Turns the chosen location into a one-item array for the Expansion calls. Blank or
        /// whitespace text gives an empty array instead, e.g. "  " yields no names while
        /// "StartTemple" yields one.
        /// </summary>
        private string[] LocationNames() => string.IsNullOrWhiteSpace(locationName) ? Array.Empty<string>() : new[] { locationName };

        private IEnumerable<KeyValuePair<string, Action>> LocationChoices()
        {
            // With no ZoneSystem instance the list is simply empty instead of failing.
            if (!ZoneSystem.instance) return Enumerable.Empty<KeyValuePair<string, Action>>();
            // Keeps enabled locations that have a prefab name and merges names that differ only in
            // case, keeping the first spelling. It then sorts by the shown label and adds the
            // prefab name in brackets only when the label differs from it. For example, if
            // LocationLabel gives "Start temple" for StartTemple, the choice reads "Start temple
            // (StartTemple)".
            return ZoneSystem.instance.m_locations.Where(l => l != null && l.m_enable && !string.IsNullOrEmpty(l.m_prefabName))
                .Select(l => l.m_prefabName).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(LocationLabel, StringComparer.CurrentCultureIgnoreCase)
                .Select(n => Choice(LocationLabel(n) == n ? n : LocationLabel(n) + " (" + n + ")", () => locationName = n));
        }

        private void CreaturesPage(RectTransform page)
        {
            if (!RequireCharacter(page)) return;
            WorldTools w = app.World;
            PhaseFeatures ph = app.Phase;
            Section(page, "Nearby");
            // The radius is stored on WorldTools, so the farming helpers that read
            // app.World.Radius use this same value.
            SliderRow(page, "World radius (m)", () => w.Radius, v => w.Radius = v, 1, 200,
                "Reach of kill, tame, drops, tombstones and the nearby freeze.");
            DangerRow(page, "Creatures", "Kill", "Kills every loaded creature in the radius, tame ones included.", w.KillEntities);
            ActionRow(page, "Creatures", "Tame", w.Tame, "Tames the creatures in the radius that can be tamed.");
            DangerRow(page, "Ground drops", "Delete", "Deletes the items lying on the ground in the radius.", w.DeleteDrops);
            DangerRow(page, "Your tombstones", "Remove", "Removes your tombstones in the radius with what they hold.", w.RemoveTombstones);
            Section(page, "AI");
            // The two freezes are separate flags on PhaseFeatures; switching one does not change
            // the other.
            ToggleRow(page, "Freeze AI nearby", () => ph.FreezeAiNearby, v => ph.FreezeAiNearby = v,
                "Stops creatures within the radius (at least 8 m). Tame ones keep moving.");
            ToggleRow(page, "Freeze AI everywhere", () => ph.FreezeAiGlobal, v => ph.FreezeAiGlobal = v, "Stops every creature that is not tame.");
        }

        private void TeleportPage(RectTransform page)
        {
            if (!RequireCharacter(page)) return;
            // Coordinates and MarkerSelector are drawn here with false and again with true at the
            // end of the page, after the player chooser has had a chance to set playerDestination.
            Coordinates(page, false);
            MarkerSelector(page, false);
            Section(page, "Bookmarks");
            Field(page, "Bookmark name", bookmarkName, v => bookmarkName = v, "Name for where you stand, kept for this world.", 48);
            // RequirePlayer runs at click time, so the saved position is wherever the player
            // stands when Add is pressed.
            ActionRow(page, "Current position", "Add", () => TeleportBookmarks.Add(bookmarkName, app.RequirePlayer().transform.position),
                "Saves where you stand; the same name replaces the old place.");
            SelectRow(page, "Bookmark", () => string.IsNullOrEmpty(selectedBookmark) ? "Choose bookmark" : selectedBookmark, BookmarkChoices);
            ActionRow(page, "Selected bookmark", "Teleport", () => TeleportBookmarks.Teleport(selectedBookmark), "Teleports to the bookmark.");
            // Clearing selectedBookmark after the removal makes the chooser fall back to its
            // prompt instead of showing a name that no longer exists.
            ActionRow(page, "Selected bookmark", "Remove", () => { TeleportBookmarks.Remove(selectedBookmark); selectedBookmark = ""; },
                "Deletes the bookmark from this world.");
            Section(page, "Quick");
            ActionRow(page, "Crosshair", "Teleport", FeatureSuite.TeleportToCrosshair, "Teleports to the surface you aim at, up to 400 m away.");
            ActionRow(page, L.T("hotkey.tpTombstone"), "Teleport", Release250.TeleportToTombstone, "Teleports to your nearest tombstone.");
            ToggleRow(page, L.T("hotkey.tpToPing"), () => app.Phase.TpToPing, v => app.Phase.TpToPing = v, "A ping you put on the map takes you there.");
            // This text box and the environment page's location chooser share locationName, so a
            // pick made in one shows in the other.
            Field(page, "Location name", locationName, v => locationName = v, "A location's prefab name, such as StartTemple.", 60);
            ActionRow(page, "Nearest location", "Teleport", () => app.Expansion.TeleportToLocation(locationName),
                "Teleports to the nearest location of that name; one not loaded is asked of the server.");
            Section(page, "Players");
            // Lists the other loaded players whose network view is valid, skipping the local
            // player and destroyed objects. The label shows playerDestinationName exactly as it
            // was stored.
            SelectRow(page, "Player", () => playerDestinationName, () => Player.GetAllPlayers()
                .Where(p => p && p != Player.m_localPlayer && p.GetComponent<ZNetView>().IsValid())
                .Select(p =>
                {
                    // The ZDO id and name are captured while the list is built, so choosing a
                    // player stores the id rather than the Player object; the object is looked up
                    // again when an action runs.
                    ZDOID id = p.GetComponent<ZNetView>().GetZDO().m_uid;
                    string name = p.GetPlayerName();
                    return Choice(name, () => { playerDestination = id; playerDestinationName = name; });
                }));
            // Lands 2 m above the chosen player's networked position, e.g. a player at height 30
            // puts you at 32. PlayerDestination throws when no player is chosen or the chosen one
            // is gone.
            ActionRow(page, "Selected player", "Teleport to", () => app.Features.Teleport(PlayerDestination().GetZDO().GetPosition() + Vector3.up * 2f),
                "Teleports you to the chosen player.");
            Coordinates(page, true);
            MarkerSelector(page, true);
        }

        private ZNetView PlayerDestination()
        {
            // Turns the stored ZDO id back into the loaded object. No choice, no ZNetScene, an
            // instance that cannot be found, or an invalid view all end in the same
            // ArgumentException and its prompt.
            GameObject target = playerDestination.IsNone() || !ZNetScene.instance ? null : ZNetScene.instance.FindInstance(playerDestination);
            ZNetView view = target ? target.GetComponent<ZNetView>() : null;
            if (!view || !view.IsValid()) throw new ArgumentException("Choose a player first.");
            return view;
        }

        /// <summary>
        /// Teleports the local player; remote moves the chosen player instead, through its network
        /// data, which its own game follows.
        /// </summary>
        private void MoveTo(Vector3 position, bool remote)
        {
            if (!remote)
            {
                app.Features.Teleport(position);
                return;
            }
            // PlayerDestination throws before anything is written when no valid player is chosen,
            // so no report is made in that case.
            PlayerDestination().GetZDO().SetPosition(position);
            app.Report("Moved " + playerDestinationName + " to " + position + ".");
        }
    }
}
