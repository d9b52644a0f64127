/*
 * Builds four pages of an in-game admin menu (settings, random events, farming and build tools)
 * out of shared row helpers, and runs the menu's lifecycle: showing and hiding the window,
 * capturing a new hotkey, closing overlays and handing input back to the game. The fields keep
 * typed text, selections and per-tab sub-tab choices on the view itself, so they survive each page
 * rebuild. Rows read live values through getter lambdas, and refreshers rewrite labels that can
 * change while a page stays open. Key capture spans two calls: a button on the settings page arms
 * BindingKey, and PollKeybind, called repeatedly, finishes or cancels it. Show builds the shell on
 * first use before activating it, while Hide closes overlays, tears down the menu's own input
 * module and leaves RestoreInput to give the EventSystem back to the game's modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimAdminMenu
{
    internal sealed partial class MenuView : IDisposable
    {
        private string filterQuery = "";
        private readonly HashSet<string> expandedSpecies = new HashSet<string>();
        /// <summary>
        /// Cleared by ResetScene, so the catalog is filled again after a scene change.
        /// </summary>
        private readonly List<Entry> catalog = new List<Entry>();
        private readonly List<KeyValuePair<Entry, Image>> catalogRows = new List<KeyValuePair<Entry, Image>>();
        private string catalogQuery = "";
        /// <summary>
        /// Kept as strings, exactly as typed into the text fields.
        /// </summary>
        private string quantity = "1", level = "1";
        private Skills.SkillType selectedSkill = Skills.SkillType.Swords;
        private string skillLevel = "25", x = "0", y = "100", z = "0", message = "", alias = "", powerName = "";
        private string locationName = "", foodName = "";
        private string statusSearch = "", statusName = "", bookmarkName = "", selectedBookmark = "",
            blueprintName = "", selectedBlueprint = "", blueprintImport = "";
        private bool weatherInstant = true;
        /// <summary>
        /// Placeholder captions shown until a player or marker is chosen.
        /// </summary>
        private string playerDestinationName = "Choose player", markerName = "Choose marker";
        // Each tab remembers which sub tab was open.
        private readonly int[] subTabs = new int[14];
        private readonly List<Image> navImages = new List<Image>();
        private readonly List<Image> subNavImages = new List<Image>();
        /// <summary>
        /// Closures that pages register to rewrite labels in place. Each one checks that its Unity
        /// object still exists before touching it.
        /// </summary>
        private readonly List<Action> refreshers = new List<Action>();
        private string menuSearch = "";
        /// <summary>
        /// (-1, -1) is the starting value, and the window-position action in settings writes the
        /// same value back. SetPosition overwrites it with real coordinates.
        /// </summary>
        private Vector2 position = new Vector2(-1, -1);
        private float restoreScrollValue = 1f;
        private int builtScrollKey = -1;
        private readonly Dictionary<int, float> scrollMemory = new Dictionary<int, float>();

        private void SettingsPage(RectTransform page)
        {
            // The row lambdas capture this instance. That is why the load and reset actions below
            // set rebuild: the rebuilt page then binds to whatever app.Settings.Data holds at that
            // point.
            SettingsData data = app.Settings.Data;
            Section(page, L.T("settings.section.controls"));
            Note(page, L.T("settings.controls.note"));
            RectTransform row = Row(page, 46);
            RectTransform key = Label(row, L.T("settings.open_menu"), 17, null, true).rectTransform;
            Stretch(key, 0, 0, 320, 0);
            TextMeshProUGUI current = Label(row, app.Hotkey.ToString(), 17, Gold, true);
            // Re-read every rebuild so closing and reopening the settings tab reflects
            // the live binding instead of freezing whatever was showing when the row was built.
            At(current.rectTransform, 350, 0, 175, 42);
            // The Unity bool check on current skips the update once the label has been destroyed
            // by a later rebuild.
            refreshers.Add(() =>
            {
                if (current) current.text = app.Hotkey.ToString();
            });
            Button bind = ActionButton(row, L.T("settings.change_key"), delegate
            {
                // A null feature id tells PollKeybind that this capture is for the menu hotkey
                // itself, not for a feature bind.
                BindingFeatureId = null;
                BindingKey = true;
                // Capture starts two frames later. If the click happens at frame 100,
                // bindAfterFrame is 101, and PollKeybind returns early at frames 100 and 101. The
                // click that pressed this button is therefore never read as the new key.
                bindAfterFrame = Time.frameCount + 1;
                bindText.text = L.T("settings.press_a_key");
            }, L.T("settings.change_key.help"));
            RectTransform bindRect = bind.transform as RectTransform;
            if (bindRect != null)
            {
                // Anchoring and pivoting at the right middle pins the 210 by 34 button to the
                // row's right edge, whatever the row's width.
                bindRect.anchorMin = bindRect.anchorMax = new Vector2(1, .5f);
                bindRect.pivot = new Vector2(1, .5f);
                bindRect.sizeDelta = new Vector2(210, 34);
            }
            // Stored so that StopBinding can put the caption back after capture ends. It is
            // replaced each time this page is built.
            bindText = bind.GetComponentInChildren<TextMeshProUGUI>();

            Section(page, L.T("settings.section.interface"));
            // The first lambda gives the current language caption and the second builds the list
            // of choices when the selector opens.
            SelectRow(page, L.T("settings.language"),
                () => MenuLanguage.SettingsLabel(data.language),
                () =>
                {
                    return LanguageChoices(data);
                });
            Note(page, L.T("settings.language.note"));
            // This extra note appears only when the effective language code uses Cyrillic.
            if (LocaleCodes.UsesCyrillic(MenuLanguage.EffectiveCode))
                Note(page, L.T("settings.language.font_preview"));
            // Menu scale is limited to 0.7 through 1.6.
            SliderRow(page, L.T("settings.menu_scale"), () => app.UiScale, v => app.UiScale = v, .7f, 1.6f, L.T("settings.menu_scale.help"));
            // Clearing the hover along with the toggle keeps a tooltip that is already showing
            // from lingering after tooltips are switched off.
            ToggleRow(page, L.T("settings.tooltips"), () => data.tooltips, v => { data.tooltips = v; ClearHover(); }, L.T("settings.tooltips.help"));
            ToggleRow(page, L.T("settings.block_inputs"), () => data.blockGameInputs, v => data.blockGameInputs = v,
                L.T("settings.block_inputs.help"));
            ActionRow(page, L.T("settings.window_position"), L.T("settings.window_position.action"),
                delegate
                {
                    position = new Vector2(-1, -1);
                }, L.T("settings.window_position.help"));

            Section(page, L.T("settings.section.saved"));
            ToggleRow(page, L.T("settings.save_on_close"), () => data.autoSave, v => data.autoSave = v,
                L.T("settings.save_on_close.help"));
            ToggleRow(page, L.T("settings.remember_character"), () => data.rememberPlayer, v => data.rememberPlayer = v,
                L.T("settings.remember_character.help"));
            ActionRow(page, L.T("settings.current_settings"), L.T("settings.current_settings.action"), () => app.Settings.Save(true),
                L.T("settings.current_settings.help"));
            ActionRow(page, L.T("settings.saved_settings"), L.T("settings.saved_settings.action"), delegate
            {
                // Character toggles are reapplied only when the loaded data says to remember the
                // character.
                app.Settings.Load();
                if (app.Settings.Data.rememberPlayer)
                    app.Settings.ApplyCharacterToggles();
                rebuild = true;
            }, L.T("settings.saved_settings.help"));
            DangerRow(page, L.T("settings.defaults"), L.T("settings.defaults.action"),
                L.T("settings.defaults.warning"), delegate
                {
                    app.Settings.Reset();
                    rebuild = true;
                });

            Section(page, L.T("settings.section.locales"));
            ActionRow(page, L.T("settings.export_locales"), L.T("settings.export_locales.action"), delegate
            {
                // A failed export is caught and shown as a toast with the exception message, so it
                // does not escape the button handler.
                try
                {
                    app.Report(L.Tf("toast.locales_exported", L.ExportForCommunity()));
                }
                catch (Exception e)
                {
                    app.Report(e.Message);
                }
            }, L.T("settings.export_locales.help"));
            ActionRow(page, L.T("settings.reload_locales"), L.T("settings.reload_locales.action"), delegate
            {
                // Texts are reloaded first and the effective language refreshed next, so that
                // OnLanguageChanged rebuilds with the new strings.
                L.Reload();
                MenuLanguage.RefreshEffective();
                // The whole shell, so the tab and sub-tab labels take the reloaded texts too.
                OnLanguageChanged();
                app.Report(L.T("toast.locales_reloaded"));
            }, L.T("settings.reload_locales.help"));

            Section(page, L.T("settings.section.achievements"));
            // This action goes through DangerRow, which carries a warning text, unlike the plain
            // ActionRow entries.
            DangerRow(page, L.T("settings.cheat_flag"), L.T("settings.cheat_flag.action"),
                L.T("settings.cheat_flag.warning"), delegate { app.ClearCharacterCheatFlag(); });

            Section(page, L.T("settings.section.credits"));
            Note(page, L.T("settings.credits.note"));
        }

        /// <summary>
        /// Lists the event running now with a stop button, then every named event the event system
        /// knows with a trigger button. Both parts depend on RandEventSystem.instance being
        /// present.
        /// </summary>
        private void EventsPage(RectTransform page)
        {
            PhaseFeatures ph = app.Phase;
            Section(page, L.T("ui.raid_controller"));
            ToggleRow(page, L.T("ui.never_get_raided"), () => ph.DisableRaids, v => ph.DisableRaids = v, L.T("ui.prevents_random_events_base_raids"));
            Section(page, L.T("ui.active_event"));
            // The instance is checked first so that HaveActiveEvent is only asked when an event
            // system exists.
            if (RandEventSystem.instance != null && RandEventSystem.HaveActiveEvent())
            {
                RandomEvent cur = RandEventSystem.instance.GetCurrentRandomEvent();
                ActionRow(page, Localization.instance.Localize(cur.m_name), L.T("ui.stop"),
                    delegate { RandEventSystem.instance.ResetRandomEvent(); rebuild = true; });
            }
            else Note(page, L.T("ui.no_active_event"));
            Section(page, L.T("ui.trigger_specific_event"));
            if (RandEventSystem.instance != null)
            {
                List<RandomEvent> events = RandEventSystem.instance.m_events;
                // Null events and events with an empty name are skipped, so every row has a name
                // to localize and trigger by.
                if (events != null) foreach (RandomEvent evt in events.Where(delegate (RandomEvent v) { return v == null ? false : !string.IsNullOrEmpty(v.m_name); }))
                        ActionRow(page, Localization.instance.Localize(evt.m_name), L.T("ui.trigger"),
                            delegate
                            {
                                // The event is started by name at the local player's current
                                // position, and rebuild then makes it appear under the active
                                // event section.
                                RandEventSystem.instance.SetRandomEventByName(evt.m_name, Player.m_localPlayer.transform.position);
                                rebuild = true;
                            });
            }
            else Note(page, L.T("ui.join_a_world_to_see"));
        }
        /// <summary>
        /// Stops right after RequireCharacter's output when it returns false, so none of the
        /// character-dependent rows are built.
        /// </summary>
        private void FarmingPage(RectTransform page)
        {
            if (!RequireCharacter(page)) return;
            PhaseFeatures ph = app.Phase;
            Section(page, L.T("ui.cultivator"));
            ToggleRow(page, L.T("ui.plant_everything"), () => app.Settings.Data.plantEverything,
                delegate (bool v)
                {
                    // This toggle writes the setting, applies it at once through Tick, and saves
                    // straight away whether or not auto-save is on.
                    app.Settings.Data.plantEverything = v;
                    PlantEverything.Tick();
                    app.Settings.Save();
                }, L.T("ui.plant_crops_trees_and_decorations"));
            Note(page, L.T("ui.your_plants_stay_when_turned"));
            // Whether the refresh row exists depends on the value at build time.
            if (app.Settings.Data.plantEverything)
                ActionRow(page, L.T("ui.plant_list"), "Refresh", PlantEverything.Refresh, L.T("ui.reload_the_plants_available_in"));

            Section(page, "Growth");
            ToggleRow(page, "Instant plant growth", () => ph.InstantPlantGrow, v => ph.InstantPlantGrow = v,
                "Crops mature almost immediately.");
            // A value of 1 leaves speeds as they are, per the row's help text; the slider goes up
            // to 25.
            SliderRow(page, "Production speed", () => ph.ProductionSpeedMult, v => ph.ProductionSpeedMult = v, 1, 25,
                "Also speeds cooking, fermenting, smelting, and growth on stations you own. 1 is vanilla.");
            ActionRow(page, "Nearby plants", "Force grow", Release250.GrowNearbyPlants,
                "Finishes nearby plants in the world radius.");

            Section(page, "Taming");
            // One radius drives the grow, tame and heal rows, while the auto-feed and heal sliders
            // below keep separate ranges.
            SliderRow(page, "World / farm radius (m)", () => app.World.Radius, v => app.World.Radius = v, 1, 200,
                "Shared radius for grow, tame, and heal actions.");
            ActionRow(page, "Nearby creatures", "Tame", Release250.TameNearby,
                "Tames eligible creatures within the radius.");
            ToggleRow(page, "Auto-feed tames", () => ph.AutoFeedTames, v => ph.AutoFeedTames = v,
                "Keeps hungry tames fed in range when you own them.");
            SliderRow(page, "Auto-feed radius (m)", () => Release250.AutoFeedRadius, v => Release250.AutoFeedRadius = v, 1, 100,
                "Range for auto-feed and breeding helpers.");
            ActionRow(page, "Nearby tames", "Heal", Release250.HealTames,
                "Fully heals tamed creatures in the heal radius.");
            SliderRow(page, "Heal radius (m)", () => Release250.FarmHealRadius, v => Release250.FarmHealRadius = v, 1, 100,
                "Range for heal tames.");

            Section(page, "Breeding");
            ActionRow(page, "Nearby Procreation", "Make pregnant", Release250.SpeedBreeding,
                "Starts pregnancy on nearby breedable animals you own. Birth still follows normal timing.");
            Note(page, "Breeding only works on creatures you own. On co-op, the host usually needs to run this.");
        }
        /// <summary>
        /// Drives the copy and paste workflow: set corners, optionally grow the box, copy into the
        /// clipboard, then preview with offsets and confirm. A blueprint library saves, loads,
        /// renames, deletes, exports and imports clipboards by name. Piece scaling and hammer
        /// settings follow.
        /// </summary>
        private void BuildToolsPage(RectTransform page)
        {
            if (!RequireCharacter(page)) return;
            PhaseFeatures ph = app.Phase;
            Section(page, "Copy / paste structure");
            Note(page, "1) Set A/B corners (or Fit to location). 2) Optional Grow. 3) Copy. 4) Preview, then Confirm. Cyan box = volume. With World structures on, ruins and houses in the volume are included. Large copies can hitch.");
            ToggleRow(page, "Use feet for corners", () => Release250.CopyUseFeet, v => Release250.CopyUseFeet = v,
                "When on, corners use your feet instead of the look-hit. Useful for flat pads.");
            ToggleRow(page, "Include world structures", () => Release250.IncludeWorldStructures, v => Release250.IncludeWorldStructures = v,
                "When on, copy includes world ruins, houses, and arenas in the volume, including builds you do not own. Large copies can lag; paste may need host ownership.");
            ActionRow(page, "Corner A (look or feet)", "Set A", Release250.SetCornerA,
                "Sets the first corner. Looking at a piece snaps to that structure.");
            ActionRow(page, "Corner B (look or feet)", "Set B", Release250.SetCornerB,
                "Sets the second corner. Together with A this defines the copy box.");
            ActionRow(page, "Corners", "Clear", Release250.ClearCopyCorners,
                "Clears Corner A and Corner B.");
            ActionRow(page, "Nearby Location", "Fit A-B", Release250.FitSelectionToNearbyLocation,
                "Snaps A-B to the location under the crosshair (or nearest within 40 m) and turns on world structures. Huge areas can be thousands of pieces.");
            ActionRow(page, "Selection", "Grow to pieces", Release250.GrowCopyToOverlapping,
                "Expands A-B until overlapping structures in the volume are enclosed.");
            ActionRow(page, "Copy volume", "Copy", Release250.CopyStructureVolume,
                "Copies buildable pieces in the A-B box. Cap " + Release250.MaxCopiedPieces + ". Large copies are heavy; paste may need host ownership.");
            Section(page, "Paste preview");
            ActionRow(page, "Preview at feet", "Preview", delegate { Release250.BeginPastePreview(false); },
                "Shows transparent blue ghosts at your feet. Adjust height/yaw/nudge, then Confirm.");
            ActionRow(page, "Preview at crosshair", "Preview", delegate { Release250.BeginPastePreview(true); },
                "Shows transparent blue ghosts at the look-hit. Adjust, then Confirm.");
            SliderRow(page, "Paste height (m)", () => Release250.PasteHeightOffset, v => Release250.PasteHeightOffset = v, -20, 40,
                "Vertical offset for the active paste preview.");
            SliderRow(page, "Paste yaw (°)", () => Release250.PasteYaw, v => Release250.PasteYaw = v, -180, 180,
                "Yaw rotation of the paste preview.");
            SliderRow(page, "Paste nudge X (m)", () => Release250.PasteNudgeX, v => Release250.PasteNudgeX = v, -20, 20,
                "Horizontal nudge left/right in preview space.");
            SliderRow(page, "Paste nudge Z (m)", () => Release250.PasteNudgeZ, v => Release250.PasteNudgeZ = v, -20, 20,
                "Horizontal nudge forward/back in preview space.");
            ToggleRow(page, L.T("build.paste_level"), () => Release250.PasteLevelGround, v => Release250.PasteLevelGround = v,
                L.T("build.paste_level.help"));
            ToggleRow(page, L.T("build.paste_per_piece"), () => Release250.PasteLevelPerPiece, v => Release250.PasteLevelPerPiece = v,
                L.T("build.paste_per_piece.help"));
            SliderRow(page, L.T("build.paste_feather"), () => Release250.PasteFeather, v => Release250.PasteFeather = v, 0, 12,
                L.T("build.paste_feather.help"));
            ActionRow(page, "Confirm paste", "Commit", Release250.ConfirmPaste,
                "Places the clipboard at the preview position.");
            ActionRow(page, "Cancel preview", "Cancel", delegate { Release250.CancelPastePreview(); },
                "Clears the paste ghost without placing.");
            // "0.#" is applied to each component of the corner, so each coordinate shows at most
            // one decimal. A refresher keeps the line current as the actions above change it.
            TextMeshProUGUI copyStatus = Label(page, "", 15f, Muted);
            Fixed(copyStatus.rectTransform, 44);
            // The early return covers a label destroyed by a later rebuild.
            Action showCopyStatus = () =>
            {
                if (!copyStatus) return;
                // Vector3.ToString("0.#") formats each component with that pattern, so a corner at
                // (12.34, 5, -7.06) shows as "(12.3, 5, -7.1)". A corner with no value shows
                // "unset".
                string boxA = Release250.CornerA.HasValue ? Release250.CornerA.Value.ToString("0.#") : "unset";
                string boxB = Release250.CornerB.HasValue ? Release250.CornerB.Value.ToString("0.#") : "unset";
                copyStatus.text = "A: " + boxA + "  ·  B: " + boxB + "  ·  Clipboard pieces: " + Release250.Clipboard.Count +
                    (Release250.PastePreviewActive ? "  ·  Preview ON" : "") +
                    (Release250.IncludeWorldStructures ? "  ·  World ON" : "  ·  World OFF");
            };
            Repeat(showCopyStatus);

            Section(page, "Saved blueprints");
            Note(page, "Saved across worlds and characters. Export a .vbp file to share a full build (pieces included).");
            // 48 is passed as the last argument here, while the import field passes 120.
            Field(page, "Blueprint name", blueprintName, v => blueprintName = v,
                "Name used when saving or renaming.", 48);
            ActionRow(page, "Current clipboard", "Save blueprint",
                delegate { BlueprintStore.SaveFromClipboard(blueprintName); },
                "Saves the current clipboard into your blueprint library.");
            // An empty selection shows "Choose blueprint", the same state Delete returns to.
            SelectRow(page, "Blueprint",
                () => string.IsNullOrEmpty(selectedBlueprint) ? "Choose blueprint" : selectedBlueprint,
                BlueprintChoices);
            ActionRow(page, "Selected", "Load to clipboard",
                delegate { BlueprintStore.LoadToClipboard(selectedBlueprint); },
                "Loads the blueprint into the clipboard. Then use Paste preview or Confirm.");
            ActionRow(page, "Selected", "Paste at feet", delegate
            {
                // Loading replaces the clipboard before pasting, so whatever was copied earlier is
                // lost. PasteStructure(false) places the blueprint at the feet without a preview.
                BlueprintStore.LoadToClipboard(selectedBlueprint);
                Release250.PasteStructure(false);
            }, "Loads the blueprint and pastes at your feet (no preview).");
            ActionRow(page, "Selected", "Rename",
                delegate
                {
                    // After renaming, the selection is set to the name field cut by Rules.Text to
                    // 64 and trimmed, so later actions point at the new name, not the old one.
                    BlueprintStore.Rename(selectedBlueprint, blueprintName);
                    selectedBlueprint = Rules.Text(blueprintName, 64).Trim();
                },
                "Renames the selected blueprint to the name field above.");
            DangerRow(page, "Selected blueprint", "Delete", "Removes this blueprint from your library.",
                delegate { BlueprintStore.Delete(selectedBlueprint); selectedBlueprint = ""; });
            ActionRow(page, "Selected", "Export .vbp", delegate { BlueprintStore.Export(selectedBlueprint); },
                "Writes a shareable blueprints/<name>.vbp file with all pieces.");
            // This field takes either a file name under blueprints/ or a full path, as its help
            // text states.
            Field(page, "Import file / path", blueprintImport, v => blueprintImport = v,
                "File name under blueprints/, or a full path to a .vbp.", 120);
            SelectRow(page, "Export folder file",
                () => string.IsNullOrEmpty(blueprintImport) ? "Pick .vbp" : blueprintImport,
                BlueprintImportChoices);
            ActionRow(page, "Import into library", "Import",
                delegate { BlueprintStore.ImportFile(blueprintImport); },
                "Adds the file to your library. Same names overwrite.");

            Section(page, "Piece scale");
            SliderRow(page, "Scale", () => Release250.PieceScale, v => Release250.PieceScale = v, 0.25f, 4f,
                "Target scale for the look-at piece (0.25-4x).");
            ActionRow(page, "Look-at piece", "Apply scale",
                delegate { Release250.ScaleLookPiece(Release250.PieceScale); },
                "Scales the piece under the crosshair (you must own it).");
            Section(page, "Hammer");
            ToggleRow(page, L.T("build.level_on_place"), () => Release250.LevelOnPlace, v => Release250.LevelOnPlace = v,
                L.T("build.level_on_place.help"));
            // This slider edits the same PasteFeather value as the one in the paste preview
            // section, so moving either one changes both.
            SliderRow(page, L.T("build.paste_feather"), () => Release250.PasteFeather, v => Release250.PasteFeather = v, 0, 12,
                L.T("build.level_on_place.feather"));
            Section(page, "Repair hammer AoE");
            ToggleRow(page, "Repair while hammering", () => ph.RepairHammerAoe, v => ph.RepairHammerAoe = v,
                "While holding a hammer, periodically repairs nearby structures.");
            SliderRow(page, "Hammer repair radius (m)", () => Release250.RepairHammerRadius, v => Release250.RepairHammerRadius = v, 1, 40,
                "AoE repair range.");
            // The player is obtained through app.RequirePlayer at click time, and the current
            // hammer radius is read at that moment.
            ActionRow(page, "Repair once now", "Repair", () => Release250.RepairAoe(app.RequirePlayer(), Release250.RepairHammerRadius, false),
                "One-shot repair in hammer radius.");
        }
        private string TabLabel(int index)
        {
            // Looks up the localization key for the tab index. An index outside TabKeys throws.
            return L.T(TabKeys[index]);
        }

        private static string[] SubTabKeys(int main)
        {
            // Only main tabs 0, 1, 7 and 10 have sub tabs. Every other index returns null.
            switch (main)
            {
                case 0: return new[] {
                    "sub.character.combat", "sub.character.survival",
                    "sub.character.food", "sub.character.movement", "sub.character.powers"
                };
                case 1: return new[] {
                    "sub.build.placement", "sub.build.crafting", "sub.build.structure",
                    "sub.build.stations", "sub.build.loot", "sub.build.tools"
                };
                case 7: return new[] { "sub.world.environment", "sub.world.creatures", "sub.world.terrain" };
                case 10: return new[] { "Settings", "Filters" };
                default: return null;
            }
        }

        /// <summary>
        /// True only while the settings tab is the open tab.
        /// </summary>
        private bool SettingsDense => tab == SettingsTab;

        internal bool EditingText
        {
            get
            {
                // True only when an event system exists, it has a selected object, and that object
                // has a focused TMP_InputField. "== true" turns a missing component, which yields
                // null, into false.
                return inputSystem && inputSystem.currentSelectedGameObject &&
                    inputSystem.currentSelectedGameObject.GetComponent<TMP_InputField>()?.isFocused == true;
            }
        }

        internal BaseInputModule InputModule { get; private set; }
        internal Vector2 Position => position;

        internal MenuView(Plugin app)
        {
            this.app = app;
            // The view subscribes to language changes here, so every open page relabels itself
            // when the language changes.
            MenuLanguage.Changed += OnLanguageChanged;
        }

        internal void SetPosition(float x, float y)
        {
            position = new Vector2(x, y);
        }

        internal void ResetScene()
        {
            // Overlays are closed and the catalog emptied before flagging a rebuild, so nothing
            // from the previous scene remains on screen.
            ClearHover();
            CancelConfirmation();
            ClosePopup();
            catalog.Clear();
            rebuild = true;
        }

        internal void StopBinding()
        {
            // Both flags are cleared together, so the next capture starts with the menu hotkey as
            // its default target.
            BindingKey = false;
            BindingFeatureId = null;
            if (bindText) bindText.text = L.T("chrome.change_key");
        }

        internal void PollKeybind()
        {
            // Does nothing unless a capture is armed and at least two frames have passed since it
            // was armed. Escape cancels the capture without binding anything.
            if (!BindingKey || Time.frameCount <= bindAfterFrame) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                StopBinding();
                return;
            }
            // Every KeyCode value is scanned on each call. The first key that passes
            // Rules.ValidHotkey and went down this frame is used.
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            {
                if (!Rules.ValidHotkey(key) || !Input.GetKeyDown(key)) continue;
                if (string.IsNullOrEmpty(BindingFeatureId))
                {
                    // For the menu hotkey, a key already held by any registered feature is refused
                    // with a conflict toast, and the old hotkey is kept.
                    HotkeyFeature clash = HotkeyRegistry.All.FirstOrDefault(f => f.Key == key);
                    if (clash != null)
                    {
                        app.Report(L.Tf("toast.hotkey_conflict", clash.Label));
                        StopBinding();
                        return;
                    }
                    app.Hotkey = key;
                    StopBinding();
                    app.Report(L.Tf("toast.menu_key", key));
                    // The new binding is saved only when auto-save is on; otherwise it lasts only
                    // until the settings are saved another way.
                    if (app.Settings != null && app.Settings.Data.autoSave) app.Settings.Save();
                    return;
                }
                // A non-null result is the message to show when Bind refuses the key. The menu
                // hotkey is passed in alongside the feature id and the pressed key.
                string taken = HotkeyRegistry.Bind(BindingFeatureId, key, app.Hotkey);
                if (taken != null)
                {
                    app.Report(taken);
                    StopBinding();
                    return;
                }
                HotkeyFeature feature = HotkeyRegistry.Find(BindingFeatureId);
                StopBinding();
                // If the feature can't be found after binding, the toast falls back to the
                // section's label.
                app.Report(L.Tf("toast.feature_key", feature != null ? feature.Label : L.T("hotkeys.section.feature_binds"), key));
                if (app.Settings != null && app.Settings.Data.autoSave) app.Settings.Save();
                return;
            }
        }

        // Returns true when something was open and has been closed, so the caller can
        // swallow the keystroke.
        internal bool DismissOverlay()
        {
            // The dialog is checked before the popup, so one Escape closes only the topmost of the
            // two.
            if (dialog)
            {
                CancelConfirmation();
                return true;
            }
            if (popup)
            {
                ClosePopup();
                return true;
            }
            return false;
        }

        internal void Show()
        {
            // The shell is built only once. Later calls reuse it and just reactivate it.
            if (!root) BuildShell();
            root.SetActive(true);
            AttachInput();
            // The page is built after input is attached and before FitWindow, so the window is
            // sized to the content it now holds.
            BuildPage();
            FitWindow();
            ClearHover();
        }

        internal void Hide()
        {
            // Overlays and binding capture are ended before input is detached, so none of them is
            // left waiting for input that the menu no longer receives.
            ClearHover();
            ClosePopup();
            CancelConfirmation();
            StopBinding();
            DetachMenuInput();
            // Deselecting clears any focused text field, so EditingText reads false once the menu
            // is closed.
            if (inputSystem) inputSystem.SetSelectedGameObject(null);
            if (ownedSystem) ownedSystem.SetActive(false);
            if (root) root.SetActive(false);
        }

        private void DetachMenuInput()
        {
            if (InputModule)
            {
                // The module is deactivated, disabled and has its override cleared before Destroy.
                // Unity only destroys the object at the end of the frame, so these steps stop it
                // from handling input in the meantime.
                InputModule.DeactivateModule();
                InputModule.enabled = false;
                InputModule.inputOverride = null;
                UnityEngine.Object.Destroy(InputModule);
                InputModule = null;
            }
            if (rawInput)
            {
                UnityEngine.Object.Destroy(rawInput);
                rawInput = null;
            }
        }

        // Puts the host game's own EventSystem back in charge once the menu closes, so
        // its normal menus work again.
        internal void RestoreInput()
        {
            if (!inputSystem) return;
            // Every other input module on the event system is enabled again. The menu's own module
            // is skipped.
            foreach (BaseInputModule module in inputSystem.GetComponents<BaseInputModule>())
            {
                if (!module || module == InputModule) continue;
                module.enabled = true;
            }
            // The module saved in previousModule is used when it exists. Otherwise the first
            // enabled module on the event system is used.
            BaseInputModule preferred = previousModule ? previousModule : inputSystem.GetComponents<BaseInputModule>().FirstOrDefault(delegate (BaseInputModule m) { return m && m.enabled; });
            if (preferred)
            {
                // ChangeEventModule is a non-public EventSystem method, so it is looked up by
                // reflection and invoked to make the chosen module the current one.
                Reflection.Method(typeof(EventSystem), "ChangeEventModule", typeof(BaseInputModule))
                    .Invoke(inputSystem, new object[] { preferred });
            }
        }
    }
}
