using System;
using System.Collections.Generic;

namespace ValheimAdminMenu
{
    /// <summary>
    /// The rule switches and multipliers that the menu, the hotkeys and the Harmony patches share.
    /// Every multiplier starts at 1, which the patches treat as vanilla; every switch starts off.
    /// </summary>
    internal sealed partial class PhaseFeatures
    {
        // Combat and survival.
        internal bool OneHitKill, OneHitCreatures, OneHitStructures, MeleeTargetLock;
        internal bool MeleeMultiHit, DrawBowImmediate, KeepInventory, StaggerProtection, PreventSkillLoss;
        internal bool NoFallDamage, FreezeSkills, FreezeXp, FreezeAiGlobal, FreezeAiNearby;
        /// <summary>Swings per attack while MeleeMultiHit is on; the patch rounds it and keeps it in 2..10.</summary>
        internal float MeleeHits = 2f;
        internal float OutgoingDamageMult = 1f, IncomingDamageMult = 1f, HitPushMult = 1f, ProjectileSpeedMult = 1f;
        /// <summary>Keeps Rested on the local player; Plugin.Update refreshes it each frame.</summary>
        internal bool KeepRested;

        // Food.
        internal bool InfFood, InfFoodBuff, NoFoodDecay, AlwaysCanEat, NoFoodCooldown;

        // Movement, mounts and vehicles.
        internal bool Noclip, InfiniteJumps, MoveUnderwater, NoWaterStaminaDamage;
        internal float WalkSpeedMult = 1f, RunSpeedMult = 1f, SwimSpeedMult = 1f, SneakSpeedMult = 1f;
        internal bool FlyingMount, MountAnyCreature;
        internal bool BoatBoost, BoatStable, BoatFly, ForceWind, BoatInfHealth;
        internal float BoatSpeedMult = 1f;
        internal bool EasyCart, CartInfHealth;
        /// <summary>
        /// How heavy an attached cart feels while EasyCart is on (slider 0.1..1; 1 = vanilla), so
        /// turning EasyCart on alone already halves it.
        /// </summary>
        internal float CartEase = 0.5f;

        // Guardian power.
        internal bool InstantGuardianCooldown, HoldGuardianPower;

        // Building, crafting and stations.
        internal bool BuildEverywhere, IgnoreUnstable, IgnorePlayerBlock, AllowOverlap, IgnoreMysticalForce;
        internal bool ExtendedBuildDistance, FineBuildRotation;
        internal float BuildDistanceMult = 1f;
        internal bool InfWorkbenchRadius, WorkbenchNoRoof, StationLevel10, FreeCraft, CraftFromChests;
        /// <summary>Chests searched when crafting from chests; the same 15 m as ChestInventory.Radius.</summary>
        internal float CraftChestRadius = 15f;
        internal bool ForgeAlwaysSucceed, ForgeNeverBreak;
        internal bool IndestructibleBuildings, NoRainDamage, NoUnderwaterBuildingDamage;
        internal bool InfStationFuel, FireplaceNoWet, StationSlots999, StationAlwaysOn;
        internal bool InstantCook, InstantFerment, InstantSmelt, InstantPlantGrow;
        internal float ProductionSpeedMult = 1f;
        internal bool RepairHammerAoe;

        // Loot and inventory.
        internal bool ForceTrophy;
        internal int ForceTrophyCount = 1;
        internal float CarryMultiplier = 1f;
        internal bool NoEncumber, ItemMagnet, InfStackSplit, AutoPickupFilter;
        internal float MagnetRadius = 10f;
        internal float StackPickupMultiplier = 1f;

        // Events and farming.
        internal bool DisableRaids, AutoFeedTames;

        // Camera, map and teleport.
        internal bool HideHud, Freecam, FreecamBuild, PhotoMode, PhotoFreeze, MinimapZoomControl, TpToPing;
        internal float FovScale = 1f, CameraDistance = 1f, BoatCameraDistance = 1f;

        // VFX attached to the player.
        internal bool WeaponVfx, FeetTrailVfx;

        // Item spawning.
        /// <summary>0 inventory, 1 nearest chest, 2 ground, 3 queued for the next kill.</summary>
        internal int ItemSpawnMode;
        internal readonly List<OnKillDrop> OnKillDrops = new List<OnKillDrop>();
        /// <summary>Keeps OnKillDrops after a kill, so every kill drops them.</summary>
        internal bool PersistentOnKillDrops;
        internal bool RepeatItemDrops => PersistentOnKillDrops;

        internal void SetRepeatItemDrops(bool value)
        {
            PersistentOnKillDrops = value;
        }

        internal void ClearOnKillDrops()
        {
            OnKillDrops.Clear();
        }
    }
}
