/*
 * Backs an admin menu's world tools: item giving and spawning, area cleanup, killing and taming
 * around the local player, and terrain editing. Area actions find loaded objects within Radius of
 * the player, claim network ownership through Own, and act only on objects they now own. Terrain
 * work finds heightmap tiles, claims their terrain compilers, snapshots them with CaptureUndo, and
 * then either runs the game's own terrain operation or writes per-vertex level offsets directly.
 * Each edit ends by saving the compiler and poking the heightmap. Paste levelling reuses the same
 * vertex blending for footprints remembered through RememberPad or RememberSupports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimAdminMenu;

internal sealed class WorldTools(Plugin app)
{
	/// <summary>
	/// Square switches every brush test from a circle to an axis-aligned square with half-width
	/// equal to the radius.
	/// </summary>
	internal bool Square;
	/// <summary>
	/// Precision quarters the brush amount and raises the raise and smooth powers in ShapeSettings.
	/// </summary>
	internal bool Precision;
	/// <summary>
	/// When set, brushes centre on the crosshair hit instead of the player's feet.
	/// </summary>
	internal bool BrushAtLook;
	/// <summary>
	/// Index 0–4 into the paint types; out-of-range values are clamped, not rejected.
	/// </summary>
	internal int PaintMode;
	/// <summary>
	/// Radius is the reach of the area tools; the brush values are clamped again each time Terrain
	/// reads them.
	/// </summary>
	internal float Radius = 30f, BrushRadius = 5f, BrushAmount = 1f, PaintStrength = 1f, BrushFeather = 6f;
	/// <summary>
	/// Holds the snapshot from the last CaptureUndo only; each new stroke replaces it and
	/// UndoTerrain clears it.
	/// </summary>
	private TerrainUndoState undo;
	internal bool CanUndo => undo != null;
	/// <summary>
	/// HasPad and LastPad describe the single-rectangle paste footprint; LastPerPiece and
	/// lastSupports describe the per-piece footprints, which take priority in LevelLastPaste.
	/// </summary>
	internal bool HasPad;
	internal TerrainPad LastPad;
	internal bool LastPerPiece;
	private List<TerrainPad> lastSupports;

	internal static T[] Loaded<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);
	internal static bool Nearby(Component obj, Vector3 center, float radius) => obj && (obj.transform.position - center).sqrMagnitude <= radius * radius;
	/// <summary>
	/// Tries to claim ownership when it is not already held, then reports whether this client owns
	/// the object now. Objects without a valid network view are refused.
	/// </summary>
	internal static bool Own(GameObject obj) { ZNetView view = obj.GetComponent<ZNetView>(); if (!view || !view.IsValid()) return false; if (!view.IsOwner()) view.ClaimOwnership(); return view.IsOwner(); }
	/// <summary>
	/// Accepts only plain item prefabs: anything with a character, piece, container, terrain-op or
	/// projectile component is rejected, as is an ItemDrop with no shared data, a blank name or a
	/// stack size below 1.
	/// </summary>
	internal static bool IsInventoryItem(GameObject prefab) => prefab && !prefab.GetComponent<Character>() && !prefab.GetComponent<Piece>() && !prefab.GetComponent<Container>() && !prefab.GetComponent<TerrainOp>() && !prefab.GetComponent<Projectile>() && prefab.GetComponent<ItemDrop>() is { m_itemData: { m_shared: var shared } } && shared != null && !string.IsNullOrWhiteSpace(shared.m_name) && shared.m_maxStackSize > 0;

	internal void Give(string id, int amount, int quality, string crafter = null, bool noCrafter = false, ItemEdits edits = null)
	{
		Player player = app.RequirePlayer();
		GameObject prefab = ObjectDB.instance.GetItemPrefab(id);
		if (!IsInventoryItem(prefab)) throw new ArgumentException("Select an inventory item.");
		// Clamps the request to 1–9999. The report compares what was actually added against the
		// clamped request, so a full inventory shows as, for example, "Added 40/100".
		amount = Mathf.Clamp(amount, 1, 9999);
		int gave = SpawnPresets.Add(player.GetInventory(), prefab, amount, quality, crafter, noCrafter, edits);
		app.Report("Added " + gave + "/" + amount + " " + id + "." + (gave < amount ? L.T("ui.inventory_capacity_reached") : ""));
	}
	internal void Spawn(string id, int count, int level)
	{
		app.RequireWorld();
		GameObject prefab = ZNetScene.instance.GetPrefab(id);
		// Only prefabs registered with the network scene and carrying a ZNetView can be spawned;
		// the Player prefab is excluded.
		if (!prefab || !prefab.GetComponent<ZNetView>() || prefab.GetComponent<Player>()) throw new ArgumentException("Select a registered network prefab other than Player.");
		Player player = app.RequirePlayer();
		count = Mathf.Clamp(count, 1, 20);
		level = Mathf.Clamp(level, 1, 999);
		int spawned = 0;
		for (int i = 0; i < count; i++)
		{
			// Places spawns 4 m ahead in a row of five: (i % 5) − 2 gives −2..2, so offsets are
			// −3, −1.5, 0, 1.5 and 3 m sideways. The sixth spawn wraps back to −3 m and shares the
			// first one's spot.
			Vector3 pos = player.transform.position + player.transform.forward * 4f + player.transform.right * ((i % 5) - 2) * 1.5f + Vector3.up;
			GameObject instance = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
			if (instance.GetComponent<Character>() is Character character) character.SetLevel(level);
			if (instance.GetComponent<ItemDrop>() is ItemDrop drop) drop.m_itemData.m_cheated = false;
			spawned++;
		}
		app.Report($"Spawned {spawned} {id} in front of the local player.");
	}
	internal void DeleteDrops()
	{
		app.RequireWorld(); Vector3 center = app.RequirePlayer().transform.position; int removed = 0, skipped = 0;
		// Works on at most 2000 loaded drops. Drops whose ownership cannot be claimed are counted
		// as skipped and left in place.
		foreach (ItemDrop drop in Loaded<ItemDrop>().Where(x => Nearby(x, center, Radius)).Take(2000))
			if (Own(drop.gameObject)) { ZNetScene.instance.Destroy(drop.gameObject); removed++; } else skipped++;
		app.Report($"Removed {removed} loaded ground drops within {Radius:0} m; skipped {skipped} without ownership.");
	}
	internal void RemoveTombstones()
	{
		app.RequireWorld(); Player player = app.RequirePlayer(); int removed = 0;
		// At most 200 tombstones are examined. One is removed only when its stored owner id equals
		// the local player's id and ownership can be claimed.
		foreach (TombStone tomb in Loaded<TombStone>().Where(x => Nearby(x, player.transform.position, Radius)).Take(200))
		{
			ZNetView view = tomb.GetComponent<ZNetView>();
			if (view && view.IsValid() && view.GetZDO().GetLong(ZDOVars.s_owner, 0L) == player.GetPlayerID() && Own(tomb.gameObject)) { ZNetScene.instance.Destroy(tomb.gameObject); removed++; }
		}
		app.Report($"Removed {removed} of your loaded tombstones within {Radius:0} m, including their contents.");
	}
	internal void KillEntities()
	{
		app.RequireWorld(); Vector3 center = app.RequirePlayer().transform.position; int killed = 0;
		// Iterates a copy of the character list, so changes to the live list during the loop do
		// not affect enumeration. Tamed creatures are included, players are not, and the loop
		// stops after 1000 kills.
		foreach (Character character in Character.GetAllCharacters().ToArray())
			if (character && character is not Player && !character.IsDead() && Nearby(character, center, Radius) && Own(character.gameObject)) { character.SetHealth(0f); Reflection.Method(typeof(Character), "CheckDeath", Array.Empty<Type>()).Invoke(character, null); killed++; if (killed >= 1000) break; }
		app.Report($"Killed {killed} loaded non-player characters within {Radius:0} m, including tamed creatures.");
	}
	internal void Tame()
	{
		app.RequireWorld(); Vector3 center = app.RequirePlayer().transform.position; int tamed = 0;
		foreach (Character character in Character.GetAllCharacters().ToArray())
			if (character && character is not Player && !character.IsDead() && !character.IsTamed() && Nearby(character, center, Radius) && character.GetComponent<Tameable>() is Tameable tameable && Own(character.gameObject)) { Reflection.Method(typeof(Tameable), "Tame", Array.Empty<Type>()).Invoke(tameable, null); if (character.IsTamed()) tamed++; }
		app.Report($"Tamed {tamed} eligible loaded creatures within {Radius:0} m.");
	}

	internal void ApplyBrushPreset(float radius, float amount = -1f)
	{
		// The radius is always applied, clamped to 1–50 m. The amount changes only when a positive
		// value is passed, so the default −1 keeps the current BrushAmount.
		BrushRadius = Mathf.Clamp(radius, 1f, 50f);
		if (amount > 0f) BrushAmount = Mathf.Clamp(amount, 0.05f, 8f);
		app.Report($"Brush preset: radius {BrushRadius:0.#} m" + (amount > 0f ? $", amount {BrushAmount:0.##} m." : "."));
	}
	internal void Terrain(string operation)
	{
		app.RequireWorld(); Player player = app.RequirePlayer();
		// Resolved first because a look-based brush throws when nothing is under the crosshair,
		// before any terrain is touched.
		Vector3 center = ResolveBrushCenter(player, operation);
		float radius = Mathf.Clamp(BrushRadius, 1f, 50f);
		float amount = Mathf.Clamp(BrushAmount, 0.05f, 8f);
		float feather = Mathf.Clamp(BrushFeather, 0f, 12f);
		// Precision scales the clamped amount, so 1 m becomes 0.25 m and the smallest result is
		// 0.0125 m.
		if (Precision) amount *= 0.25f;
		bool heightOp = operation is "raise" or "lower" or "level" or "levellook" or "levelplayer" or "fillholes";
		// Feathered height operations reach past the brush edge, so tiles and ownership are
		// gathered over radius plus feather. For example, radius 5 and feather 6 search 11 m.
		float ownRadius = radius + (heightOp && feather > 0.01f ? feather : 0f);
		List<Heightmap> found = new(); Heightmap.FindHeightmap(center, ownRadius, found);
		if (found.Count == 0) throw new InvalidOperationException("No loaded terrain in the brush area.");
		// Reset first destroys player-made terrain modifier objects whose XZ position falls inside
		// the brush shape and can be claimed, then clears the compiler data below.
		if (operation == "reset")
			foreach (TerrainModifier modifier in TerrainModifier.GetAllInstances().ToArray().Where(x => x && x.m_playerModifiction))
			{
				Vector3 d = modifier.transform.position - center;
				if ((Square ? Mathf.Abs(d.x) <= radius && Mathf.Abs(d.z) <= radius : d.x * d.x + d.z * d.z <= radius * radius) && Own(modifier.gameObject)) ZNetScene.instance.Destroy(modifier.gameObject);
			}
		List<(Heightmap map, TerrainComp comp)> owned = new();
		// Only tiles whose compiler could be claimed are edited. Unowned tiles in range are
		// skipped silently, and the count in the report shows the gap.
		foreach (Heightmap map in found) if (map.GetAndCreateTerrainCompiler() is TerrainComp comp && Own(comp.gameObject)) owned.Add((map, comp));
		if (owned.Count == 0) throw new InvalidOperationException("Could not claim ownership of terrain compilers in range (host/loaded tiles only).");
		// The snapshot is taken after ownership is settled and before any change, so undo restores
		// exactly the tiles this stroke will edit.
		CaptureUndo(owned, center, ownRadius, operation);
		int changed = 0;
		foreach ((Heightmap map, TerrainComp comp) in owned)
		{
			if (operation == "reset") { ResetCompiler(comp, map, center, radius, true, true); changed++; continue; }
			if (operation == "paint") { ApplyPaint(comp, center, radius); changed++; continue; }
			// Fill-holes without feathering reuses the game's raise operation with levelling on,
			// using at least 0.15 m of raise.
			if (operation == "fillholes" && feather <= 0.01f)
			{
				TerrainOp.Settings s = ShapeSettings("raise", radius, Math.Max(0.15f, amount), center); s.m_raisePower = 2f; s.m_level = true; s.m_levelRadius = radius; s.m_levelOffset = 0f; DoOp(comp, center, s); changed++; continue;
			}
			// Every feathered height operation, including the level variants, bypasses the game
			// operation and writes vertex offsets through BlendBrush.
			if (heightOp && feather > 0.01f)
			{
				BlendBrush(comp, map, center, radius, feather, operation, amount); changed++; continue;
			}
			TerrainOp.Settings settings = ShapeSettings(operation, radius, amount, center);
			// An operation name that sets none of level, raise, smooth or paint is unknown. Tiles
			// processed earlier in this loop have already been changed by then.
			if (!settings.m_level && !settings.m_raise && !settings.m_smooth && !settings.m_paintCleared) throw new ArgumentException("Unknown terrain operation.");
			DoOp(comp, center, settings); changed++;
		}
		if (heightOp && feather > 0.01f && ClutterSystem.instance) ClutterSystem.instance.ResetGrass(center, ownRadius);
		string where = BrushAtLook && operation != "levelplayer" ? "at look hit" : "at feet";
		string blend = heightOp && feather > 0.01f ? $", feather {feather:0.#} m" : "";
		app.Report($"Terrain {operation}: {changed}/{found.Count} tiles, brush {radius:0.#} m {where}{blend}. Persists in world save.");
	}
	internal void UndoTerrain()
	{
		app.RequireWorld();
		// Only one stroke can be undone. A second call after a successful undo throws because the
		// snapshot was cleared.
		if (undo == null) throw new InvalidOperationException("Nothing to undo. Only the last Valheaven brush stroke is stored.");
		int restored = 0;
		foreach (TerrainUndoState.Tile tile in undo.Tiles)
		{
			// Tiles whose compiler or heightmap was destroyed or unloaded since the snapshot are
			// skipped, as are tiles whose ownership can no longer be claimed.
			if (!tile.Comp || !tile.Map) continue;
			if (!Own(tile.Comp.gameObject)) continue;
			bool[] mh = Reflection.Get<bool[]>(tile.Comp, "m_modifiedHeight");
			float[] ld = Reflection.Get<float[]>(tile.Comp, "m_levelDelta");
			float[] sm = Reflection.Get<float[]>(tile.Comp, "m_smoothDelta");
			bool[] mp = Reflection.Get<bool[]>(tile.Comp, "m_modifiedPaint");
			Color[] pm = Reflection.Get<Color[]>(tile.Comp, "m_paintMask");
			// Copies back only the overlapping length, so a snapshot and a current array of
			// different sizes do not throw.
			Array.Copy(tile.ModifiedHeight, mh, Math.Min(mh.Length, tile.ModifiedHeight.Length));
			Array.Copy(tile.LevelDelta, ld, Math.Min(ld.Length, tile.LevelDelta.Length));
			Array.Copy(tile.SmoothDelta, sm, Math.Min(sm.Length, tile.SmoothDelta.Length));
			Array.Copy(tile.ModifiedPaint, mp, Math.Min(mp.Length, tile.ModifiedPaint.Length));
			Array.Copy(tile.PaintMask, pm, Math.Min(pm.Length, tile.PaintMask.Length));
			// Records the stored area as the last operation point and radius before saving,
			// matching how each edit path finishes.
			Reflection.Set(tile.Comp, "m_lastOpPoint", undo.Center);
			Reflection.Set(tile.Comp, "m_lastOpRadius", undo.Radius);
			Reflection.Method(typeof(TerrainComp), "Save", new[] { typeof(bool) }).Invoke(tile.Comp, new object[] { false });
			tile.Map.Poke(1, false);
			restored++;
		}
		if (ClutterSystem.instance) ClutterSystem.instance.ResetGrass(undo.Center, undo.Radius);
		string label = undo.Label;
		// Cleared after restoring so the same snapshot cannot be applied twice.
		undo = null;
		app.Report($"Undid last terrain op ({label}): restored {restored} tile(s).");
	}

	private Vector3 ResolveBrushCenter(Player player, string operation)
	{
		if (operation == "levelplayer")
		{
			// Level-to-player keeps the player's own height and takes only X and Z from the look
			// hit or the feet, so ground is flattened to where the player stands.
			Vector3 hit = BrushAtLook ? RequireLookHit(player) : player.transform.position;
			return new Vector3(hit.x, player.transform.position.y, hit.z);
		}
		return BrushAtLook || operation == "levellook" ? RequireLookHit(player) : player.transform.position;
	}
	private static Vector3 RequireLookHit(Player player)
	{
		// Rays start from the game camera when there is one, else the player's eye transform, else
		// the player's root transform.
		Transform view = GameCamera.instance ? GameCamera.instance.transform : player.m_eye ? player.m_eye : player.transform;
		int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
		// The ray is 250 m long and only hits the listed layers. Any other surface is passed
		// through, so a miss throws instead of returning a point.
		if (Physics.Raycast(view.position, view.forward, out RaycastHit hit, 250f, mask)) return hit.point;
		throw new InvalidOperationException("No surface under the crosshair within 250 m.");
	}
	/// <summary>
	/// Maps the operation name to a game settings object: level variants set levelling, raise and
	/// lower set raising with a negated delta for lower, smooth sets smoothing. Any other name
	/// leaves all three off.
	/// </summary>
	private TerrainOp.Settings ShapeSettings(string operation, float radius, float amount, Vector3 center) => new()
	{
		m_paintCleared = false, m_square = Square,
		m_level = operation is "level" or "levellook" or "levelplayer", m_levelRadius = radius, m_levelOffset = 0f,
		m_raise = operation is "raise" or "lower", m_raiseRadius = radius,
		m_raiseDelta = operation == "lower" ? -amount : amount, m_raisePower = Precision ? 2f : 0f,
		m_smooth = operation == "smooth", m_smoothRadius = radius, m_smoothPower = Precision ? 4f : 3f
	};
	private void ApplyPaint(TerrainComp compiler, Vector3 center, float radius)
	{
		TerrainModifier.PaintType paintType = PaintTypeFromMode(PaintMode);
		// Strength is kept within 0.1–1, so a setting of 0 still paints at 0.1.
		float strength = Mathf.Clamp(PaintStrength, 0.1f, 1f);
		TerrainOp.Settings s = new()
		{
			m_paintCleared = true,
			m_paintType = paintType,
			m_paintRadius = radius,
			m_paintStrength = strength,
			m_paintHeightCheck = false,
			m_square = Square,
			m_level = false,
			m_raise = false,
			m_smooth = false
		};
		DoOp(compiler, center, s);
	}

	private static TerrainModifier.PaintType PaintTypeFromMode(int mode)
	{
		// Clamping keeps any integer valid: 7 becomes 4 (ClearVegetation) and −1 becomes 0 (Dirt).
		switch (Mathf.Clamp(mode, 0, 4))
		{
			case 1: return TerrainModifier.PaintType.Cultivate;
			case 2: return TerrainModifier.PaintType.Paved;
			case 3: return TerrainModifier.PaintType.Reset;
			case 4: return TerrainModifier.PaintType.ClearVegetation;
			default: return TerrainModifier.PaintType.Dirt;
		}
	}

	internal static string PaintModeLabel(int mode)
	{
		// Mirrors PaintTypeFromMode case for case, so the label always matches the paint type
		// applied.
		switch (Mathf.Clamp(mode, 0, 4))
		{
			case 1: return "Cultivate";
			case 2: return "Paved";
			case 3: return "Grass / Vegetation (Reset)";
			case 4: return "Clear vegetation";
			default: return "Dirt";
		}
	}
	/// <summary>
	/// Invokes TerrainComp.DoOperation through reflection, passing zero as the second position
	/// argument.
	/// </summary>
	private static void DoOp(TerrainComp compiler, Vector3 center, TerrainOp.Settings settings) => Reflection.Method(typeof(TerrainComp), "DoOperation", new[] { typeof(Vector3), typeof(Vector3), typeof(TerrainOp.Settings) }).Invoke(compiler, new object[] { center, Vector3.zero, settings });

	/// <summary>
	/// Clones each array, so later edits to the live compiler leave the snapshot unchanged.
	/// Assigning to undo replaces any earlier stroke.
	/// </summary>
	private void CaptureUndo(List<(Heightmap map, TerrainComp comp)> owned, Vector3 center, float radius, string label)
	{
		TerrainUndoState state = new() { Center = center, Radius = radius, Label = label };
		foreach ((Heightmap map, TerrainComp comp) in owned)
		{
			state.Tiles.Add(new TerrainUndoState.Tile
			{
				Comp = comp,
				Map = map,
				ModifiedHeight = (bool[])Reflection.Get<bool[]>(comp, "m_modifiedHeight").Clone(),
				LevelDelta = (float[])Reflection.Get<float[]>(comp, "m_levelDelta").Clone(),
				SmoothDelta = (float[])Reflection.Get<float[]>(comp, "m_smoothDelta").Clone(),
				ModifiedPaint = (bool[])Reflection.Get<bool[]>(comp, "m_modifiedPaint").Clone(),
				PaintMask = (Color[])Reflection.Get<Color[]>(comp, "m_paintMask").Clone(),
			});
		}
		undo = state;
	}

	private sealed class TerrainUndoState
	{
		internal Vector3 Center;
		internal float Radius;
		internal string Label;
		internal readonly List<Tile> Tiles = new();
		internal sealed class Tile
		{
			internal TerrainComp Comp;
			internal Heightmap Map;
			internal bool[] ModifiedHeight;
			internal bool[] ModifiedPaint;
			internal float[] LevelDelta;
			internal float[] SmoothDelta;
			internal Color[] PaintMask;
		}
	}
	private void ResetCompiler(TerrainComp comp, Heightmap map, Vector3 center, float radius, bool heights, bool paint)
	{
		// Uses the same circle-or-square test as the modifier cleanup in Terrain, measured on X
		// and Z only.
		bool InBrush(Vector3 pos) => Square ? Mathf.Abs(pos.x - center.x) <= radius && Mathf.Abs(pos.z - center.z) <= radius : new Vector2(pos.x - center.x, pos.z - center.z).sqrMagnitude <= radius * radius;
		bool[] mh = Reflection.Get<bool[]>(comp, "m_modifiedHeight"); float[] ld = Reflection.Get<float[]>(comp, "m_levelDelta"), sm = Reflection.Get<float[]>(comp, "m_smoothDelta"); bool[] mp = Reflection.Get<bool[]>(comp, "m_modifiedPaint");
		// A tile of width w has (w + 1)² vertices, stored row by row, so vertex (x, y) is at index
		// y·(w + 1) + x.
		int vertices = map.m_width + 1;
		for (int y = 0; y < vertices; y++) for (int x = 0; x < vertices; x++)
		{
			int index = y * vertices + x;
			// Places vertex (x, y) in world space relative to the tile centre, half a tile width
			// to each side.
			Vector3 pos = map.transform.position + new Vector3((x - map.m_width / 2) * map.m_scale, 0f, (y - map.m_width / 2) * map.m_scale);
			// Inside the brush, heights lose their modified flag and both level and smooth offsets
			// drop to zero, returning those vertices to generated terrain.
			if (heights && InBrush(pos)) { mh[index] = false; ld[index] = 0f; sm[index] = 0f; }
			// Paint flags are tested at the mask's own world position and only while the index
			// fits the paint array.
			if (paint && index < mp.Length && InBrush(map.VertexMaskToWorld(x, y))) mp[index] = false;
		}
		Reflection.Set(comp, "m_lastOpPoint", center); Reflection.Set(comp, "m_lastOpRadius", radius);
		Reflection.Method(typeof(TerrainComp), "Save", new[] { typeof(bool) }).Invoke(comp, new object[] { false }); map.Poke(1, false);
		if (ClutterSystem.instance) ClutterSystem.instance.ResetGrass(center, radius);
	}
	/// <summary>
	/// Axis-aligned XZ footprint with the height to level to and the width of the blend ring around
	/// it.
	/// </summary>
	internal struct TerrainPad { public float MinX, MaxX, MinZ, MaxZ, TargetY, Feather; }
	internal void RememberPad(TerrainPad pad) { LastPad = pad; HasPad = true; }
	/// <summary>
	/// An empty or null list clears both LastPerPiece and HasPad, so a later single-pad level will
	/// throw until RememberPad is called.
	/// </summary>
	internal void RememberSupports(List<TerrainPad> pads) { lastSupports = pads; LastPerPiece = pads != null && pads.Count > 0; HasPad = LastPerPiece; }
	internal void ClearSupports() { lastSupports = null; LastPerPiece = false; }
	internal void LevelLastPaste(bool feather)
	{
		if (LastPerPiece && lastSupports != null && lastSupports.Count > 0)
		{
			float f = feather ? Mathf.Clamp(Release250.PasteFeather, 0f, 12f) : 0f;
			List<TerrainPad> pads = new(lastSupports.Count);
			for (int i = 0; i < lastSupports.Count; i++)
			{
				TerrainPad p = lastSupports[i];
				// TerrainPad is a struct, so this changes a copy and the remembered supports keep
				// their original feather.
				p.Feather = f;
				pads.Add(p);
			}
			ApplySupports(pads);
			return;
		}
		if (!HasPad) throw new InvalidOperationException("No paste footprint yet. Confirm a paste first.");
		TerrainPad pad = LastPad;
		pad.Feather = feather ? Mathf.Clamp(Release250.PasteFeather, 0f, 12f) : 0f;
		ApplyPad(pad);
		app.Report(feather ? $"Feathered last paste pad ({pad.Feather:0.#} m edge)." : "Leveled last paste pad.");
	}
	internal void ApplyPad(TerrainPad pad)
	{
		app.RequireWorld(); float feather = Mathf.Clamp(pad.Feather, 0f, 12f);
		Vector3 center = new((pad.MinX + pad.MaxX) * .5f, pad.TargetY, (pad.MinZ + pad.MaxZ) * .5f);
		// Uses half the longer side plus feather plus a 4 m margin. A 10 × 6 m pad with a 2 m
		// feather searches 5 + 2 + 4 = 11 m.
		float footprintRadius = Mathf.Max(pad.MaxX - pad.MinX, pad.MaxZ - pad.MinZ) * .5f + feather + 4f;
		List<Heightmap> found = new(); Heightmap.FindHeightmap(center, footprintRadius, found);
		if (found.Count == 0) throw new InvalidOperationException("No loaded terrain under the paste.");
		List<(Heightmap map, TerrainComp comp)> owned = new();
		foreach (Heightmap map in found) if (map.GetAndCreateTerrainCompiler() is TerrainComp comp && Own(comp.gameObject)) owned.Add((map, comp));
		if (owned.Count == 0) throw new InvalidOperationException("Could not claim ownership of terrain compilers in range (host/loaded tiles only).");
		CaptureUndo(owned, center, footprintRadius, feather > 0.01f ? "paste-feather" : "paste-level");
		foreach ((Heightmap map, TerrainComp comp) in owned) BlendPad(comp, map, pad, feather, center, footprintRadius);
		if (ClutterSystem.instance) ClutterSystem.instance.ResetGrass(center, footprintRadius);
	}
	internal void ApplySupports(List<TerrainPad> pads)
	{
		app.RequireWorld();
		if (pads == null || pads.Count == 0) throw new InvalidOperationException("No piece footprints to level.");
		// Builds the bounding box of all pads and the widest feather to size a single tile search
		// covering every piece.
		float bx0 = float.MaxValue, bx1 = float.MinValue, bz0 = float.MaxValue, bz1 = float.MinValue, maxFeather = 0f;
		for (int i = 0; i < pads.Count; i++)
		{
			TerrainPad pad = pads[i];
			if (pad.MinX < bx0) bx0 = pad.MinX;
			if (pad.MaxX > bx1) bx1 = pad.MaxX;
			if (pad.MinZ < bz0) bz0 = pad.MinZ;
			if (pad.MaxZ > bz1) bz1 = pad.MaxZ;
			if (pad.Feather > maxFeather) maxFeather = pad.Feather;
		}
		Vector3 center = new((bx0 + bx1) * .5f, 0f, (bz0 + bz1) * .5f);
		float footprintRadius = Mathf.Max(bx1 - bx0, bz1 - bz0) * .5f + maxFeather + 4f;
		List<Heightmap> found = new(); Heightmap.FindHeightmap(center, footprintRadius, found);
		if (found.Count == 0) throw new InvalidOperationException("No loaded terrain under the paste.");
		List<(Heightmap map, TerrainComp comp)> owned = new();
		foreach (Heightmap map in found) if (map.GetAndCreateTerrainCompiler() is TerrainComp comp && Own(comp.gameObject)) owned.Add((map, comp));
		if (owned.Count == 0) throw new InvalidOperationException("Could not claim ownership of terrain compilers in range (host/loaded tiles only).");
		// Buckets pads into 4 m cells over their feathered bounds, so each vertex checks only the
		// pads near it. A pad spanning X 3–9 with a 2 m feather covers X cells floor(1/4) = 0 to
		// floor(11/4) = 2.
		Dictionary<long, List<int>> grid = new();
		for (int p = 0; p < pads.Count; p++)
		{
			TerrainPad pad = pads[p];
			int x0 = Mathf.FloorToInt((pad.MinX - pad.Feather) / 4f);
			int x1 = Mathf.FloorToInt((pad.MaxX + pad.Feather) / 4f);
			int z0 = Mathf.FloorToInt((pad.MinZ - pad.Feather) / 4f);
			int z1 = Mathf.FloorToInt((pad.MaxZ + pad.Feather) / 4f);
			for (int cx = x0; cx <= x1; cx++)
				for (int cz = z0; cz <= z1; cz++)
				{
					// The X cell goes in the high 32 bits and the Z cell, cast to uint, in the low
					// 32, so a negative Z such as −1 does not sign-extend over the X half.
					long key = ((long)cx << 32) | (uint)cz;
					if (!grid.TryGetValue(key, out List<int> list)) { list = new List<int>(); grid[key] = list; }
					list.Add(p);
				}
		}
		CaptureUndo(owned, center, footprintRadius, "paste-pieces");
		foreach ((Heightmap map, TerrainComp comp) in owned) BlendSupports(comp, map, pads, grid);
		if (ClutterSystem.instance) ClutterSystem.instance.ResetGrass(center, footprintRadius);
		app.Report($"Leveled ground under {pads.Count} pieces.");
	}
	private static void BlendSupports(TerrainComp comp, Heightmap map, List<TerrainPad> pads, Dictionary<long, List<int>> grid)
	{
		bool[] mh = Reflection.Get<bool[]>(comp, "m_modifiedHeight"); float[] ld = Reflection.Get<float[]>(comp, "m_levelDelta"), sm = Reflection.Get<float[]>(comp, "m_smoothDelta");
		int vertices = map.m_width + 1;
		for (int y = 0; y < vertices; y++) for (int x = 0; x < vertices; x++)
		{
			int index = y * vertices + x;
			// Vertices beyond any of the array lengths are skipped rather than read.
			if (index >= ld.Length || index >= sm.Length || index >= mh.Length) continue;
			Vector3 pos = map.transform.position + new Vector3((x - map.m_width / 2f) * map.m_scale, 0f, (y - map.m_width / 2f) * map.m_scale);
			int cx = Mathf.FloorToInt(pos.x / 4f);
			int cz = Mathf.FloorToInt(pos.z / 4f);
			long key = ((long)cx << 32) | (uint)cz;
			// Vertices whose cell lists no pad are left untouched.
			if (!grid.TryGetValue(key, out List<int> list)) continue;
			bool inFootprint = false;
			float inFootprintY = 0f, bestOutside = float.MaxValue, bestOutsideY = 0f, bestOutsideFeather = 1f;
			for (int li = 0; li < list.Count; li++)
			{
				TerrainPad pad = pads[list[li]];
				float outside = OutsideAabb(pos.x, pos.z, pad.MinX, pad.MaxX, pad.MinZ, pad.MaxZ);
				// Inside several footprints the vertex takes the lowest TargetY. Outside all of
				// them it follows the nearest pad whose feather ring reaches it, with a feather of
				// at least 0.05 to avoid dividing by zero.
				if (outside <= 0.001f) { if (!inFootprint || pad.TargetY < inFootprintY) inFootprintY = pad.TargetY; inFootprint = true; }
				else if (!inFootprint && outside <= pad.Feather + 0.001f && outside < bestOutside) { bestOutside = outside; bestOutsideY = pad.TargetY; bestOutsideFeather = Mathf.Max(0.05f, pad.Feather); }
			}
			float original = map.GetHeight(x, y) + map.transform.position.y;
			float target;
			if (inFootprint) target = inFootprintY;
			else
			{
				// Neither inside a footprint nor inside any feather ring, so this vertex is not
				// changed.
				if (!(bestOutside < float.MaxValue)) continue;
				// SmoothStep eases from the pad height at the edge to the original height at the
				// ring's end. Halfway through a 4 m ring, 2/4 gives 0.5, so the target lies
				// midway.
				target = Mathf.Lerp(bestOutsideY, original, Mathf.SmoothStep(0f, 1f, bestOutside / bestOutsideFeather));
			}
			// Changes larger than the ±8 m level offset range are skipped rather than applied
			// partially.
			if (Mathf.Abs(target - original) > 8.05f) continue;
			// The vertex's smooth offset is moved into its level offset and cleared, and the level
			// offset is then clamped to ±8 m.
			float delta = target - original + sm[index];
			sm[index] = 0f;
			ld[index] = Mathf.Clamp(ld[index] + delta, -8f, 8f);
			mh[index] = true;
		}
		// Marks the whole tile as the last operation area, since supports can touch any part of
		// it.
		Reflection.Set(comp, "m_lastOpPoint", map.transform.position); Reflection.Set(comp, "m_lastOpRadius", map.m_width * map.m_scale);
		Reflection.Method(typeof(TerrainComp), "Save", new[] { typeof(bool) }).Invoke(comp, new object[] { false }); map.Poke(1, false);
	}
	private void BlendPad(TerrainComp comp, Heightmap map, TerrainPad pad, float feather, Vector3 center, float radius)
	{
		bool[] mh = Reflection.Get<bool[]>(comp, "m_modifiedHeight"); float[] ld = Reflection.Get<float[]>(comp, "m_levelDelta"), sm = Reflection.Get<float[]>(comp, "m_smoothDelta");
		int vertices = map.m_width + 1;
		for (int y = 0; y < vertices; y++) for (int x = 0; x < vertices; x++)
		{
			int index = y * vertices + x;
			if (index >= ld.Length || index >= sm.Length || index >= mh.Length) continue;
			Vector3 pos = map.transform.position + new Vector3((x - map.m_width / 2f) * map.m_scale, 0f, (y - map.m_width / 2f) * map.m_scale);
			float outside = OutsideAabb(pos.x, pos.z, pad.MinX, pad.MaxX, pad.MinZ, pad.MaxZ);
			// Vertices farther than the feather ring from the pad are left alone; with no feather
			// only the footprint itself is levelled.
			if (outside > feather + 0.001f) continue;
			float original = map.GetHeight(x, y) + map.transform.position.y;
			// Strength 0 inside the footprint or with no feather gives the pad height exactly; it
			// rises to 1 at the ring's outer edge, where the original height is kept.
			float strength = feather <= 0.001f || outside <= 0f ? 0f : Mathf.SmoothStep(0f, 1f, outside / feather);
			float target = Mathf.Lerp(pad.TargetY, original, strength);
			float delta = target - original + sm[index];
			sm[index] = 0f;
			ld[index] = Mathf.Clamp(ld[index] + delta, -8f, 8f);
			mh[index] = true;
		}
		Reflection.Set(comp, "m_lastOpPoint", center); Reflection.Set(comp, "m_lastOpRadius", radius);
		Reflection.Method(typeof(TerrainComp), "Save", new[] { typeof(bool) }).Invoke(comp, new object[] { false }); map.Poke(1, false);
	}
	private void BlendBrush(TerrainComp comp, Heightmap map, Vector3 center, float radius, float feather, string operation, float amount)
	{
		bool[] mh = Reflection.Get<bool[]>(comp, "m_modifiedHeight");
		float[] ld = Reflection.Get<float[]>(comp, "m_levelDelta"), sm = Reflection.Get<float[]>(comp, "m_smoothDelta");
		// Returns without changes when any of the reflected arrays is missing.
		if (mh == null || ld == null || sm == null) return;
		bool fillHoles = operation == "fillholes";
		bool heightOp = operation is "raise" or "lower" || fillHoles;
		float lift = operation == "lower" ? -amount : amount;
		int vertices = map.m_width + 1;
		for (int y = 0; y < vertices; y++) for (int x = 0; x < vertices; x++)
		{
			int index = y * vertices + x;
			if (index >= ld.Length || index >= sm.Length || index >= mh.Length) continue;
			Vector3 pos = map.transform.position + new Vector3((x - map.m_width / 2f) * map.m_scale, 0f, (y - map.m_width / 2f) * map.m_scale);
			float outside = OutsideBrush(pos, center, radius);
			if (outside > feather + 0.001f) continue;
			float original = map.GetHeight(x, y) + map.transform.position.y;
			float strength = outside <= 0f ? 0f : Mathf.SmoothStep(0f, 1f, outside / Mathf.Max(0.05f, feather));
			float target;
			// Level operations target the brush centre's height. Raise and lower add the signed
			// amount to each vertex.
			if (!heightOp) target = center.y;
			else if (fillHoles)
			{
				// Fill-holes skips vertices already within 2 cm of the centre height and lifts
				// lower ones by at most amount, never above the centre height.
				if (original >= center.y - 0.02f) continue;
				target = Mathf.Min(center.y, original + amount);
			}
			else target = original + lift;
			// Blends from the full change inside the brush to none at the feather edge. With
			// feather 6, a vertex 3 m outside gets SmoothStep(0.5) = 0.5 of the change.
			float desired = Mathf.Lerp(target, original, strength);
			if (Mathf.Abs(desired - original) > 8.05f) continue;
			float delta = desired - original + sm[index];
			sm[index] = 0f;
			ld[index] = Mathf.Clamp(ld[index] + delta, -8f, 8f);
			mh[index] = true;
		}
		// The recorded radius includes the feather, matching the area that may have changed.
		Reflection.Set(comp, "m_lastOpPoint", center); Reflection.Set(comp, "m_lastOpRadius", radius + feather);
		Reflection.Method(typeof(TerrainComp), "Save", new[] { typeof(bool) }).Invoke(comp, new object[] { false }); map.Poke(1, false);
	}
	private float OutsideBrush(Vector3 pos, Vector3 center, float radius)
	{
		// For a square brush the distance is measured from the square's edge, so corners of the
		// feather ring are rounded rather than square.
		if (Square) return OutsideAabb(pos.x, pos.z, center.x - radius, center.x + radius, center.z - radius, center.z + radius);
		float dx = pos.x - center.x, dz = pos.z - center.z;
		// Returns 0 inside the circle and the distance past its rim outside it.
		return Mathf.Max(0f, Mathf.Sqrt(dx * dx + dz * dz) - radius);
	}
	private static float OutsideAabb(float x, float z, float minX, float maxX, float minZ, float maxZ)
	{
		// Returns 0 inside the box, otherwise the distance to the nearest edge or corner. Point
		// (12, 0) against X 0–10, Z −5–5 gives dx 2, dz 0, so 2.
		float dx = x < minX ? minX - x : x > maxX ? x - maxX : 0f;
		float dz = z < minZ ? minZ - z : z > maxZ ? z - maxZ : 0f;
		return Mathf.Sqrt(dx * dx + dz * dz);
	}
	/// <summary>
	/// Returns only the map pins flagged to be saved, and an empty list when no minimap exists.
	/// </summary>
	internal List<Minimap.PinData> Pins() => Minimap.instance ? Reflection.Get<List<Minimap.PinData>>(Minimap.instance, "m_pins").Where(p => p.m_save).ToList() : new List<Minimap.PinData>();
}
