/*
 * Spawns the game's effect prefabs around the local player, either placed once in the world or
 * bound to hands, feet, chest, head, back, the equipped weapon, or the feet only while the player
 * moves. The static class holds the chosen effect and its settings, and SpawnOrAttachSelected
 * turns them into VfxAnchor objects kept in one shared Anchors list and tagged by kind. Tick,
 * given the player, prunes destroyed anchors and re-resolves each attach target, so anchors follow
 * equipment changes and are parked while no target exists. Each anchor owns one live effect
 * instance, which it builds through InstantiateEffect and SanitizeEffect, rebuilds when settings
 * change or its particles die out, and removes on expiry or clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static class VfxSuite
    {
        /// <summary>
        /// Placement modes for world spawns, read by PlacePoint and PlaceLabel; any value other
        /// than crosshair or player is treated as ground in both.
        /// </summary>
        internal const int PlaceGround = 0, PlaceCrosshair = 1, PlacePlayer = 2;
        /// <summary>
        /// Attach modes: 0 means a world spawn, 1 through 7 are body modes kept by MaintainBody
        /// (Tick checks that exact range), and 8 and 9 each have their own single-anchor path with
        /// its own id, expiry and feature flag.
        /// </summary>
        internal const int AttachNone = 0,
                           AttachRightHand = 1,
                           AttachLeftHand = 2,
                           AttachBothHands = 3,
                           AttachFeet = 4,
                           AttachChest = 5,
                           AttachHead = 6,
                           AttachBack = 7,
                           AttachWeapon = 8,
                           AttachFeetMoving = 9;

        /// <summary>
        /// Prefab name picked in the browser; SpawnOrAttachSelected rejects it when blank or when
        /// IsEffectPrefab says no.
        /// </summary>
        internal static string SelectedId = "";
        /// <summary>
        /// Seconds an effect lives; 0.01 or less means it lasts until cleared, and larger values
        /// are clamped to 0.25..3600 by ExpireFromDuration.
        /// </summary>
        internal static float Duration = 12f;
        internal static int PlaceMode = PlaceGround;
        internal static int AttachMode = AttachNone;
        /// <summary>
        /// When false, new instances lose their gameplay components through StripGameplay and their
        /// particle collisions and triggers; anchors rebuild their instance when this changes.
        /// </summary>
        internal static bool DoEffect = false;
        /// <summary>
        /// Raw values; ClampScale (0.25..5) and ClampReplay (0.25..4) are applied wherever they
        /// reach an anchor or an instance.
        /// </summary>
        internal static float Scale = 1f;
        internal static float ReplaySpeed = 1f;

        /// <summary>
        /// Every anchor CreateAnchor has made, of all kinds, in creation order. Anchors destroy
        /// themselves on expiry, so entries can turn into destroyed Unity objects; Sweep prunes
        /// them and each lookup tests the entry for truth first.
        /// </summary>
        private static readonly List<VfxAnchor> Anchors = new List<VfxAnchor>();
        /// <summary>
        /// Prefab ids for the persistent attachments; an empty string means none. Clearing an
        /// anchor does not clear its id, so the Maintain methods can recreate it later.
        /// </summary>
        private static string weaponId = "";
        private static string feetMovingId = "";
        private static string bodyAttachId = "";
        /// <summary>
        /// Absolute Time.time values at which each attachment ends; -1 means no expiry.
        /// </summary>
        private static float bodyExpireAt = -1f;
        private static float weaponExpireAt = -1f;
        private static float feetExpireAt = -1f;
        /// <summary>
        /// Mode captured when the body attachment was made, so later edits to AttachMode in the
        /// menu do not move body anchors that already exist.
        /// </summary>
        private static int bodyAttachMode;
        /// <summary>
        /// VisEquipment found on cachedVisPlayer, reused by GetVis until the player changes or the
        /// component is destroyed.
        /// </summary>
        private static VisEquipment cachedVis;
        private static Player cachedVisPlayer;
        /// <summary>
        /// Last resolved weapon transform and the unscaled time after which it must be looked up
        /// again, giving a 0.25 s throttle.
        /// </summary>
        private static Transform cachedWeaponParent;
        private static float nextWeaponResolve;

        internal static string WeaponId { get { return weaponId; } }
        internal static string FeetMovingId { get { return feetMovingId; } }
        internal static string BodyAttachId { get { return bodyAttachId; } }

        /// <summary>
        /// Restores saved ids, turning null into an empty string. The weapon id wins over the feet
        /// id when choosing AttachMode; when both are empty AttachMode keeps its current value.
        /// Expiry times and feature flags are not touched here.
        /// </summary>
        internal static void LoadPrefs(string weapon, string feet, string selected)
        {
            weaponId = weapon ?? "";
            feetMovingId = feet ?? "";
            SelectedId = selected ?? "";
            if (!string.IsNullOrEmpty(weaponId)) AttachMode = AttachWeapon;
            else if (!string.IsNullOrEmpty(feetMovingId)) AttachMode = AttachFeetMoving;
        }

        /// <summary>
        /// Keeps attached anchors in step with the player. World anchors are left to their own
        /// LateUpdate and are only pruned here.
        /// </summary>
        internal static void Tick(Player player)
        {
            // Pruning first makes the counts and FirstOrDefault lookups below see only live
            // anchors.
            Sweep();
            // Without a living player, every attached anchor is destroyed and the caches are
            // dropped, but the ids stay set, so the anchors are rebuilt once a living player
            // returns and the flags are still on. World spawns are kept.
            if (player == null || player.IsDead())
            {
                ClearWeapon();
                ClearFeetMoving();
                ClearBodyAttaches();
                cachedVis = null;
                cachedVisPlayer = null;
                cachedWeaponParent = null;
                return;
            }

            PhaseFeatures cfg = Plugin.Instance.Phase;
            // Skips all resolving when nothing is attached and no anchors exist; the body test
            // matches the same 1..7 range used below.
            bool needsRebind = cfg.WeaponVfx || cfg.FeetTrailVfx ||
                               (!string.IsNullOrEmpty(bodyAttachId) && bodyAttachMode >= AttachRightHand && bodyAttachMode <= AttachBack) ||
                               Anchors.Count > 0;
            if (!needsRebind)
            {
                return;
            }

            // The Phase flags gate the weapon and feet anchors: with a flag off the anchor is
            // destroyed but its id is kept, so turning the flag back on restores it.
            if (cfg.WeaponVfx) MaintainWeapon(player);
            else ClearWeapon();

            if (cfg.FeetTrailVfx) MaintainFeetMoving(player);
            else ClearFeetMoving();

            if (!string.IsNullOrEmpty(bodyAttachId) && bodyAttachMode >= AttachRightHand && bodyAttachMode <= AttachBack)
            {
                MaintainBody(player);
            }
        }

        /// <summary>
        /// FindBone's lookup cache, keyed by a hash of the name list and valid only for the player
        /// whose instance id is stored; a different player empties it.
        /// </summary>
        private static int boneCachePlayerId;
        private static readonly Dictionary<int, Transform> boneCache = new Dictionary<int, Transform>();

        /// <summary>
        /// Destroys every anchor without a report, then forgets the ids and all caches tied to the
        /// previous player, leaving the suite as it was at start apart from the user settings.
        /// </summary>
        internal static void ResetSession()
        {
            ClearAll(false);
            bodyAttachId = "";
            feetMovingId = "";
            weaponId = "";
            cachedVis = null;
            cachedVisPlayer = null;
            cachedWeaponParent = null;
            boneCache.Clear();
            boneCachePlayerId = 0;
        }

        /// <summary>
        /// Returns one pair per effect prefab with the prefab name as both key and value, sorted by
        /// ordinal case-insensitive name; the list is empty when no scene is loaded.
        /// </summary>
        internal static List<KeyValuePair<string, string>> Enumerate()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            if (!ZNetScene.instance)
            {
                return list;
            }

            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab == null || !IsEffectPrefab(prefab))
                {
                    continue;
                }

                list.Add(new KeyValuePair<string, string>(prefab.name, prefab.name));
            }
            list.Sort(delegate (KeyValuePair<string, string> a, KeyValuePair<string, string> b)
            {
                return StringComparer.OrdinalIgnoreCase.Compare(a.Key, b.Key);
            });
            return list;
        }

        /// <summary>
        /// Heuristic filter used by the browser and by spawning. Any prefab with a character, item,
        /// building, container, ship, fish, terrain, projectile or humanoid component is rejected
        /// outright. Of the rest, one with a particle system, trail or line renderer anywhere below
        /// it is accepted, and otherwise it needs a name hint or a TimedDestruction. For example, a
        /// prefab with a ParticleSystem and a Piece is rejected, while one named "x_smoke" with no
        /// renderers passes on its name.
        /// </summary>
        internal static bool IsEffectPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                return false;
            }
            if (prefab.GetComponent<Character>() != null ||
                prefab.GetComponent<Player>() != null ||
                prefab.GetComponent<ItemDrop>() != null ||
                prefab.GetComponent<Piece>() != null ||
                prefab.GetComponent<WearNTear>() != null ||
                prefab.GetComponent<Container>() != null ||
                prefab.GetComponent<Ship>() != null ||
                prefab.GetComponent<Fish>() != null ||
                prefab.GetComponent<TerrainOp>() != null ||
                prefab.GetComponent<Projectile>() != null ||
                prefab.GetComponent<Humanoid>() != null)
            {
                return false;
            }
            // Lower-casing makes the hints match any case; each hint is a substring test, not a
            // whole-word match.
            string lower = (prefab.name ?? "").ToLowerInvariant();
            bool nameHint =
                lower.Contains("fx") || lower.Contains("vfx") ||
                lower.Contains("smoke") || lower.Contains("mist") ||
                lower.Contains("fire") || lower.Contains("flame") ||
                lower.Contains("spark") || lower.Contains("status") ||
                lower.Contains("effect") || lower.Contains("aura") ||
                lower.Contains("blast") || lower.Contains("burst") ||
                lower.Contains("glow") || lower.Contains("ember") ||
                lower.Contains("steam") || lower.Contains("poison") ||
                lower.Contains("magic") || lower.Contains("lightning") ||
                lower.Contains("ice") || lower.Contains("blood");
            // Passing true includes inactive children, so effects whose particle objects start
            // disabled still count.
            bool hasParticles = prefab.GetComponentInChildren<ParticleSystem>(true) != null;
            bool timed = prefab.GetComponent<TimedDestruction>() != null;
            bool trail = prefab.GetComponentInChildren<TrailRenderer>(true) != null;
            bool line = prefab.GetComponentInChildren<LineRenderer>(true) != null;
            if (hasParticles || trail || line)
            {
                return true;
            }
            return nameHint || timed;
        }

        /// <summary>
        /// Label for reports; unknown modes read as ground, matching how PlacePoint falls through.
        /// </summary>
        internal static string PlaceLabel(int mode)
        {
            switch (mode)
            {
                case PlaceCrosshair: return "At crosshair";
                case PlacePlayer: return "At player";
                default: return "On ground";
            }
        }

        /// <summary>
        /// Label for menus and reports; unknown modes read as a world spawn.
        /// </summary>
        internal static string AttachLabel(int mode)
        {
            switch (mode)
            {
                case AttachRightHand: return "Right hand";
                case AttachLeftHand: return "Left hand";
                case AttachBothHands: return "Both hands";
                case AttachFeet: return "Feet";
                case AttachChest: return "Chest";
                case AttachHead: return "Head";
                case AttachBack: return "Back";
                case AttachWeapon: return "Equipped weapon";
                case AttachFeetMoving: return "Feet while moving";
                default: return "World spawn (no attach)";
            }
        }

        /// <summary>
        /// Converts Duration to an absolute end time. With Time.time at 100, a Duration of 12 gives
        /// 112, a Duration of 0.1 is raised to 0.25 and gives 100.25, and a Duration of 0 gives -1,
        /// which every expiry check reads as never.
        /// </summary>
        private static float ExpireFromDuration()
        {
            return Duration > 0.01f ? Time.time + Mathf.Clamp(Duration, 0.25f, 3600f) : -1f;
        }

        /// <summary>
        /// Entry point for the spawn button. It validates the selection, then either places a world
        /// anchor or records a new attachment and builds it at once rather than waiting for Tick.
        /// Failures are thrown as ArgumentException or InvalidOperationException carrying a message
        /// for the user, and nothing is changed before the throwing checks pass.
        /// </summary>
        internal static void SpawnOrAttachSelected()
        {
            if (string.IsNullOrWhiteSpace(SelectedId))
            {
                throw new ArgumentException("Choose an effect from the browser.");
            }
            Player player = Plugin.Instance.RequirePlayer();
            Plugin.Instance.RequireWorld();
            GameObject prefab = ZNetScene.instance.GetPrefab(SelectedId);
            if (prefab == null || !IsEffectPrefab(prefab))
            {
                throw new ArgumentException("That prefab is not treated as a visual effect.");
            }

            if (AttachMode == AttachNone)
            {
                SpawnWorld(player, prefab);
                return;
            }

            if (AttachMode == AttachWeapon)
            {
                // Passing true bypasses the cache and the bare-hand fallbacks, so only an actual
                // held item instance counts here.
                Transform wp = ResolveWeaponParent(player, true);
                if (wp == null)
                {
                    throw new InvalidOperationException("No equipped weapon transform found. Equip a right/left-hand item first.");
                }
                // Id and expiry are stored and the flag is set before the old anchor is cleared,
                // so the MaintainWeapon call right after builds the replacement from the new
                // values and Tick keeps it alive.
                weaponId = SelectedId;
                weaponExpireAt = ExpireFromDuration();
                Plugin.Instance.Phase.WeaponVfx = true;
                // ClearWeapon also resets the weapon parent cache, so MaintainWeapon resolves the
                // target fresh.
                ClearWeapon();
                MaintainWeapon(player);
                ReportAttach(SelectedId, "equipped weapon", PrefabCanNetwork(SelectedId));
                return;
            }

            if (AttachMode == AttachFeetMoving)
            {
                // ResolveFeetParent falls back to the player root, so this throws only when there
                // is no player transform at all.
                Transform feet = ResolveFeetParent(player);
                if (feet == null)
                {
                    throw new InvalidOperationException("Could not resolve feet / player transform for attach.");
                }
                feetMovingId = SelectedId;
                feetExpireAt = ExpireFromDuration();
                Plugin.Instance.Phase.FeetTrailVfx = true;
                ClearFeetMoving();
                MaintainFeetMoving(player);
                ReportAttach(SelectedId, "feet while moving", PrefabCanNetwork(SelectedId));
                return;
            }

            // Only one body attachment exists at a time: a new one replaces every earlier body
            // anchor, whatever its mode.
            List<Transform> bodyParents = ResolveBodyParents(player, AttachMode);
            if (bodyParents.Count == 0)
            {
                throw new InvalidOperationException("Could not resolve attach target for " + AttachLabel(AttachMode) + ".");
            }
            bodyAttachId = SelectedId;
            bodyAttachMode = AttachMode;
            bodyExpireAt = ExpireFromDuration();
            ClearBodyAttaches();
            MaintainBody(player);
            ReportAttach(SelectedId, AttachLabel(AttachMode), PrefabCanNetwork(SelectedId));
        }

        /// <summary>
        /// Builds the confirmation text. The duration shows as "until cleared" for 0.01 or less,
        /// otherwise with at most one decimal, so 12 reads "12s" and 7.5 reads "7.5s".
        /// </summary>
        private static void ReportAttach(string id, string where, bool networked)
        {
            string durLabel = Duration <= 0.01f ? "until cleared" : Duration.ToString("0.#") + "s";
            Plugin.Instance.Report("Attached " + id + " to " + where + " (" + (networked ? "networked follow" : "local-only") + ", " + durLabel + ", scale " + Scale.ToString("0.##") + "x, replay " + ReplaySpeed.ToString("0.##") + "x" + (DoEffect ? ", gameplay on" : ", visual only") + ").");
        }

        // server-backed = real networked ZNetView prefab; local-only = client tweak
        internal static bool PrefabCanNetwork(string prefabId)
        {
            // Without an id or a loaded scene the effect is treated as local-only.
            if (string.IsNullOrEmpty(prefabId) || !ZNetScene.instance)
            {
                return false;
            }
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabId);
            return prefab != null && prefab.GetComponent<ZNetView>() != null;
        }

        internal static float ClampReplay(float s)
        {
            return Mathf.Clamp(s, 0.25f, 4f);
        }

        /// <summary>
        /// Creates an unattached World anchor at the placement point. stripNetwork is false here,
        /// so a networked prefab keeps its ZNetView; the report says networked exactly when the
        /// prefab has one.
        /// </summary>
        private static void SpawnWorld(Player player, GameObject prefab)
        {
            Vector3 pos = PlacePoint(player);
            float expireAt = ExpireFromDuration();
            // With no follow transform the anchor becomes WorldFixed and stays where it was put.
            CreateAnchor(prefab.name, null, pos, Quaternion.identity, expireAt, false, false, false, null, VfxAnchor.AnchorKind.World);
            string durLabel = Duration <= 0.01f ? "until cleared" : Duration.ToString("0.#") + "s";
            bool networked = prefab.GetComponent<ZNetView>() != null;
            Plugin.Instance.Report("Spawned " + prefab.name + " (" + PlaceLabel(PlaceMode) + ", " + durLabel + ", scale " + Scale.ToString("0.##") + "x, replay " + ReplaySpeed.ToString("0.##") + "x, " + (DoEffect ? "gameplay on" : "visual only") + ", " + (networked ? "networked" : "local-only") + ").");
        }

        /// <summary>
        /// Crosshair mode casts up to 120 m along the camera and falls back to 8 m ahead on a miss;
        /// without any camera it drops through to the ground case. Player mode returns a point 1.1
        /// m above the player's origin. Ground mode casts 4 m down from 0.5 m above the player,
        /// lifts a hit by 0.05 m, and returns the player position on a miss. Trigger colliders are
        /// ignored by both casts.
        /// </summary>
        private static Vector3 PlacePoint(Player player)
        {
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle", "character");
            RaycastHit hit;
            if (PlaceMode == PlaceCrosshair)
            {
                // The game camera is preferred, with Camera.main as a fallback.
                Transform cam = GameCamera.instance != null ? GameCamera.instance.transform : (Camera.main != null ? Camera.main.transform : null);
                if (cam != null)
                {
                    RaycastHit cast;
                    if (Physics.Raycast(cam.position, cam.forward, out cast, 120f, mask, QueryTriggerInteraction.Ignore))
                    {
                        return cast.point;
                    }
                    return cam.position + cam.forward * 8f;
                }
            }
            if (PlaceMode == PlacePlayer)
            {
                return player.transform.position + Vector3.up * 1.1f;
            }
            if (Physics.Raycast(player.transform.position + Vector3.up * 0.5f, Vector3.down, out hit, 4f, mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point + Vector3.up * 0.05f;
            }
            return player.transform.position;
        }

        /// <summary>
        /// Removes only the newest world spawn. Because CreateAnchor appends, the last World entry
        /// after pruning is the most recent one still alive; attached anchors are never touched
        /// here.
        /// </summary>
        internal static void ClearLast()
        {
            Sweep();
            List<VfxAnchor> worldOnly = Anchors.Where(a => a && a.IsWorldSpawn).ToList();
            if (worldOnly.Count == 0)
            {
                Plugin.Instance.Report(L.T("ui.no_world_vfx_to_clear"));
                return;
            }
            VfxAnchor anchor = worldOnly[worldOnly.Count - 1];
            Anchors.Remove(anchor);
            if (anchor) DestroyAnchor(anchor);
            Plugin.Instance.Report(L.T("ui.cleared_last_world_vfx"));
        }

        /// <summary>
        /// Destroys every anchor of every kind, forgets all ids and expiries, and turns off both
        /// feature flags. Passing notify false suppresses the report, as ResetSession does. The
        /// Plugin.Instance checks let it run when no plugin instance exists.
        /// </summary>
        internal static void ClearAll(bool notify = true)
        {
            ClearWeapon();
            ClearFeetMoving();
            ClearBodyAttaches();
            foreach (VfxAnchor anchor in Anchors)
            {
                if (anchor)
                {
                    DestroyAnchor(anchor);
                }
            }
            // The list is emptied after the loop rather than item by item inside it, so the
            // foreach never sees the list change.
            Anchors.Clear();
            bodyAttachId = "";
            feetMovingId = "";
            weaponId = "";
            // Clearing the WeaponVfx and FeetTrailVfx flags stops Tick from recreating weapon and feet anchors.
            feetExpireAt = weaponExpireAt = bodyExpireAt = -1f;
            if (Plugin.Instance != null)
            {
                Plugin.Instance.Phase.WeaponVfx = false;
                Plugin.Instance.Phase.FeetTrailVfx = false;
            }
            if (notify && Plugin.Instance) Plugin.Instance.Report(L.T("ui.cleared_all_vfx_world_attachments"));
        }

        /// <summary>
        /// Runs each Tick while the weapon flag is on. When the time is up it clears the anchor,
        /// the id and the flag, so Tick stops calling it. With no weapon target it parks the
        /// existing anchor; with no anchor it creates one; otherwise it rebinds to the current
        /// target and pushes the current settings. For example, after a weapon swap Follow no
        /// longer equals the resolved item, so BindFollow moves the anchor to the new one.
        /// </summary>
        private static void MaintainWeapon(Player player)
        {
            if (string.IsNullOrEmpty(weaponId))
            {
                return;
            }
            if (weaponExpireAt > 0f && Time.time >= weaponExpireAt)
            {
                ClearWeapon();
                weaponId = "";
                weaponExpireAt = -1f;
                if (Plugin.Instance != null)
                {
                    Plugin.Instance.Phase.WeaponVfx = false;
                }
                return;
            }
            Transform parent = ResolveWeaponParent(player, false);
            VfxAnchor weaponAnchor = Anchors.FirstOrDefault(a => a && a.Kind == VfxAnchor.AnchorKind.Weapon);
            if (parent == null)
            {
                if (weaponAnchor)
                {
                    weaponAnchor.ParkUntilFollow();
                }
                return;
            }
            if (weaponAnchor == null)
            {
                bool net = PrefabCanNetwork(weaponId);
                // A prefab with a ZNetView keeps it (stripNetwork false) and uses networked
                // follow, so the anchor stays unparented and writes its pose to the network
                // record; any other prefab is parented to the target and run locally.
                CreateAnchor(weaponId, parent, parent.position, parent.rotation, weaponExpireAt, !net, true, false, null, VfxAnchor.AnchorKind.Weapon, net);
                return;
            }
            // Reactivates an anchor parked on an earlier pass even when its target is unchanged,
            // since BindFollow below runs only when the target differs.
            weaponAnchor.gameObject.SetActive(true);
            if (weaponAnchor.Follow != parent)
            {
                weaponAnchor.BindFollow(parent);
            }
            // The settings are copied on every pass; the anchor compares them with the values of
            // its last build and rebuilds its instance when they differ.
            weaponAnchor.ExpireAt = weaponExpireAt;
            weaponAnchor.VisualScale = ClampScale(Scale);
            weaponAnchor.ReplayRate = ClampReplay(ReplaySpeed);
            weaponAnchor.AllowGameplay = DoEffect;
        }

        /// <summary>
        /// Tries the right held item, then the left held item, then, only when requireItem is
        /// false, the right and left hand transforms and finally a bone search. Every call stores
        /// its result for 0.25 s of unscaled time, but the cache is used only when requireItem is
        /// false and the stored transform is still alive, so a null result is always looked up
        /// again on the next call.
        /// </summary>
        private static Transform ResolveWeaponParent(Player player, bool requireItem)
        {
            if (!requireItem && cachedWeaponParent && Time.unscaledTime < nextWeaponResolve)
            {
                return cachedWeaponParent;
            }
            VisEquipment vis = GetVis(player);
            Transform p = null;
            if (vis != null)
            {
                // Fields are read by name through reflection; a missing field or any failure
                // yields null instead of an exception.
                GameObject item = TryGetGameObject(vis, "m_rightItemInstance");
                if (item != null)
                {
                    p = item.transform;
                }
                else
                {
                    GameObject left = TryGetGameObject(vis, "m_leftItemInstance");
                    if (left != null)
                    {
                        p = left.transform;
                    }
                    else if (!requireItem)
                    {
                        Transform rh = TryGetTransform(vis, "m_rightHand");
                        if (rh != null) p = rh;
                        else
                        {
                            Transform lh = TryGetTransform(vis, "m_leftHand");
                            if (lh != null) p = lh;
                        }
                    }
                }
            }
            if (p == null && !requireItem)
            {
                p = FindBone(player, "RightHand", "Hand_R", "r_hand") ??
                    FindBone(player, "LeftHand", "Hand_L", "l_hand");
            }
            cachedWeaponParent = p;
            nextWeaponResolve = Time.unscaledTime + 0.25f;
            return p;
        }

        /// <summary>
        /// Reuses the cached VisEquipment while the same player is given and the component still
        /// exists; otherwise it searches the player's children, inactive ones included, and caches
        /// that result even when it is null.
        /// </summary>
        private static VisEquipment GetVis(Player player)
        {
            if (player == null)
            {
                return null;
            }
            if (cachedVisPlayer == player && cachedVis != null)
            {
                return cachedVis;
            }
            cachedVisPlayer = player;
            cachedVis = player.GetComponentInChildren<VisEquipment>(true);
            return cachedVis;
        }

        /// <summary>
        /// Mirrors MaintainWeapon for the moving-feet trail. The target falls back to the player
        /// root, so the park branch runs only when the player itself is missing.
        /// </summary>
        private static void MaintainFeetMoving(Player player)
        {
            if (string.IsNullOrEmpty(feetMovingId))
            {
                return;
            }
            if (feetExpireAt > 0f && Time.time >= feetExpireAt)
            {
                ClearFeetMoving();
                feetMovingId = "";
                feetExpireAt = -1f;
                if (Plugin.Instance != null)
                {
                    Plugin.Instance.Phase.FeetTrailVfx = false;
                }
                return;
            }
            Transform parent = ResolveFeetParent(player);
            VfxAnchor feetAnchor = Anchors.FirstOrDefault(a => a && a.Kind == VfxAnchor.AnchorKind.FeetMoving);
            if (parent == null)
            {
                if (feetAnchor)
                {
                    feetAnchor.ParkUntilFollow();
                }
                return;
            }
            if (feetAnchor == null)
            {
                bool net = PrefabCanNetwork(feetMovingId);
                // The trail keeps identity rotation and is told which player to watch, so its
                // LateUpdate can hide it while that player stands still.
                CreateAnchor(feetMovingId, parent, parent.position, Quaternion.identity, feetExpireAt, !net, true, true, player, VfxAnchor.AnchorKind.FeetMoving, net);
                return;
            }
            if (feetAnchor.Follow != parent)
            {
                feetAnchor.BindFollow(parent);
            }
            // Reassigned on every pass so the anchor watches the player passed to this call.
            feetAnchor.MovePlayer = player;
            feetAnchor.OnlyWhileMoving = true;
            feetAnchor.ExpireAt = feetExpireAt;
            feetAnchor.VisualScale = ClampScale(Scale);
            feetAnchor.ReplayRate = ClampReplay(ReplaySpeed);
            feetAnchor.AllowGameplay = DoEffect;
        }

        /// <summary>
        /// Returns the right foot bone, or the player root when no such bone exists; null only
        /// without a player.
        /// </summary>
        private static Transform ResolveFeetParent(Player player)
        {
            Transform fp = FindBone(player, "RightFoot", "Foot_R", "r_foot");
            if (fp != null)
            {
                return fp;
            }
            return player != null ? player.transform : null;
        }

        /// <summary>
        /// Keeps the body anchors in step with bodyAttachMode. On expiry it clears only the
        /// anchors, id and time, since body attachments have no feature flag. When no targets
        /// resolve, each body anchor is parked.
        /// </summary>
        private static void MaintainBody(Player player)
        {
            if (string.IsNullOrEmpty(bodyAttachId))
            {
                return;
            }
            if (bodyExpireAt > 0f && Time.time >= bodyExpireAt)
            {
                ClearBodyAttaches();
                bodyAttachId = "";
                bodyExpireAt = -1f;
                return;
            }

            List<Transform> parents = ResolveBodyParents(player, bodyAttachMode);
            if (parents.Count == 0)
            {
                foreach (VfxAnchor a in Anchors.Where(x => x && x.Kind == VfxAnchor.AnchorKind.Body).ToList())
                {
                    a.ParkUntilFollow();
                }
                return;
            }

            List<VfxAnchor> existing = Anchors.Where(a => a && a.Kind == VfxAnchor.AnchorKind.Body).ToList();
            // A different count means the target set changed shape, so all body anchors are
            // rebuilt. For example, in Feet mode with one anchor from a time only one foot was
            // found, finding both feet gives 1 against 2 and triggers a rebuild.
            if (existing.Count != parents.Count)
            {
                ClearBodyAttaches();
                bool net = PrefabCanNetwork(bodyAttachId);
                foreach (Transform p in parents)
                {
                    CreateAnchor(bodyAttachId, p, p.position, p.rotation, bodyExpireAt, !net, true, false, null, VfxAnchor.AnchorKind.Body, net);
                }
                return;
            }

            // Anchors and targets are paired by index, which holds because the rebuild above
            // creates them in the order of the parents list and Anchors keeps that order.
            for (int i = 0; i < parents.Count; i++)
            {
                if (existing[i].Follow != parents[i])
                {
                    existing[i].BindFollow(parents[i]);
                }
                existing[i].ExpireAt = bodyExpireAt;
                existing[i].VisualScale = ClampScale(Scale);
                existing[i].ReplayRate = ClampReplay(ReplaySpeed);
                existing[i].AllowGameplay = DoEffect;
            }
        }

        /// <summary>
        /// Lists the transforms a body mode attaches to. Each hand, chest, head and back mode tries
        /// an equipment field, then a bone search, then the player root, so it yields one entry
        /// whenever the player exists. Feet yields each foot found, or the root when neither is
        /// found. A mode outside 1..7 yields an empty list, which callers treat as no target.
        /// </summary>
        private static List<Transform> ResolveBodyParents(Player player, int mode)
        {
            List<Transform> list = new List<Transform>();
            VisEquipment vis = GetVis(player);
            Transform rh = vis != null ? TryGetTransform(vis, "m_rightHand") : null;
            Transform lh = vis != null ? TryGetTransform(vis, "m_leftHand") : null;

            switch (mode)
            {
                case AttachRightHand:
                    list.Add(rh ?? FindBone(player, "RightHand", "Hand_R", "r_hand") ?? player.transform);
                    break;
                case AttachLeftHand:
                    list.Add(lh ?? FindBone(player, "LeftHand", "Hand_L", "l_hand") ?? player.transform);
                    break;
                case AttachBothHands:
                    // Both-hands mode searches two names per hand where the single-hand modes
                    // search three, so its bone lookups use different cache keys.
                    list.Add(rh ?? FindBone(player, "RightHand", "Hand_R") ?? player.transform);
                    list.Add(lh ?? FindBone(player, "LeftHand", "Hand_L") ?? player.transform);
                    break;
                case AttachFeet:
                    Transform rf = FindBone(player, "RightFoot", "Foot_R", "r_foot");
                    Transform lf = FindBone(player, "LeftFoot", "Foot_L", "l_foot");
                    if (rf != null) list.Add(rf);
                    if (lf != null) list.Add(lf);
                    if (list.Count == 0) list.Add(player.transform);
                    break;
                case AttachChest:
                    list.Add(FindBone(player, "Spine2", "Spine1", "Chest", "Spine") ?? player.transform);
                    break;
                case AttachHead:
                    Transform helmet = vis != null ? TryGetTransform(vis, "m_helmet") : null;
                    list.Add(helmet ?? FindBone(player, "Head", "head") ?? player.transform);
                    break;
                case AttachBack:
                    Transform back = null;
                    if (vis != null)
                    {
                        // The first back slot field that yields a transform is used, in the order
                        // melee, two-handed melee, bow, tool, shield.
                        back = TryGetTransform(vis, "m_backMelee") ??
                               TryGetTransform(vis, "m_backTwohandedMelee") ??
                               TryGetTransform(vis, "m_backBow") ??
                               TryGetTransform(vis, "m_backTool") ??
                               TryGetTransform(vis, "m_backShield");
                    }
                    list.Add(back ?? FindBone(player, "Spine2", "Spine1", "Back", "Spine") ?? player.transform);
                    break;
            }

            // Walks from the end and removes nulls and any entry that already appears earlier,
            // keeping first occurrences. For example, when neither hand resolves in both-hands
            // mode, both entries are the player root and only one anchor is made.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i] == null)
                {
                    list.RemoveAt(i);
                    continue;
                }
                for (int j = 0; j < i; j++)
                {
                    if (list[j] == list[i])
                    {
                        list.RemoveAt(i);
                        break;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Finds a child transform for the first matching name list. The cache key combines the
        /// name hashes as key = key * 397 ^ hash, and a cached hit is used only while that
        /// transform is still alive; misses are not cached. A humanoid Animator is consulted first,
        /// then a substring scan over every child transform.
        /// </summary>
        private static Transform FindBone(Player player, params string[] names)
        {
            if (player == null)
            {
                return null;
            }
            int playerId = player.GetInstanceID();
            if (boneCachePlayerId != playerId)
            {
                boneCache.Clear();
                boneCachePlayerId = playerId;
            }
            int cacheKey = names[0].GetHashCode();
            for (int k = 1; k < names.Length; k++)
            {
                cacheKey = (cacheKey * 397) ^ names[k].GetHashCode();
            }
            Transform hit;
            if (boneCache.TryGetValue(cacheKey, out hit) && hit != null)
            {
                return hit;
            }

            // fast human case: Animator bones first
            Animator anim = player.GetComponentInChildren<Animator>(true);
            // Only humanoid rigs can answer GetBoneTransform, so other rigs go straight to the
            // name scan.
            if (anim != null && anim.isHuman)
            {
                foreach (string n in names)
                {
                    // "Head" must match exactly, while the other names map by substring, so
                    // "Hand_R" maps to the right hand bone and "Spine2" to the chest bone, or to
                    // the spine bone when no chest bone exists.
                    if (string.Equals(n, "Head", StringComparison.OrdinalIgnoreCase))
                    {
                        Transform head = anim.GetBoneTransform(HumanBodyBones.Head);
                        if (head != null)
                        {
                            boneCache[cacheKey] = head;
                            return head;
                        }
                    }
                    if (n.IndexOf("RightHand", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        n.IndexOf("Hand_R", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Transform h = anim.GetBoneTransform(HumanBodyBones.RightHand);
                        if (h != null)
                        {
                            boneCache[cacheKey] = h;
                            return h;
                        }
                    }
                    if (n.IndexOf("LeftHand", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        n.IndexOf("Hand_L", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Transform h = anim.GetBoneTransform(HumanBodyBones.LeftHand);
                        if (h != null)
                        {
                            boneCache[cacheKey] = h;
                            return h;
                        }
                    }
                    if (n.IndexOf("RightFoot", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Transform f = anim.GetBoneTransform(HumanBodyBones.RightFoot);
                        if (f != null)
                        {
                            boneCache[cacheKey] = f;
                            return f;
                        }
                    }
                    if (n.IndexOf("LeftFoot", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Transform f = anim.GetBoneTransform(HumanBodyBones.LeftFoot);
                        if (f != null)
                        {
                            boneCache[cacheKey] = f;
                            return f;
                        }
                    }
                    if (n.IndexOf("Chest", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        n.IndexOf("Spine", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Transform c = anim.GetBoneTransform(HumanBodyBones.Chest) ??
                                      anim.GetBoneTransform(HumanBodyBones.Spine);
                        if (c != null)
                        {
                            boneCache[cacheKey] = c;
                            return c;
                        }
                    }
                }
            }

            // The scan takes the first transform in hierarchy order whose name contains any of the
            // names, so an earlier transform matching a later name wins over a later transform
            // matching the first name.
            Transform[] all = player.GetComponentsInChildren<Transform>(true);
            foreach (Transform t in all)
            {
                if (t == null) continue;
                foreach (string n in names)
                {
                    if (t.name.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        boneCache[cacheKey] = t;
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds an anchor GameObject and its first instance at once through EnsureInstance(true),
        /// then appends it to Anchors, whose order ClearLast and MaintainBody rely on. An attached
        /// anchor needs a live target and otherwise throws. Local followers are parented to the
        /// target with a zeroed local pose and unit scale; networked followers and world spawns
        /// stay at the scene root at the target pose or at the given pose.
        /// </summary>
        private static VfxAnchor CreateAnchor(string prefabId, Transform follow, Vector3 pos, Quaternion rot,
                                              float expireAt, bool stripNetwork, bool attached, bool onlyWhileMoving,
                                              Player movePlayer, VfxAnchor.AnchorKind kind = VfxAnchor.AnchorKind.World,
                                              bool networkedFollow = false)
        {
            if (attached && follow == null)
            {
                throw new InvalidOperationException("Attach spawn refused: no live target transform.");
            }
            GameObject go = new GameObject("FennotraVfxAnchor");
            if (follow != null && !networkedFollow)
            {
                go.transform.SetParent(follow, false);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
            }
            else
            {
                go.transform.position = follow != null ? follow.position : pos;
                go.transform.rotation = follow != null ? follow.rotation : rot;
            }
            VfxAnchor anchor = go.AddComponent<VfxAnchor>();
            anchor.PrefabId = prefabId;
            anchor.Follow = follow;
            anchor.ExpireAt = expireAt;
            anchor.VisualScale = ClampScale(Scale);
            anchor.ReplayRate = ClampReplay(ReplaySpeed);
            anchor.AllowGameplay = DoEffect;
            anchor.StripNetwork = stripNetwork;
            anchor.NetworkedFollow = networkedFollow;
            anchor.AttachedToPlayer = attached;
            anchor.OnlyWhileMoving = onlyWhileMoving;
            anchor.MovePlayer = movePlayer;
            anchor.Kind = kind;
            // Only an anchor with no target that is not a networked follower counts as fixed in
            // the world.
            anchor.WorldFixed = follow == null && !networkedFollow;
            anchor.EnsureInstance(true);
            Anchors.Add(anchor);
            return anchor;
        }

        /// <summary>
        /// Scale limits applied everywhere an anchor or instance is scaled; a value of 10 becomes 5
        /// and 0.1 becomes 0.25.
        /// </summary>
        internal static float ClampScale(float s)
        {
            return Mathf.Clamp(s, 0.25f, 5f);
        }

        /// <summary>
        /// Reads a Transform field by name through reflection and turns any failure into null.
        /// </summary>
        private static Transform TryGetTransform(object obj, string field)
        {
            try
            {
                return Reflection.Get<Transform>(obj, field);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same as TryGetTransform for GameObject fields.
        /// </summary>
        private static GameObject TryGetGameObject(object obj, string field)
        {
            try
            {
                return Reflection.Get<GameObject>(obj, field);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the instance first, then the anchor object. Unity destroys the object at the end
        /// of the frame, and the anchor's OnDestroy then calls HardKillInstance again, which finds
        /// no instance and only resets its caches.
        /// </summary>
        private static void DestroyAnchor(VfxAnchor anchor)
        {
            if (!anchor)
            {
                return;
            }
            anchor.HardKillInstance();
            UnityEngine.Object.Destroy(anchor.gameObject);
        }

        /// <summary>
        /// Resetting the weapon parent cache makes the next resolve look up the target again. The
        /// loop runs backward so RemoveAt does not skip entries.
        /// </summary>
        private static void ClearWeapon()
        {
            cachedWeaponParent = null;
            nextWeaponResolve = 0f;
            for (int i = Anchors.Count - 1; i >= 0; i--)
            {
                VfxAnchor a = Anchors[i];
                if (a && a.Kind == VfxAnchor.AnchorKind.Weapon)
                {
                    Anchors.RemoveAt(i);
                    DestroyAnchor(a);
                }
            }
        }

        /// <summary>
        /// Removes every moving-feet anchor, walking backward so RemoveAt does not skip entries.
        /// </summary>
        private static void ClearFeetMoving()
        {
            for (int i = Anchors.Count - 1; i >= 0; i--)
            {
                VfxAnchor a = Anchors[i];
                if (a && a.Kind == VfxAnchor.AnchorKind.FeetMoving)
                {
                    Anchors.RemoveAt(i);
                    DestroyAnchor(a);
                }
            }
        }

        /// <summary>
        /// Removes every body anchor, walking backward for the same reason.
        /// </summary>
        private static void ClearBodyAttaches()
        {
            for (int i = Anchors.Count - 1; i >= 0; i--)
            {
                VfxAnchor a = Anchors[i];
                if (a && a.Kind == VfxAnchor.AnchorKind.Body)
                {
                    Anchors.RemoveAt(i);
                    DestroyAnchor(a);
                }
            }
        }

        /// <summary>
        /// Drops list entries whose Unity object is already destroyed, such as anchors that removed
        /// themselves on expiry in LateUpdate.
        /// </summary>
        private static void Sweep()
        {
            for (int i = Anchors.Count - 1; i >= 0; i--)
            {
                if (!Anchors[i])
                {
                    Anchors.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Creates and prepares one live copy of an effect. With a parent it snaps to the parent's
        /// origin; without one it keeps the prefab's own transform and only gets its scale, and the
        /// caller positions it. The attached sanitizing and particle-space changes apply only to
        /// stripped, local copies, and replay speed is set last.
        /// </summary>
        internal static GameObject InstantiateEffect(GameObject prefab, Transform parent, bool stripNetwork,
                                                     bool allowGameplay, bool attached, float scale, float replay = 1f)
        {
            // When stripping, ZNetView.m_forceDisableInit is held true for the Instantiate call;
            // the finally block restores the earlier value even if instantiation throws.
            bool restore = ZNetView.m_forceDisableInit;
            if (stripNetwork)
            {
                ZNetView.m_forceDisableInit = true;
            }
            try
            {
                GameObject go = parent != null ? UnityEngine.Object.Instantiate(prefab, parent) : UnityEngine.Object.Instantiate(prefab);
                if (parent != null)
                {
                    SnapLocal(go.transform, scale);
                }
                else
                {
                    ApplyScale(go.transform, scale);
                }
                SanitizeEffect(go, stripNetwork, allowGameplay, attached && stripNetwork);
                if (attached && stripNetwork)
                {
                    ForceAttachedParticleSpace(go);
                }
                ApplyReplaySpeed(go, replay);
                return go;
            }
            finally
            {
                ZNetView.m_forceDisableInit = restore;
            }
        }

        /// <summary>
        /// Zeroes local position and rotation under the current parent and applies the clamped
        /// uniform scale.
        /// </summary>
        private static void SnapLocal(Transform t, float scale)
        {
            if (t == null)
            {
                return;
            }
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            ApplyScale(t, scale);
        }

        /// <summary>
        /// Uniform scale from ClampScale, so a requested 10 becomes 5 on all three axes.
        /// </summary>
        private static void ApplyScale(Transform t, float scale)
        {
            if (t == null)
            {
                return;
            }
            t.localScale = Vector3.one * ClampScale(scale);
        }

        /// <summary>
        /// Sets simulationSpeed on every particle system below obj, inactive ones included; a
        /// replay of 0.1 becomes 0.25.
        /// </summary>
        internal static void ApplyReplaySpeed(GameObject obj, float replay)
        {
            if (obj == null)
            {
                return;
            }
            float r = ClampReplay(replay);
            ParticleSystem[] systems = obj.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in systems)
            {
                if (ps == null)
                {
                    continue;
                }
                ParticleSystem.MainModule main = ps.main;
                main.simulationSpeed = r;
            }
        }

        /// <summary>
        /// Makes particles of an attached effect move and scale with the bone they ride on: Local
        /// simulation space keeps them with the parent, Hierarchy scaling lets the anchor's scale
        /// reach them, and stopAction None keeps a finished system from acting on its object.
        /// Trails longer than 0.35 s are shortened to 0.35 s.
        /// </summary>
        internal static void ForceAttachedParticleSpace(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            ParticleSystem[] systems = obj.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in systems)
            {
                if (ps == null)
                {
                    continue;
                }
                ParticleSystem.MainModule main = ps.main;
                main.simulationSpace = ParticleSystemSimulationSpace.Local;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                main.stopAction = ParticleSystemStopAction.None;
                if (main.simulationSpace == ParticleSystemSimulationSpace.Custom)
                {
                    main.simulationSpace = ParticleSystemSimulationSpace.Local;
                }
            }
            TrailRenderer[] trails = obj.GetComponentsInChildren<TrailRenderer>(true);
            foreach (TrailRenderer tr in trails)
            {
                if (tr != null && tr.time > 0.35f)
                {
                    tr.time = 0.35f;
                }
            }
        }

        /// <summary>
        /// Stops and empties every particle system and trail below obj so nothing stays drawn after
        /// the instance goes.
        /// </summary>
        private static void ClearParticles(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            ParticleSystem[] systems = obj.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in systems)
            {
                if (ps == null)
                {
                    continue;
                }
                // Passing true stops child systems as well, and StopEmittingAndClear removes
                // particles already alive instead of letting them fade.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                ps.Clear(true);
            }
            TrailRenderer[] trails = obj.GetComponentsInChildren<TrailRenderer>(true);
            foreach (TrailRenderer tr in trails)
            {
                if (tr != null)
                {
                    tr.Clear();
                }
            }
        }

        /// <summary>
        /// Prepares a fresh instance for anchor control. TimedDestruction is removed so only the
        /// anchor decides the lifetime; when stripping, every ZNetView is disabled and its m_ghost
        /// field set through reflection, ignoring failures; without gameplay the gameplay
        /// components are removed. Each particle system then gets stopAction None, local space for
        /// attached use, and no collision messages or triggers when gameplay is off.
        /// </summary>
        internal static void SanitizeEffect(GameObject obj, bool stripNetwork, bool allowGameplay, bool attached)
        {
            if (obj == null)
            {
                return;
            }
            KillTimedDestruction(obj);

            if (stripNetwork)
            {
                ZNetView[] views = obj.GetComponentsInChildren<ZNetView>(true);
                foreach (ZNetView v in views)
                {
                    if (v == null)
                    {
                        continue;
                    }
                    v.enabled = false;
                    try
                    {
                        Reflection.Set(v, "m_ghost", true);
                    }
                    catch
                    {
                    }
                }
            }

            if (!allowGameplay)
            {
                StripGameplay(obj);
            }

            ParticleSystem[] systems = obj.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in systems)
            {
                if (ps == null)
                {
                    continue;
                }
                ParticleSystem.MainModule main = ps.main;
                main.stopAction = ParticleSystemStopAction.None;
                if (attached)
                {
                    main.simulationSpace = ParticleSystemSimulationSpace.Local;
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }
                if (!allowGameplay)
                {
                    ParticleSystem.CollisionModule col = ps.collision;
                    if (col.enabled)
                    {
                        col.sendCollisionMessages = false;
                        // An empty layer mask, so particles collide with nothing.
                        col.collidesWith = 0;
                    }
                    ParticleSystem.TriggerModule trig = ps.trigger;
                    if (trig.enabled)
                    {
                        trig.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Destroy on a component takes effect later in the frame, so each timer is first disabled
        /// and given a very long timeout to keep it from firing before then.
        /// </summary>
        private static void KillTimedDestruction(GameObject obj)
        {
            TimedDestruction[] timers = obj.GetComponentsInChildren<TimedDestruction>(true);
            foreach (TimedDestruction td in timers)
            {
                if (td == null)
                {
                    continue;
                }
                td.enabled = false;
                td.m_triggerOnAwake = false;
                td.m_timeout = 999999f;
                UnityEngine.Object.Destroy(td);
            }
        }

        /// <summary>
        /// Removes area, effect-area and projectile components outright, disables character
        /// components, colliders and any MonoBehaviour whose type name contains one of the listed
        /// words or equals SEMan, and makes rigidbodies kinematic with collision detection off.
        /// Renderers and particle systems are left alone.
        /// </summary>
        internal static void StripGameplay(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            Aoe[] aoes = obj.GetComponentsInChildren<Aoe>(true);
            foreach (Aoe a in aoes)
            {
                if (a)
                {
                    a.enabled = false;
                    UnityEngine.Object.Destroy(a);
                }
            }
            EffectArea[] areas = obj.GetComponentsInChildren<EffectArea>(true);
            foreach (EffectArea ea in areas)
            {
                if (ea)
                {
                    ea.enabled = false;
                    UnityEngine.Object.Destroy(ea);
                }
            }
            Projectile[] projectiles = obj.GetComponentsInChildren<Projectile>(true);
            foreach (Projectile pr in projectiles)
            {
                if (pr)
                {
                    pr.enabled = false;
                    UnityEngine.Object.Destroy(pr);
                }
            }
            Character[] chars = obj.GetComponentsInChildren<Character>(true);
            foreach (Character c in chars)
            {
                if (c)
                {
                    c.enabled = false;
                }
            }
            Collider[] cols = obj.GetComponentsInChildren<Collider>(true);
            foreach (Collider c in cols)
            {
                if (c)
                {
                    c.enabled = false;
                }
            }
            Rigidbody[] rbs = obj.GetComponentsInChildren<Rigidbody>(true);
            foreach (Rigidbody rb in rbs)
            {
                if (rb)
                {
                    rb.isKinematic = true;
                    rb.detectCollisions = false;
                }
            }
            MonoBehaviour[] behaviours = obj.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb == null)
                {
                    continue;
                }
                string tn = mb.GetType().Name;
                if (tn.IndexOf("Damage", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    tn.IndexOf("Poison", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    tn.IndexOf("Status", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    tn.IndexOf("Attack", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    tn.IndexOf("Hit", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    tn.Equals("SEMan", StringComparison.OrdinalIgnoreCase) ||
                    tn.IndexOf("AreaEffect", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    mb.enabled = false;
                }
            }
        }

        /// <summary>
        /// One placed or attached effect. The anchor GameObject carries the position and parenting,
        /// owns at most one live instance of PrefabId, and each LateUpdate enforces expiry, follows
        /// its target, hides a moving-only effect while standing still, and rebuilds the instance
        /// when settings change or the particles have died out.
        /// </summary>
        internal sealed class VfxAnchor : MonoBehaviour
        {
            internal enum AnchorKind
            {
                World,
                Body,
                Weapon,
                FeetMoving
            }

            /// <summary>
            /// Settings written by VfxSuite; EnsureInstance compares them with the values used for
            /// the last build to decide whether to rebuild.
            /// </summary>
            internal string PrefabId;
            internal Transform Follow;
            internal float ExpireAt = -1f;
            internal float VisualScale = 1f;
            internal float ReplayRate = 1f;
            /// <summary>
            /// Set only at creation; true for world spawns that neither follow a target nor sync
            /// over the network.
            /// </summary>
            internal bool WorldFixed;
            internal bool AllowGameplay;
            /// <summary>
            /// When true, instances are built with their network components disabled; the attached
            /// particle changes in SanitizeEffect apply only in that case.
            /// </summary>
            internal bool StripNetwork = true;
            internal bool NetworkedFollow;
            internal bool AttachedToPlayer;
            internal bool OnlyWhileMoving;
            internal Player MovePlayer;
            internal AnchorKind Kind = AnchorKind.World;

            internal bool IsWorldSpawn { get { return Kind == AnchorKind.World; } }

            /// <summary>
            /// The live effect copy; null while parked, hidden by HardKillInstance, or not yet
            /// built.
            /// </summary>
            private GameObject instance;
            /// <summary>
            /// Settings of the last build; lastScale and lastReplay start at -1 so the first
            /// comparison always reports a change.
            /// </summary>
            private bool lastAllowGameplay = true;
            private float lastScale = -1f;
            private float lastReplay = -1f;
            /// <summary>
            /// Time.time before which a dead instance is not rebuilt for replay, set from
            /// EstimateLoopDelayCached at each build.
            /// </summary>
            private float nextReplayAt;
            private bool parked;
            private ParticleSystem[] cachedSystems;
            private float appliedReplay = -1f;
            /// <summary>
            /// Set once ForceAttachedParticleSpace has run on the current instance, and reset
            /// whenever the instance is removed.
            /// </summary>
            private bool particleSpaceApplied;
            /// <summary>
            /// Unscaled time of the next network pose write, throttling writes to one per 0.1 s.
            /// </summary>
            private float nextZdoSync;

            /// <summary>
            /// Points the anchor at a new target. A networked follower is detached to the root
            /// keeping its world pose and then snapped to the target's pose; a local one is
            /// parented to the target with zero local position and rotation and unit scale.
            /// </summary>
            internal void BindFollow(Transform follow)
            {
                Follow = follow;
                parked = false;
                // A parked anchor is inactive and gets no LateUpdate until it is active again.
                gameObject.SetActive(true);
                if (NetworkedFollow)
                {
                    transform.SetParent(null, true);
                    if (follow != null)
                    {
                        transform.position = follow.position;
                        transform.rotation = follow.rotation;
                    }
                    return;
                }
                if (follow != null && transform.parent != follow)
                {
                    transform.SetParent(follow, false);
                }
                if (follow != null)
                {
                    transform.localPosition = Vector3.zero;
                    transform.localRotation = Quaternion.identity;
                    transform.localScale = Vector3.one;
                }
            }

            /// <summary>
            /// Removes the instance, detaches the anchor to the scene root and deactivates it;
            /// Follow is left as it was.
            /// </summary>
            internal void ParkUntilFollow()
            {
                parked = true;
                HardKillInstance();
                transform.SetParent(null, false);
                gameObject.SetActive(false);
            }

            /// <summary>
            /// Order matters here: expiry is checked first so nothing is rebuilt past the end time,
            /// then parking, then the moving gate, then following, and only then the instance is
            /// built and updated.
            /// </summary>
            private void LateUpdate()
            {
                if (ExpireAt > 0f && Time.time >= ExpireAt)
                {
                    HardKillInstance();
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }

                // When still flagged as parked with a target set, the anchor rebinds to it;
                // without a target it stays idle.
                if (parked)
                {
                    if (Follow != null)
                    {
                        parked = false;
                        gameObject.SetActive(true);
                        BindFollow(Follow);
                    }
                    else
                    {
                        return;
                    }
                }

                // An attached anchor whose target is gone, for instance destroyed, parks instead
                // of hanging in place.
                if (AttachedToPlayer && Follow == null)
                {
                    ParkUntilFollow();
                    return;
                }

                if (OnlyWhileMoving)
                {
                    // Counts as moving above 0.35 m/s or while running. The instance is only
                    // hidden, not destroyed, so it reappears when movement resumes and the expiry
                    // check above still runs while hidden.
                    bool moving = MovePlayer != null && (MovePlayer.GetVelocity().magnitude > 0.35f || MovePlayer.IsRunning());
                    if (!moving)
                    {
                        if (instance != null)
                        {
                            instance.SetActive(false);
                        }
                        return;
                    }
                }

                // Networked followers copy the target's pose each frame; local ones re-parent only
                // when something detached them.
                if (Follow != null)
                {
                    if (NetworkedFollow)
                    {
                        SyncNetworkedPose(Follow.position, Follow.rotation);
                    }
                    else if (transform.parent != Follow)
                    {
                        transform.SetParent(Follow, false);
                        transform.localPosition = Vector3.zero;
                        transform.localRotation = Quaternion.identity;
                    }
                }

                // Without force this builds only when the instance is missing or a setting
                // changed.
                EnsureInstance(false);
                if (instance != null)
                {
                    if (!NetworkedFollow && instance.transform.parent != transform)
                    {
                        instance.transform.SetParent(transform, false);
                    }
                    if (NetworkedFollow)
                    {
                        instance.transform.position = transform.position;
                        instance.transform.rotation = transform.rotation;
                        ApplyScale(instance.transform, VisualScale);
                    }
                    else if (Mathf.Abs(lastScale - VisualScale) > 0.001f)
                    {
                        SnapLocal(instance.transform, VisualScale);
                    }
                    if (Mathf.Abs(appliedReplay - ReplayRate) > 0.001f)
                    {
                        ApplyReplaySpeedCached(ReplayRate);
                        appliedReplay = ReplayRate;
                    }
                    instance.SetActive(true);
                    // Replay loop: once every particle system has finished and the scheduled delay
                    // has passed, the instance is rebuilt, so one-shot effects keep repeating
                    // until the anchor expires or is cleared.
                    if (NeedsReplayCached() && Time.time >= nextReplayAt)
                    {
                        EnsureInstance(true);
                    }
                }
            }

            /// <summary>
            /// Moves the anchor and its instance to the given pose every call, but writes the pose
            /// to the network record at most every 0.1 s and only while this client owns the view,
            /// trying once to claim ownership. The scale sync through SetLocalScale and the
            /// reflected SyncScale call ignores any failure.
            /// </summary>
            private void SyncNetworkedPose(Vector3 pos, Quaternion rot)
            {
                transform.SetParent(null, true);
                transform.position = pos;
                transform.rotation = rot;
                if (instance == null)
                {
                    return;
                }
                instance.transform.position = pos;
                instance.transform.rotation = rot;
                if (Time.unscaledTime < nextZdoSync)
                {
                    return;
                }
                nextZdoSync = Time.unscaledTime + 0.1f;
                ZNetView view = instance.GetComponent<ZNetView>();
                if (view == null || !view.IsValid())
                {
                    return;
                }
                if (!view.IsOwner())
                {
                    try
                    {
                        view.ClaimOwnership();
                    }
                    catch
                    {
                    }
                }
                if (!view.IsOwner())
                {
                    return;
                }
                ZDO zdo = view.GetZDO();
                if (zdo == null)
                {
                    return;
                }
                zdo.SetPosition(pos);
                zdo.SetRotation(rot);
                try
                {
                    view.SetLocalScale(Vector3.one * ClampScale(VisualScale));
                    Reflection.Method(typeof(ZNetView), "SyncScale").Invoke(view, null);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Ensures the instance goes whenever the anchor is destroyed, including when it is
            /// destroyed along with a target it is parented to.
            /// </summary>
            private void OnDestroy()
            {
                HardKillInstance();
            }

            /// <summary>
            /// Clears the particles, destroys the instance and resets the cached particle data, so
            /// the next build starts with fresh systems and reapplies the attached particle
            /// settings.
            /// </summary>
            internal void HardKillInstance()
            {
                if (instance == null)
                {
                    instance = null;
                    cachedSystems = null;
                    particleSpaceApplied = false;
                    appliedReplay = -1f;
                    return;
                }
                ClearParticles(instance);
                // The scene destroys a networked instance with its network record. Others are
                // simply destroyed.
                if (ZNetScene.instance) ZNetScene.instance.Destroy(instance);
                else UnityEngine.Object.Destroy(instance);
                instance = null;
                cachedSystems = null;
                particleSpaceApplied = false;
                appliedReplay = -1f;
            }

            /// <summary>
            /// Builds the instance when forced, missing, or when gameplay, scale or replay differ
            /// from the last build. It does nothing without an id, without a scene, or for an
            /// attached anchor with no target. A networked follower gets an unparented instance at
            /// the target's pose; any other anchor gets a child of the anchor.
            /// </summary>
            internal void EnsureInstance(bool force)
            {
                if (string.IsNullOrEmpty(PrefabId) || !ZNetScene.instance)
                {
                    return;
                }
                if (AttachedToPlayer && Follow == null)
                {
                    return;
                }
                // Differences under 0.001 are ignored; for example a scale going from 1 to 1.5
                // differs by 0.5 and forces a rebuild.
                bool settingsChanged = lastAllowGameplay != AllowGameplay ||
                                       Mathf.Abs(lastScale - VisualScale) > 0.001f ||
                                       Mathf.Abs(lastReplay - ReplayRate) > 0.001f;
                if (!force && instance != null && !settingsChanged)
                {
                    return;
                }
                HardKillInstance();
                // When the prefab is gone the instance stays null, so the next LateUpdate tries
                // again through EnsureInstance(false).
                GameObject prefab = ZNetScene.instance.GetPrefab(PrefabId);
                if (prefab == null)
                {
                    return;
                }
                if (NetworkedFollow)
                {
                    Vector3 wp = Follow != null ? Follow.position : transform.position;
                    Quaternion wr = Follow != null ? Follow.rotation : transform.rotation;
                    instance = VfxSuite.InstantiateEffect(prefab, null, StripNetwork, AllowGameplay, AttachedToPlayer, VisualScale, ReplayRate);
                    if (instance != null)
                    {
                        instance.transform.position = wp;
                        instance.transform.rotation = wr;
                        VfxSuite.ApplyScale(instance.transform, VisualScale);
                    }
                }
                else
                {
                    instance = VfxSuite.InstantiateEffect(prefab, transform, StripNetwork, AllowGameplay, AttachedToPlayer, VisualScale, ReplayRate);
                }
                CacheSystems(instance);
                if (AttachedToPlayer && !NetworkedFollow && instance != null && !particleSpaceApplied)
                {
                    VfxSuite.ForceAttachedParticleSpace(instance);
                    particleSpaceApplied = true;
                }
                lastAllowGameplay = AllowGameplay;
                lastScale = VisualScale;
                lastReplay = ReplayRate;
                appliedReplay = ReplayRate;
                // The next replay may happen no sooner than the estimated run time of the new
                // instance.
                nextReplayAt = Time.time + EstimateLoopDelayCached(ReplayRate);
            }

            private void CacheSystems(GameObject go)
            {
                cachedSystems = go != null ? go.GetComponentsInChildren<ParticleSystem>(true) : null;
            }

            /// <summary>
            /// Estimates how long the instance plays before a replay. longest starts at 0.12 s and
            /// becomes duration plus maximum start lifetime, capped at 8 s, for the longest system;
            /// the result is longest * 0.85 divided by the replay rate (at least 0.25), clamped to
            /// 0.04..6 s. For example, duration 2 and lifetime 1 give 3, so 2.55 s at replay 1 and
            /// 1.275 s at replay 2. With no systems it returns 0.12 divided by the rate.
            /// </summary>
            private float EstimateLoopDelayCached(float replay)
            {
                float longest = 0.12f;
                if (cachedSystems == null || cachedSystems.Length == 0)
                {
                    return longest / Mathf.Max(0.25f, replay);
                }
                for (int i = 0; i < cachedSystems.Length; i++)
                {
                    ParticleSystem ps = cachedSystems[i];
                    if (ps == null)
                    {
                        continue;
                    }
                    ParticleSystem.MainModule main = ps.main;
                    float life = main.duration + main.startLifetime.constantMax;
                    if (life > longest)
                    {
                        longest = Mathf.Min(life, 8f);
                    }
                }
                return Mathf.Clamp(longest * 0.85f / Mathf.Max(0.25f, replay), 0.04f, 6f);
            }

            /// <summary>
            /// True when there is no instance, or when every cached system has neither live
            /// particles nor is playing; an effect with no particle systems never asks for a
            /// replay.
            /// </summary>
            private bool NeedsReplayCached()
            {
                if (instance == null)
                {
                    return true;
                }
                if (cachedSystems == null || cachedSystems.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < cachedSystems.Length; i++)
                {
                    ParticleSystem ps = cachedSystems[i];
                    if (ps == null)
                    {
                        continue;
                    }
                    if (ps.IsAlive(true) || ps.isPlaying)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Same as ApplyReplaySpeed but over the systems cached at build time, and a no-op
            /// until they are cached.
            /// </summary>
            private void ApplyReplaySpeedCached(float replay)
            {
                if (cachedSystems == null)
                {
                    return;
                }
                float r = ClampReplay(replay);
                for (int i = 0; i < cachedSystems.Length; i++)
                {
                    ParticleSystem ps = cachedSystems[i];
                    if (ps == null)
                    {
                        continue;
                    }
                    ParticleSystem.MainModule main = ps.main;
                    main.simulationSpeed = r;
                }
            }
        }
    }
}
