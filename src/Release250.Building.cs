using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static partial class Release250
    {
        internal const int MaxCopiedPieces = 25000;
        private const string EmptyClipboard = "Clipboard is empty. Copy a volume or load a blueprint first.";
        /// <summary>One ghost per clipboard piece, in clipboard order; null where the prefab is unknown.</summary>
        private static readonly List<GameObject> ghosts = new List<GameObject>();
        private static Vector3 previewAnchor;

        internal static void SetCornerA()
        {
            CornerA = Corner();
            Plugin.Instance.Report("Corner A set at " + CornerA.Value.ToString("0.#") + ".");
        }

        internal static void SetCornerB()
        {
            CornerB = Corner();
            Plugin.Instance.Report("Corner B set at " + CornerB.Value.ToString("0.#") + ".");
        }

        internal static void ClearCopyCorners()
        {
            CornerA = CornerB = null;
            Plugin.Instance.Report("Copy corners cleared.");
        }

        /// <summary>
        /// The box is a cube of the location's exterior radius around it, so parts below and above
        /// its ground are inside.
        /// </summary>
        internal static void FitSelectionToNearbyLocation()
        {
            Vector3 feet = Plugin.Instance.RequirePlayer().transform.position;
            Location location = TryLook(out RaycastHit hit) ? hit.collider.GetComponentInParent<Location>() : null;
            if (!location)
                location = WorldTools.Loaded<Location>().Where(l => WorldTools.Nearby(l, feet, 40f))
                    .OrderBy(l => (l.transform.position - feet).sqrMagnitude).FirstOrDefault();
            if (!location) throw new InvalidOperationException("No location under the crosshair or within 40 m.");
            float r = Mathf.Max(1f, location.m_exteriorRadius);
            CornerA = location.transform.position - Vector3.one * r;
            CornerB = location.transform.position + Vector3.one * r;
            IncludeWorldStructures = true;
            Plugin.Instance.Report($"Selection fitted to {Utils.GetPrefabName(location.gameObject)} ({r:0} m); world structures on.");
        }

        /// <summary>
        /// Takes in every copyable piece whose collider box touches the selection (with 0.5 m of
        /// slack), again and again, so a structure is enclosed piece by piece.
        /// </summary>
        internal static void GrowCopyToOverlapping()
        {
            Bounds box = Selection();
            long me = Plugin.Instance.RequirePlayer().GetPlayerID();
            List<Bounds> pieces = WorldTools.Loaded<Piece>().Where(p => Copyable(p, me)).Select(p => WorldBounds(p.gameObject)).ToList();
            bool[] inside = new bool[pieces.Count];
            for (bool grew = true; grew;)
            {
                grew = false;
                Bounds slack = box;
                slack.Expand(1f);
                for (int i = 0; i < pieces.Count; i++)
                    if (!inside[i] && slack.Intersects(pieces[i])) { box.Encapsulate(pieces[i]); inside[i] = grew = true; }
            }
            CornerA = box.min;
            CornerB = box.max;
            Plugin.Instance.Report($"Selection grown around {inside.Count(x => x)} pieces: A {box.min.ToString("0.#")}, B {box.max.ToString("0.#")}.");
        }

        /// <summary>
        /// Pieces whose position is in the A-B box (0.5 m of slack) go on the clipboard relative to
        /// the box's bottom centre; the clipboard is replaced only when the copy succeeds.
        /// </summary>
        internal static void CopyStructureVolume()
        {
            Bounds box = Selection();
            Vector3 origin = new Vector3(box.center.x, box.min.y, box.center.z);
            box.Expand(1f);
            long me = Plugin.Instance.RequirePlayer().GetPlayerID();
            List<CopiedPiece> copied = WorldTools.Loaded<Piece>().Where(p => Copyable(p, me) && box.Contains(p.transform.position))
                .Select(p => new CopiedPiece
                {
                    Prefab = Utils.GetPrefabName(p.gameObject),
                    LocalPos = p.transform.position - origin,
                    LocalRot = p.transform.rotation,
                    Scale = p.transform.localScale
                }).ToList();
            if (copied.Count == 0)
                throw new InvalidOperationException("No buildable pieces in the A-B box." + (IncludeWorldStructures ? "" : " Turn on world structures to copy builds you do not own."));
            if (copied.Count > MaxCopiedPieces)
                throw new InvalidOperationException($"The A-B box holds {copied.Count} pieces (max {MaxCopiedPieces}). Shrink the selection.");
            CancelPastePreview(restoreOwnership: true);
            Clipboard.Clear();
            Clipboard.AddRange(copied);
            Plugin.Instance.Report($"Copied {copied.Count} pieces.");
        }

        /// <summary>
        /// The ghosts are local copies without network identity, behaviours or colliders; they follow
        /// the height, yaw and nudge sliders each frame (TickPastePreview).
        /// </summary>
        internal static void BeginPastePreview(bool atCrosshair)
        {
            if (Clipboard.Count == 0) throw new InvalidOperationException(EmptyClipboard);
            Vector3 anchor = Anchor(atCrosshair);
            CancelPastePreview();
            bool restore = ZNetView.m_forceDisableInit;
            ZNetView.m_forceDisableInit = true;
            try
            {
                foreach (CopiedPiece cp in Clipboard)
                {
                    GameObject prefab = ZNetScene.instance.GetPrefab(cp.Prefab ?? "");
                    GameObject ghost = null;
                    if (prefab)
                    {
                        Pose(cp, anchor, out Vector3 pos, out Quaternion rot);
                        ghost = UnityEngine.Object.Instantiate(prefab, pos, rot);
                        ghost.name = cp.Prefab + " (paste ghost)";
                        ghost.transform.localScale = cp.Scale;
                        foreach (MonoBehaviour b in ghost.GetComponentsInChildren<MonoBehaviour>(true)) UnityEngine.Object.DestroyImmediate(b);
                        foreach (Collider c in ghost.GetComponentsInChildren<Collider>(true)) c.enabled = false;
                    }
                    ghosts.Add(ghost);
                }
            }
            finally { ZNetView.m_forceDisableInit = restore; }
            previewAnchor = anchor;
            PastePreviewActive = true;
            Plugin.Instance.Report($"Paste preview of {Clipboard.Count} pieces at {anchor.ToString("0.#")}. Adjust height, yaw and nudge, then Confirm.");
        }

        /// <summary>
        /// restoreOwnership also turns ZNetView.m_forceDisableInit back off, the flag under which
        /// the ghosts were made without a network owner, so objects made next are networked again.
        /// </summary>
        internal static void CancelPastePreview(bool restoreOwnership = false)
        {
            bool cancelled = PastePreviewActive;
            foreach (GameObject ghost in ghosts)
                if (ghost) UnityEngine.Object.Destroy(ghost);
            ghosts.Clear();
            PastePreviewActive = false;
            if (restoreOwnership) ZNetView.m_forceDisableInit = false;
            if (cancelled && Plugin.Instance) Plugin.Instance.Report("Paste preview cancelled.");
        }

        internal static void ConfirmPaste()
        {
            if (!PastePreviewActive) throw new InvalidOperationException("No paste preview. Start a preview first.");
            Paste(previewAnchor);
        }

        internal static void PasteStructure(bool atCrosshair)
        {
            if (Clipboard.Count == 0) throw new InvalidOperationException(EmptyClipboard);
            Paste(Anchor(atCrosshair));
        }

        internal static void TickPastePreview()
        {
            if (!PastePreviewActive) return;
            for (int i = 0; i < ghosts.Count && i < Clipboard.Count; i++)
            {
                if (!ghosts[i]) continue;
                Pose(Clipboard[i], previewAnchor, out Vector3 pos, out Quaternion rot);
                ghosts[i].transform.position = pos;
                ghosts[i].transform.rotation = rot;
            }
        }

        internal static void ScaleLookPiece(float scale)
        {
            Player player = Plugin.Instance.RequirePlayer();
            Piece piece = LookHit().collider.GetComponentInParent<Piece>();
            if (!piece) throw new InvalidOperationException("Aim at a building piece.");
            if (piece.GetCreator() != player.GetPlayerID()) throw new InvalidOperationException("You can only scale pieces you built.");
            if (!WorldTools.Own(piece.gameObject)) throw new InvalidOperationException("Could not claim ownership of that piece.");
            scale = Mathf.Clamp(scale, 0.25f, 4f);
            piece.GetComponent<ZNetView>().SetLocalScale(Vector3.one * scale);
            Plugin.Instance.Report($"Scaled {Utils.GetPrefabName(piece.gameObject)} to {scale:0.##}x.");
        }

        /// <summary>
        /// Restores full health to the damaged pieces within radius (1..40 m) of the player and
        /// returns how many; silent leaves the status line alone (the hammer's area repair).
        /// </summary>
        internal static int RepairAoe(Player player, float radius, bool silent)
        {
            if (!player) throw new InvalidOperationException("No local player.");
            radius = Mathf.Clamp(radius, 1f, 40f);
            int repaired = WorldTools.Loaded<WearNTear>().Count(w => WorldTools.Nearby(w, player.transform.position, radius)
                && w.GetHealth() < w.m_health && WorldTools.Own(w.gameObject) && w.Repair());
            if (!silent) Plugin.Instance.Report($"Repaired {repaired} damaged pieces within {radius:0} m.");
            return repaired;
        }

        /// <summary>Levels the ground under a piece just placed with the hammer to its base height.</summary>
        internal static void LevelUnder(GameObject prefab, Vector3 pos, Quaternion rot)
        {
            Plugin.Instance.World.ApplyPad(Pad(PieceBounds(prefab, pos, rot, Vector3.one), pos.y));
        }

        /// <summary>
        /// Places the clipboard at anchor with the current offsets. The footprint is remembered for
        /// World ▸ terrain's "level last paste" (one pad at the paste's base, or one per piece at
        /// its bottom) and levelled first when level ground is on, so a terrain error places nothing.
        /// </summary>
        private static void Paste(Vector3 anchor)
        {
            Plugin app = Plugin.Instance;
            app.RequireWorld();
            long me = app.RequirePlayer().GetPlayerID();
            var placed = new List<(GameObject prefab, Vector3 pos, Quaternion rot, Vector3 scale, Bounds bounds)>();
            foreach (CopiedPiece cp in Clipboard)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(cp.Prefab ?? "");
                if (!prefab) continue;
                Pose(cp, anchor, out Vector3 pos, out Quaternion rot);
                placed.Add((prefab, pos, rot, cp.Scale, PieceBounds(prefab, pos, rot, cp.Scale)));
            }
            if (placed.Count == 0) throw new InvalidOperationException("None of the clipboard's prefabs exist in this world.");
            Bounds all = placed[0].bounds;
            foreach (var p in placed) all.Encapsulate(p.bounds);
            if (PasteLevelPerPiece)
            {
                List<WorldTools.TerrainPad> pads = placed.Select(p => Pad(p.bounds, p.bounds.min.y)).ToList();
                app.World.RememberSupports(pads);
                if (PasteLevelGround) app.World.ApplySupports(pads);
            }
            else
            {
                app.World.ClearSupports();
                app.World.RememberPad(Pad(all, anchor.y + PasteHeightOffset));
                if (PasteLevelGround) app.World.ApplyPad(app.World.LastPad);
            }
            CancelPastePreview();
            foreach (var p in placed)
            {
                GameObject go = UnityEngine.Object.Instantiate(p.prefab, p.pos, p.rot);
                if (p.scale != Vector3.one) go.GetComponent<ZNetView>().SetLocalScale(p.scale);
                if (go.GetComponent<Piece>() is Piece piece) piece.SetCreator(me);
            }
            int skipped = Clipboard.Count - placed.Count;
            app.Report($"Pasted {placed.Count} pieces at {anchor.ToString("0.#")}, yaw {PasteYaw:0}°, height {PasteHeightOffset:0.#} m"
                + (skipped > 0 ? $"; skipped {skipped} unknown prefabs" : "") + (PasteLevelGround ? "; ground levelled." : "."));
        }

        /// <summary>The nudge is turned with the yaw, so it moves the paste along its own axes.</summary>
        private static void Pose(CopiedPiece cp, Vector3 anchor, out Vector3 pos, out Quaternion rot)
        {
            Quaternion yaw = Quaternion.Euler(0f, PasteYaw, 0f);
            pos = anchor + Vector3.up * PasteHeightOffset + yaw * (cp.LocalPos + new Vector3(PasteNudgeX, 0f, PasteNudgeZ));
            rot = yaw * cp.LocalRot;
        }

        private static Vector3 Anchor(bool atCrosshair)
        {
            Player player = Plugin.Instance.RequirePlayer();
            return atCrosshair ? LookHit().point : player.transform.position;
        }

        /// <summary>Feet, or the look hit; a hit on a piece snaps to that piece's position.</summary>
        private static Vector3 Corner()
        {
            Player player = Plugin.Instance.RequirePlayer();
            if (CopyUseFeet) return player.transform.position;
            RaycastHit hit = LookHit();
            Piece piece = hit.collider.GetComponentInParent<Piece>();
            return piece ? piece.transform.position : hit.point;
        }

        private static Bounds Selection()
        {
            if (!CornerA.HasValue || !CornerB.HasValue) throw new InvalidOperationException("Set corner A and corner B first.");
            Bounds box = new Bounds(CornerA.Value, Vector3.zero);
            box.Encapsulate(CornerB.Value);
            return box;
        }

        /// <summary>
        /// A networked piece of a registered prefab; one another player or the world built only
        /// with world structures on.
        /// </summary>
        private static bool Copyable(Piece piece, long me)
        {
            return piece && piece.GetComponent<ZNetView>() is ZNetView view && view.IsValid()
                && ZNetScene.instance.GetPrefab(Utils.GetPrefabName(piece.gameObject)) != null
                && (IncludeWorldStructures || piece.GetCreator() == me);
        }

        private static bool TryLook(out RaycastHit hit)
        {
            Player player = Plugin.Instance.RequirePlayer();
            Transform view = GameCamera.instance ? GameCamera.instance.transform : player.m_eye ? player.m_eye : player.transform;
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
            return Physics.Raycast(view.position, view.forward, out hit, 250f, mask);
        }

        private static RaycastHit LookHit()
        {
            if (TryLook(out RaycastHit hit)) return hit;
            throw new InvalidOperationException("No surface under the crosshair within 250 m.");
        }

        private static Bounds WorldBounds(GameObject go)
        {
            Collider[] colliders = go.GetComponentsInChildren<Collider>();
            if (colliders.Length == 0) return new Bounds(go.transform.position, Vector3.zero);
            Bounds b = colliders[0].bounds;
            foreach (Collider c in colliders) b.Encapsulate(c.bounds);
            return b;
        }

        /// <summary>The world box of a prefab's colliders once placed at pos, turned by rot and scaled.</summary>
        private static Bounds PieceBounds(GameObject prefab, Vector3 pos, Quaternion rot, Vector3 scale)
        {
            Bounds local = WorldBounds(prefab);
            Vector3 lo = local.min - prefab.transform.position, hi = local.max - prefab.transform.position;
            Bounds b = new Bounds(pos + rot * Vector3.Scale(lo, scale), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(pos + rot * Vector3.Scale(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z), scale));
            return b;
        }

        private static WorldTools.TerrainPad Pad(Bounds b, float targetY) => new WorldTools.TerrainPad
        {
            MinX = b.min.x, MaxX = b.max.x, MinZ = b.min.z, MaxZ = b.max.z, TargetY = targetY, Feather = Mathf.Clamp(PasteFeather, 0f, 12f)
        };
    }

    /// <summary>With Repair while hammering on, each hammer repair also repairs the area around the player.</summary>
    [HarmonyPatch(typeof(Player), "Repair")]
    internal static class RepairHammerAoePatch
    {
        static void Postfix(Player __instance)
        {
            if (Plugin.Instance && Plugin.Instance.Phase.RepairHammerAoe && __instance == Player.m_localPlayer)
                Release250.RepairAoe(__instance, Release250.RepairHammerRadius, true);
        }
    }

    [HarmonyPatch(typeof(Player), "PlacePiece")]
    internal static class LevelOnPlacePatch
    {
        static void Postfix(Player __instance, Piece piece, Vector3 pos, Quaternion rot, bool __result)
        {
            if (!__result || !Release250.LevelOnPlace || !Plugin.Instance || !piece || __instance != Player.m_localPlayer) return;
            try { Release250.LevelUnder(piece.gameObject, pos, rot); }
            catch (InvalidOperationException e) { Plugin.Instance.Report(e.Message); }
        }
    }
}
