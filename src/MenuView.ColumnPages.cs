/*
 * Builds three pages of the admin menu (character, building and inventory, and overlay) as titled
 * groups of toggles, sliders, dropdowns, text fields and action buttons. Each page fits its
 * rectangle first, then places groups through Col, which takes a column counter by reference, and
 * Group, which takes a running top by reference; every group on a page uses the same top variable.
 * Each control is bound to a getter lambda for its shown value and a setter lambda that writes
 * into feature objects, settings data or static classes. Toggles that act on the local player
 * directly wrap the call in Run.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal sealed partial class MenuView : IDisposable
    {
        /// <summary>
        /// Lays out the character page in six groups. The god, ghost and flight toggles read their
        /// state from the live player rather than from a stored flag, so they always show what the
        /// game reports.
        /// </summary>
        void PlayerPage(Rect r)
        {
            r = FitRect(r);
            // The app subsystems are cached in locals so the many lambdas below capture these
            // short names. The lambdas still read and write the shared feature objects.
            PlayerFeatures f = app.Features; PhaseFeatures p = app.Phase; ExpansionFeatures e = app.Expansion; SettingsData d = app.Settings.Data;
            // i0 and i1 are separate counters handed to Col, and the groups that share one counter
            // share it by reference. top is one value threaded through every Group on this page.
            int i0 = 0; int i1 = 0; float top = r.y + 2f;
            Group(Col(r, 24, 8, ref i0), "character.stats", ref top, r, () =>
            {
                // The Unity bool test on m_localPlayer is false both when no player exists and
                // when it has been destroyed. In either case the toggle shows off instead of
                // throwing.
                Toggle("character.god", () => global::Player.m_localPlayer && global::Player.m_localPlayer.InGodMode(), v => Run(() => f.God(v)));
                Toggle("character.ghost", () => global::Player.m_localPlayer && global::Player.m_localPlayer.InGhostMode(), v => Run(() => f.Ghost(v)));
                Toggle("character.freeze_skills", () => p.FreezeSkills, v => p.FreezeSkills = v);
                Toggle("character.freeze_xp", () => p.FreezeXp, v => p.FreezeXp = v);
                // Dropdown takes a label getter and a factory that builds the choice list; the
                // choices are expected to write selectedSkill.
                Dropdown("character.skill", () => selectedSkill.ToString(), () => SkillChoices());
                // The label starts empty and only gets text once showLevel runs.
                TextMeshProUGUI current = Label(string.Empty);
                Action showLevel = () =>
                {
                    // The label itself is checked too, because it can be destroyed while showLevel
                    // is still registered; the method then does nothing.
                    if (!current || !global::Player.m_localPlayer) return;
                    // Finds the entry for selectedSkill in the player's skill list, skipping
                    // entries with no m_info. If the player has never trained that skill, the
                    // result is null.
                    Skills.Skill skill = global::Player.m_localPlayer.GetSkills().GetSkillList().FirstOrDefault(s => s.m_info != null && s.m_info.m_skill == selectedSkill);
                    // A missing skill shows "0". Otherwise the level is formatted with up to two
                    // decimals in invariant culture, so 12.5 shows as "12.5", 7 as "7" and 3.456
                    // as "3.46".
                    current.text = L.Tf("character.current_level", skill == null ? "0" : skill.m_level.ToString("0.##", CultureInfo.InvariantCulture));
                };
                // Repeat receives showLevel so the level label can be refreshed again after the
                // first build, not only filled once.
                Repeat(showLevel);
            });
            Group(Col(r, 24, 8, ref i0), "character.status", ref top, r, () =>
            {
                TextField("character.status_search", statusSearch, v => statusSearch = v);
                // While no effect is chosen, the button shows the fixed text "Choose effect"
                // instead of an empty label.
                Dropdown("character.status_effect", () => string.IsNullOrEmpty(statusName) ? "Choose effect" : statusName, () => StatusChoices());
                // Apply and remove both act on whatever statusName holds at click time, including
                // an empty name if nothing was picked.
                Action("character.apply_status", () => FeatureSuite.ApplyStatusEffect(statusName));
                Action("character.remove_status", () => FeatureSuite.RemoveStatusEffect(statusName));
            });
            Group(Col(r, 24, 8, ref i1), "character.food", ref top, r, () =>
            {
                Toggle("character.inf_food", () => p.InfFood, v => p.InfFood = v);
                Toggle("character.inf_food_buff", () => p.InfFoodBuff, v => p.InfFoodBuff = v);
                Toggle("character.no_decay", () => p.NoFoodDecay, v => p.NoFoodDecay = v);
                Toggle("character.always_eat", () => p.AlwaysCanEat, v => p.AlwaysCanEat = v);
                Toggle("character.no_food_cooldown", () => p.NoFoodCooldown, v => p.NoFoodCooldown = v);
                // FoodLabel turns the stored food name into the shown text; "Choose food" appears
                // while nothing is selected.
                Dropdown("character.any_food", () => string.IsNullOrEmpty(foodName) ? "Choose food" : FoodLabel(foodName), () => FoodChoices());
                Action("character.eat_food", () => e.EatFoodByName(foodName));
            });
            Group(Col(r, 24, 8, ref i1), "character.movement", ref top, r, () =>
            {
                Toggle("character.flight", () => global::Player.m_localPlayer && global::Player.m_localPlayer.IsDebugFlying(), v => Run(() => f.Fly(v)));
                Toggle("character.noclip", () => p.Noclip, v => p.Noclip = v);
                Toggle("character.super_jump", L.T("character.super_jump_help"), () => e.SuperJump, v => e.SuperJump = v);
                // The jump multiplier is written straight into settings data with no save call
                // here, unlike walk on water below.
                Slider("character.jump_multiplier", () => d.jumpMultiplier, 1f, 25f, v => d.jumpMultiplier = v);
                Toggle("character.infinite_jumps", () => p.InfiniteJumps, v => p.InfiniteJumps = v);
                // The four speed multipliers allow 0, so a slider can stop that kind of movement
                // entirely; normalize below resets them.
                Slider("character.walk", () => p.WalkSpeedMult, 0, 10f, v => p.WalkSpeedMult = v);
                Slider("character.run", () => p.RunSpeedMult, 0, 10f, v => p.RunSpeedMult = v);
                Slider("character.swim", () => p.SwimSpeedMult, 0, 10f, v => p.SwimSpeedMult = v);
                Slider("character.sneak", () => p.SneakSpeedMult, 0, 10f, v => p.SneakSpeedMult = v);
                // The chained assignment runs right to left, so all four multipliers end at 1f in
                // a single click.
                Action("character.normalize_speed", () => p.WalkSpeedMult = p.RunSpeedMult = p.SwimSpeedMult = p.SneakSpeedMult = 1f);
                Toggle("character.move_underwater", () => p.MoveUnderwater, v => p.MoveUnderwater = v);
                Toggle("character.no_water_stamina", () => p.NoWaterStaminaDamage, v => p.NoWaterStaminaDamage = v);
                // This toggle saves settings at once with Save(false) right after changing
                // walkOnWater, so the change persists without any other save step.
                Toggle("character.walk_on_water", () => d.walkOnWater, v => { d.walkOnWater = v; app.Settings.Save(false); });
            });
            // The last two groups get their own fresh counters starting at 0, while top carries on
            // from the groups above.
            int i2 = 0; int i3 = 0;
            Group(Col(r, 24, 8, ref i2), "character.mounted_movement", ref top, r, () =>
            {
                Toggle("character.flying_mount", () => p.FlyingMount, v => p.FlyingMount = v);
                Toggle("character.mount_creatures", () => p.MountAnyCreature, v => p.MountAnyCreature = v);
                // Arming sets a static flag on Release250 and posts a localized notice only when
                // turned on. Turning it off is silent.
                Toggle("character.mount_next", () => Release250.MountNextArmed, v => { Release250.MountNextArmed = v; if (v) app.Report(L.T("character.mount_next.armed")); });
                Toggle("character.boat_boost", () => p.BoatBoost, v => p.BoatBoost = v);
                // The boat speed slider starts at 0.5, so a boat can be slowed to half speed but
                // never stopped by this control.
                Slider("character.boat_speed", () => p.BoatSpeedMult, 0.5f, 10f, v => p.BoatSpeedMult = v);
                Toggle("character.boat_flying", () => p.BoatStable, v => p.BoatStable = v);
                Toggle("character.boat_fly", () => p.BoatFly, v => p.BoatFly = v);
                Toggle("character.force_wind", () => p.ForceWind, v => p.ForceWind = v);
                Toggle("character.boat_health", () => p.BoatInfHealth, v => p.BoatInfHealth = v);
                Toggle("character.easy_cart", () => p.EasyCart, v => p.EasyCart = v);
                // CartEase runs from 0.1 to 1 and is never 0.
                Slider("character.cart_ease", () => p.CartEase, 0.1f, 1f, v => p.CartEase = v);
                Toggle("character.cart_health", () => p.CartInfHealth, v => p.CartInfHealth = v);
            });
            Group(Col(r, 24, 8, ref i3), "character.power", ref top, r, () =>
            {
                // Every status effect is offered; EquipPower refuses one that isn't a guardian
                // power (GP_ name) with its own message.
                // Entries that are null, destroyed or have an empty m_name are dropped. The value
                // stored in powerName is the object name, not m_name, and the list is sorted by
                // its display label.
                Dropdown("character.power", () => string.IsNullOrEmpty(powerName) ? "Choose power" : PowerLabel(powerName), () => ObjectDB.instance.m_StatusEffects
                    .Where(s => s && !string.IsNullOrEmpty(s.m_name))
                    .OrderBy(s => PowerLabel(s.name))
                    .Select(s => { string name = s.name; return Choice(PowerLabel(name), () => { powerName = name; }); }));
                // EquipPower gets the object name stored in powerName, not the display label.
                Action("character.equip_power", () => e.EquipPower(powerName));
                Toggle("character.instant_cooldown", () => p.InstantGuardianCooldown, v => p.InstantGuardianCooldown = v);
                Toggle("character.hold_power", () => p.HoldGuardianPower, v => p.HoldGuardianPower = v);
            }, 2, 8);
        }

        /// <summary>
        /// Lays out the building, crafting, structures, stations, loot and inventory groups across
        /// three column counters. Inventory capacity settings go through the local Capacity helper.
        /// </summary>
        void Build(Rect r)
        {
            r = FitRect(r);
            PlayerFeatures f = app.Features; PhaseFeatures p = app.Phase;
            int i0 = 0; int i1 = 0; int i2 = 0; float top = r.y + 2f;
            // A capacity edit is applied at once, with a status line.
            void Capacity(System.Action set) { set(); Run(() => InventoryCapacity.ApplyAll(true)); }
            Group(Col(r, 24, 8, ref i0), "build.building", ref top, r, () =>
            {
                // No cost mirrors the player's own NoCostCheat state and changes it through Run,
                // like the god toggle.
                Toggle("build.no_cost", () => global::Player.m_localPlayer && global::Player.m_localPlayer.NoCostCheat(), v => Run(() => f.NoCost(v)));
                Toggle("build.everywhere", () => p.BuildEverywhere, v => p.BuildEverywhere = v);
                Toggle("build.ignore_unstable", () => p.IgnoreUnstable, v => p.IgnoreUnstable = v);
                Toggle("build.ignore_player_block", () => p.IgnorePlayerBlock, v => p.IgnorePlayerBlock = v);
                Toggle("build.allow_overlap", () => p.AllowOverlap, v => p.AllowOverlap = v);
                Toggle("build.ignore_mystical_force", () => p.IgnoreMysticalForce, v => p.IgnoreMysticalForce = v);
                Toggle("build.extended_distance", () => p.ExtendedBuildDistance, v => p.ExtendedBuildDistance = v);
                Slider("build.distance_multiplier", () => p.BuildDistanceMult, 1f, 10f, v => p.BuildDistanceMult = v);
                Toggle("build.fine_rotation", () => p.FineBuildRotation, v => p.FineBuildRotation = v);
            });
            Group(Col(r, 24, 8, ref i1), "build.crafting", ref top, r, () =>
            {
                Toggle("build.inf_workbench_radius", () => p.InfWorkbenchRadius, v => p.InfWorkbenchRadius = v);
                Toggle("build.workbench_no_roof", () => p.WorkbenchNoRoof, v => p.WorkbenchNoRoof = v);
                Toggle("build.station_level", () => p.StationLevel10, v => p.StationLevel10 = v);
                Toggle("build.free_craft", () => p.FreeCraft, v => p.FreeCraft = v);
                Toggle("build.craft_from_chests", () => p.CraftFromChests, v => p.CraftFromChests = v);
                Slider("build.craft_chest_radius", () => p.CraftChestRadius, 5f, 100f, v => p.CraftChestRadius = v);
                Toggle("build.fast_craft", () => f.FastCraft, v => f.FastCraft = v);
                Toggle("build.forge_always_succeed", () => p.ForgeAlwaysSucceed, v => p.ForgeAlwaysSucceed = v);
                Toggle("build.forge_never_break", () => p.ForgeNeverBreak, v => p.ForgeNeverBreak = v);
            });
            Group(Col(r, 24, 8, ref i0), "build.structures", ref top, r, () =>
            {
                Toggle("build.indestructible", () => p.IndestructibleBuildings, v => p.IndestructibleBuildings = v);
                Toggle("build.no_rain_damage", () => p.NoRainDamage, v => p.NoRainDamage = v);
                Toggle("build.no_underwater_damage", () => p.NoUnderwaterBuildingDamage, v => p.NoUnderwaterBuildingDamage = v);
                // The world radius slider writes app.World.Radius, not a build phase flag, even
                // though it sits in the structures group.
                Slider("build.world_radius", () => app.World.Radius, 1f, 50f, v => app.World.Radius = v);
            });
            Group(Col(r, 24, 8, ref i1), "build.stations", ref top, r, () =>
            {
                Toggle("build.inf_station_fuel", () => p.InfStationFuel, v => p.InfStationFuel = v);
                Toggle("build.fireplace_no_wet", () => p.FireplaceNoWet, v => p.FireplaceNoWet = v);
                Toggle("build.station_slots", () => p.StationSlots999, v => p.StationSlots999 = v);
                Toggle("build.station_always_on", () => p.StationAlwaysOn, v => p.StationAlwaysOn = v);
                Slider("build.production_speed", () => p.ProductionSpeedMult, 1f, 100f, v => p.ProductionSpeedMult = v);
                Toggle("build.instant_cook", () => p.InstantCook, v => p.InstantCook = v);
                Toggle("build.instant_ferment", () => p.InstantFerment, v => p.InstantFerment = v);
                Toggle("build.instant_smelt", () => p.InstantSmelt, v => p.InstantSmelt = v);
            });
            Group(Col(r, 24, 8, ref i2), "build.loot", ref top, r, () =>
            {
                Toggle("build.force_trophy", () => p.ForceTrophy, v => p.ForceTrophy = v);
                // The trophy count is kept as a whole number, so a slider value of 3.6 is stored
                // as 4.
                Slider("build.force_trophy_count", () => p.ForceTrophyCount, 1f, 10f, v => p.ForceTrophyCount = Mathf.RoundToInt(v));
            });
            Group(Col(r, 24, 8, ref i2), "build.inventory", ref top, r, () =>
            {
                Slider("build.carry_multiplier", () => p.CarryMultiplier, 1f, 100f, v => p.CarryMultiplier = v);
                Toggle("build.weight", () => f.Weight, v => f.Weight = v);
                Toggle("build.no_encumber", () => p.NoEncumber, v => p.NoEncumber = v);
                Toggle("build.item_magnet", () => p.ItemMagnet, v => p.ItemMagnet = v);
                Slider("build.magnet_radius", () => p.MagnetRadius, 1f, 50f, v => p.MagnetRadius = v);
                Slider("build.stack_pickup", () => p.StackPickupMultiplier, 1f, 10f, v => p.StackPickupMultiplier = v);
                Toggle("build.inf_stack_split", () => p.InfStackSplit, v => p.InfStackSplit = v);
                Toggle("build.portal_items", () => f.PortalItems, v => f.PortalItems = v);
                Toggle("build.distance_enabled", () => f.DistanceEnabled, v => f.DistanceEnabled = v);
                Slider("build.distance", () => f.Distance, 1f, 100f, v => f.Distance = v);
                // Deposit and withdraw each receive app. The radius, skip and filter fields set
                // below are static on ChestInventory and are read from there.
                Action("build.deposit_nearby", () => ChestInventory.DepositNearby(app));
                Action("build.withdraw_nearby", () => ChestInventory.WithdrawNearby(app));
                Slider("build.chest_radius", () => ChestInventory.Radius, 1f, 50f, v => ChestInventory.Radius = v);
                Toggle("build.deposit_skip_equipped", () => ChestInventory.DepositSkipEquipped, v => ChestInventory.DepositSkipEquipped = v);
                Toggle("build.deposit_materials_only", () => ChestInventory.DepositMaterialsOnly, v => ChestInventory.DepositMaterialsOnly = v);
                // The withdraw search text is stored on ChestInventory, so it is shared wherever
                // that class is used rather than held by this view.
                TextField("build.withdraw_search", ChestInventory.WithdrawSearch, v => ChestInventory.WithdrawSearch = v);
                // DepositJunk is passed as a method group and takes no arguments.
                Action("build.deposit_junk", Release250.DepositJunk);
                Toggle("build.auto_pickup_filter", () => p.AutoPickupFilter, v => p.AutoPickupFilter = v);
                // Flipping the bag override goes through Capacity, so the new size is applied to
                // inventories at once, not on the next open.
                Toggle("build.custom_bag", () => InventoryCapacity.OverrideBagSize, v => Capacity(() => InventoryCapacity.OverrideBagSize = v));
                // Rows are limited to InventoryCapacity.MinRows and MaxRows and rounded to whole
                // rows before Capacity applies them.
                Slider("build.bag_rows", () => InventoryCapacity.PlayerRows, InventoryCapacity.MinRows, InventoryCapacity.MaxRows, v => Capacity(() => InventoryCapacity.PlayerRows = Mathf.RoundToInt(v)));
                Slider("build.bag_extra_cols", () => InventoryCapacity.PlayerExtraCols, 0f, InventoryCapacity.MaxExtraCols, v => Capacity(() => InventoryCapacity.PlayerExtraCols = Mathf.RoundToInt(v)));
                Slider("build.chest_bonus_rows", () => InventoryCapacity.ChestBonusRows, 0f, InventoryCapacity.MaxChestBonusRows, v => Capacity(() => InventoryCapacity.ChestBonusRows = Mathf.RoundToInt(v)));
                // The stack multiplier is the one capacity value kept as a float. The row, column
                // and override sliders round theirs.
                Slider("build.stack_multiplier", () => InventoryCapacity.StackMult, 1f, InventoryCapacity.MaxStackMult, v => Capacity(() => InventoryCapacity.StackMult = v));
                // The lower bound of 0 lets the override be set to zero, separate from the
                // multiplier above.
                Slider("build.stack_override", () => InventoryCapacity.StackOverride, 0f, InventoryCapacity.MaxStackOverride, v => Capacity(() => InventoryCapacity.StackOverride = Mathf.RoundToInt(v)));
            });
        }

        /// <summary>
        /// Lays out the overlay page. Container settings come first, then display options, then one
        /// toggle per category and one set of RGB sliders per color entry.
        /// </summary>
        void Esp(Rect r)
        {
            r = FitRect(r);
            // chest is the Container kind cast to int. It is used as an index into both
            // o.Categories and d.colors, so those arrays must follow the Kind order.
            Overlay o = app.Overlay; SettingsData d = app.Settings.Data; int chest = (int)Overlay.Kind.Container;
            int i0 = 0; int i1 = 0; float top = r.y + 2f;
            Group(Col(r, 24, 8, ref i0), "overlay.containers", ref top, r, () =>
            {
                Toggle("overlay.enabled", () => o.Enabled, v => o.Enabled = v);
                Toggle("overlay.containers", () => o.Categories[chest], v => o.Categories[chest] = v);
                Toggle("overlay.container_count", () => d.espContainerCount, v => d.espContainerCount = v);
                Toggle("overlay.container_items", () => d.espContainerItems, v => d.espContainerItems = v);
                // Line counts and font size are rounded to whole numbers. The other display
                // sliders keep float values.
                Slider("overlay.container_lines", () => d.espContainerLines, 1f, 20f, v => d.espContainerLines = Mathf.RoundToInt(v));
                // Color is a value type, so the entry is copied, one channel is changed and the
                // whole color is written back. The same pattern repeats for green and blue.
                Slider("overlay.container_red", () => d.colors[chest].r, 0f, 1f, v => { Color color = d.colors[chest]; color.r = v; d.colors[chest] = color; });
                Slider("overlay.container_green", () => d.colors[chest].g, 0f, 1f, v => { Color color = d.colors[chest]; color.g = v; d.colors[chest] = color; });
                Slider("overlay.container_blue", () => d.colors[chest].b, 0f, 1f, v => { Color color = d.colors[chest]; color.b = v; d.colors[chest] = color; });
            });
            Group(Col(r, 24, 8, ref i1), "overlay.display", ref top, r, () =>
            {
                Slider("overlay.radius", () => o.Radius, 10f, 500f, v => o.Radius = v);
                Slider("overlay.max_labels", () => o.MaxLabels, 1f, 200f, v => o.MaxLabels = Mathf.RoundToInt(v));
                Toggle("overlay.avoid_overlap", () => d.espAvoidOverlap, v => d.espAvoidOverlap = v);
                Slider("overlay.spacing", () => d.espSpacing, 0f, 50f, v => d.espSpacing = v);
                Slider("overlay.font", () => d.espFont, 8f, 32f, v => d.espFont = Mathf.RoundToInt(v));
                Toggle("overlay.distance", () => d.espDistance, v => d.espDistance = v);
                Toggle("overlay.outline", () => d.espOutline, v => d.espOutline = v);
                Toggle("overlay.background", () => d.espBackground, v => d.espBackground = v);
                Slider("overlay.opacity", () => d.espOpacity, 0f, 1f, v => d.espOpacity = v);
                Slider("overlay.offset", () => d.espOffset, 0f, 5f, v => d.espOffset = v);
                Toggle("overlay.hide_in_menu", () => d.espHideInMenu, v => d.espHideInMenu = v);
                // Refresh runs from 0.05 to 5, so it never reaches 0.
                Slider("overlay.refresh", () => d.espRefresh, 0.05f, 5f, v => d.espRefresh = v);
                Toggle("overlay.auto_pin", () => o.AutoPin, v => o.AutoPin = v);
            });
            Group(Col(r, 24, 8, ref i0), "overlay.categories", ref top, r, () =>
            {
                // One toggle is made per entry in o.Categories, and each gets a key with its index
                // appended, such as "overlay.category_0".
                for (int i = 0; i < o.Categories.Length; i++)
                {
                    // The loop index is copied because a C# for-loop variable is shared by every
                    // lambda that captures it. Without the copy, each toggle would read index
                    // Length after the loop ends and go out of range.
                    int category = i;
                    Toggle("overlay.category_" + category, () => o.Categories[category], v => o.Categories[category] = v);
                }
            });
            Group(Col(r, 24, 8, ref i1), "overlay.colors", ref top, r, () =>
            {
                // The container color entry is included in this loop too, so its channels can be
                // edited from two groups that write the same array slot.
                for (int i = 0; i < d.colors.Length; i++)
                {
                    // The copy in c keeps each slider's lambdas bound to its own color index for
                    // the same closure reason as category above.
                    int c = i;
                    Slider("overlay.color_red_" + c, () => d.colors[c].r, 0f, 1f, v => { Color color = d.colors[c]; color.r = v; d.colors[c] = color; });
                    Slider("overlay.color_green_" + c, () => d.colors[c].g, 0f, 1f, v => { Color color = d.colors[c]; color.g = v; d.colors[c] = color; });
                    Slider("overlay.color_blue_" + c, () => d.colors[c].b, 0f, 1f, v => { Color color = d.colors[c]; color.b = v; d.colors[c] = color; });
                }
            });
        }
    }
}
