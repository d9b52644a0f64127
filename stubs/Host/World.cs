// Stand-in for the game and its mod loader (console host): builds the small, deterministic world from the game's stand-ins and prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Skill = Skills.SkillType;
using ItemType = ItemDrop.ItemData.ItemType;

namespace Host;

/// <summary>
/// A 128 m square of ground (four 64 m heightmap tiles, a hill to the north-west, a lake to
/// the south-east whose floor lies 5 m under the water level) around the spawn point at the
/// origin; the game's managers; ObjectDB and ZNetScene prefabs; and the objects placed near
/// the spawn. Placed objects can be looked up by a short name in <see cref="Named"/>.
/// </summary>
public sealed class World
{
    public const string WorldName = "HostWorld";
    public const float WaterLevel = 30f;
    public const long LocalPlayerId = 1001, RemotePlayerId = 2002, RemotePeer = 2;
    /// <summary>World clock at start: day 2, a little after 8 in the morning, clear weather.</summary>
    public const double StartTime = 1200 + 0.35 * 1200;

    public Player LocalPlayer { get; private set; }
    public Player RemotePlayer { get; private set; }
    /// <summary>Every prefab made, by name (ZNetScene's and the locations).</summary>
    public readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
    /// <summary>The placed objects by a short name: Chest, Workbench, Forge, Smelter, Boar1...</summary>
    public readonly Dictionary<string, GameObject> Named = new Dictionary<string, GameObject>();

    readonly Dictionary<string, ItemDrop> items = new Dictionary<string, ItemDrop>();
    ZNetScene scene;
    ObjectDB db;
    Texture2D icons;

    /// <summary>The ground height the tiles are built from.</summary>
    public static float Height(float x, float z)
    {
        float h = 32f + 6f * Mathf.Exp(-((x + 30f) * (x + 30f) + (z - 25f) * (z - 25f)) / 288f);
        float t = Mathf.Clamp01((20f - Mathf.Sqrt((x - 38f) * (x - 38f) + (z + 30f) * (z + 30f))) / 8f);
        return h - 7f * t * t * (3f - 2f * t);
    }

    public static Vector3 Ground(float x, float z) => new Vector3(x, ZoneSystem.instance ? ZoneSystem.instance.GetGroundHeight(new Vector3(x, 0f, z)) : Height(x, z), z);

    public void Build()
    {
        Managers();
        Terrain();
        Items();
        Pieces();
        Nature();
        Creatures();
        PlayerPrefab();
        Populate();
    }

    static string Token(string key, string text)
    {
        Localization.instance.AddWord(key, text);
        return "$" + key;
    }

    static T Manager<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    void Managers()
    {
        var net = Manager<ZNet>("_ZNet");
        net.m_worldName = WorldName;
        net.m_netTime = StartTime;
        scene = Manager<ZNetScene>("_ZNetScene");
        Manager<ZoneSystem>("_ZoneSystem").m_waterLevel = WaterLevel;
        db = Manager<ObjectDB>("_ObjectDB");
        Manager<Game>("_Game");
        Manager<Minimap>("_Minimap");
        Manager<Hud>("Hud");
        Manager<MessageHud>("MessageHud");
        Manager<InventoryGui>("InventoryGui");
        Manager<ClutterSystem>("_ClutterSystem");
        // The font assets the game has loaded; TextMesh Pro's own is the default.
        foreach (string font in new[] { "LiberationSans SDF", "Valheim-AveriaSansLibre", "Valheim-Norse" })
        {
            var asset = new TMP_FontAsset { name = font };
            if (!TMP_Settings.defaultFontAsset) EngineDriver.SetDefaultFontAsset(asset);
        }
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.AddComponent<GameCamera>();
        var events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<StandaloneInputModule>();

        var env = Manager<EnvMan>("_EnvMan");
        foreach (var (name, wet, weight) in new[] { ("Clear", false, 4f), ("Misty", false, 1f), ("Rain", true, 1f), ("ThunderStorm", true, 0.5f), ("Snow", false, 0f), ("Eikthyr", true, 0f) })
            env.m_environments.Add(new EnvSetup { m_name = name, m_isWet = wet, m_weight = weight, m_default = weight > 0f });
        var raids = Manager<RandEventSystem>("_RandEventSystem");
        foreach (var (name, sky, text) in new[] { ("army_eikthyr", "Eikthyr", "The ground is shaking"), ("foresttrolls", "", "The forest is moving..."), ("skeletons", "", "Skeleton surprise!") })
            raids.m_events.Add(new RandomEvent { m_name = name, m_forceEnvironment = sky, m_duration = 120f,
                m_startMessage = Token("event_" + name, text), m_endMessage = Token("event_end", "The raid is over") });
        foreach (var (key, text) in new[] { ("msg_nomore", "You can't eat more"), ("msg_full", "You are full"), ("msg_powernotready", "Power not ready"),
            ("msg_cantremovenow", "Can't remove that now"), ("msg_invalidplacement", "Invalid placement"), ("msg_missingrequirement", "Missing requirements"),
            ("msg_staminarequired", "Not enough stamina"), ("msg_eitrrequired", "Not enough eitr"), ("msg_outof", "Out of"), ("inventory_full", "Inventory full"),
            ("hud_death", "Death"), ("msg_noteleport", "You can't teleport with that"), ("msg_stationneedroof", "The station needs a roof"), ("ammo_arrows", "arrows"), ("location_start", "Start temple"),
            ("msg_doesnotneedrepair", "Doesn't need repair"), ("msg_door_needkey", "You need") })
            Token(key, text);
    }

    void Terrain()
    {
        foreach (float cx in new[] { -32f, 32f })
            foreach (float cz in new[] { -32f, 32f })
            {
                var go = new GameObject("Heightmap");
                go.SetActive(false);
                go.transform.position = new Vector3(cx, 0f, cz);
                var map = go.AddComponent<Heightmap>();
                map.m_width = 64;
                map.m_scale = 1f;
                map.m_heights = new float[65 * 65];
                for (int i = 0; i < map.m_heights.Length; i++) map.m_heights[i] = Height(cx + i % 65 - 32f, cz + i / 65 - 32f);
                go.SetActive(true);
            }
        Prefab("_TerrainCompiler").AddComponent<TerrainComp>();
        var op = Prefab("cultivate").AddComponent<TerrainOp>();
        op.m_settings.m_paintType = TerrainModifier.PaintType.Cultivate;
    }

    /// <summary>A prefab asset, networked (ZNetView) unless net is false, listed in ZNetScene unless register is false.</summary>
    GameObject Prefab(string name, string layer = null, bool net = true, bool register = true)
    {
        var go = EngineDriver.Prefab(name);
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        if (net) go.AddComponent<ZNetView>();
        if (register) scene.m_prefabs.Add(go);
        return Prefabs[name] = go;
    }

    static void Box(GameObject go, float x, float y, float z)
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(x, y, z);
        box.center = new Vector3(0f, y / 2f, 0f);
    }

    static void Capsule(GameObject go, float radius, float height)
    {
        var c = go.AddComponent<CapsuleCollider>();
        c.radius = radius;
        c.height = height;
        c.center = new Vector3(0f, height / 2f, 0f);
    }

    static Transform Child(Transform parent, string name, float x, float y, float z)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = new Vector3(x, y, z);
        return t;
    }

    ItemDrop.ItemData.SharedData Item(string name, string text, ItemType type, int stack = 1, float weight = 1f)
    {
        var go = Prefab(name, "item");
        Box(go, 0.4f, 0.3f, 0.4f);
        var drop = go.AddComponent<ItemDrop>();
        var s = drop.m_itemData.m_shared;
        s.m_name = Token("item_" + name.ToLowerInvariant(), text);
        s.m_itemType = type;
        s.m_maxStackSize = stack;
        s.m_weight = weight;
        var icon = Sprite.Create(icons, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
        icon.name = name;
        s.m_icons = new[] { icon };
        items[name] = drop;
        db.m_items.Add(go);
        return s;
    }

    /// <summary>A weapon, tool or armour piece with durability; weapons swing 2.2 m for 10 stamina.</summary>
    ItemDrop.ItemData.SharedData Gear(string name, string text, ItemType type, Skill skill, float durability, bool weapon = true)
    {
        var s = Item(name, text, type, 1, 2f);
        s.m_skillType = skill;
        s.m_useDurability = true;
        s.m_maxDurability = items[name].m_itemData.m_durability = durability;
        s.m_maxQuality = 4;
        s.m_attack = weapon ? new Attack { m_attackRange = 2.2f, m_attackStamina = 10f } : null;
        return s;
    }

    StatusEffect Effect(string name, string text, float ttl, float health = 1f, float stamina = 1f, float cooldown = 0f)
    {
        var se = ScriptableObject.CreateInstance<StatusEffect>();
        se.name = name;
        se.m_name = Token("se_" + name.ToLowerInvariant(), text);
        se.m_ttl = ttl;
        se.m_healthRegenMultiplier = health;
        se.m_staminaRegenMultiplier = stamina;
        se.m_cooldown = cooldown;
        db.m_StatusEffects.Add(se);
        return se;
    }

    void Items()
    {
        icons = new Texture2D(32, 32) { name = "item_icons" };
        Effect("Rested", "Rested", 600f, 1.5f, 1.5f);
        Effect("Wet", "Wet", 60f, 1f, 0.85f);
        Effect("Cold", "Cold", 60f, 0.5f, 0.75f);
        Effect("Poison", "Poisoned", 20f, 0f);
        Effect("Burning", "Burning", 8f, 0f);
        var tasty = Effect("Potion_tasty", "Tasty mead", 600f, 1f, 1.5f);
        Effect("GP_Eikthyr", "Eikthyr", 300f, 1f, 1.2f, 1200f);
        Effect("GP_TheElder", "The Elder", 300f, 1.2f, 1f, 1200f);

        var arrow = Prefab("bow_projectile");
        arrow.AddComponent<Projectile>();
        Gear("SwordBronze", "Bronze sword", ItemType.OneHandedWeapon, Skill.Swords, 200f).m_damages.m_slash = 35f;
        Gear("Club", "Club", ItemType.OneHandedWeapon, Skill.Clubs, 100f).m_damages.m_blunt = 12f;
        var axe = Gear("AxeFlint", "Flint axe", ItemType.OneHandedWeapon, Skill.Axes, 100f);
        axe.m_damages.m_slash = 15f;
        axe.m_damages.m_chop = 25f;
        var pick = Gear("PickaxeAntler", "Antler pickaxe", ItemType.TwoHandedWeapon, Skill.Pickaxes, 100f);
        pick.m_damages.m_pickaxe = 20f;
        pick.m_damages.m_blunt = 5f;
        var bow = Gear("Bow", "Crude bow", ItemType.Bow, Skill.Bows, 100f);
        bow.m_damages.m_pierce = 22f;
        bow.m_ammoType = "$ammo_arrows";
        bow.m_attack = new Attack { m_attackType = Attack.AttackType.Projectile, m_bowDraw = true, m_drawDurationMin = 0.8f, m_attackStamina = 8f,
            m_projectileVel = 60f, m_projectileVelMin = 2f, m_attackProjectile = arrow };
        var arrows = Item("ArrowWood", "Wood arrow", ItemType.Ammo, 100, 0.1f);
        arrows.m_ammoType = "$ammo_arrows";
        arrows.m_damages.m_pierce = 22f;
        arrows.m_attack = new Attack { m_attackProjectile = arrow };
        Gear("ShieldWood", "Wood shield", ItemType.Shield, Skill.Blocking, 150f, false).m_blockPower = 10f;
        Gear("HelmetLeather", "Leather helmet", ItemType.Helmet, Skill.None, 200f, false).m_armor = 2f;
        Gear("CapeDeerHide", "Deer hide cape", ItemType.Shoulder, Skill.None, 200f, false).m_armor = 1f;
        Gear("BeltStrength", "Megingjord", ItemType.Utility, Skill.None, 100f, false);
        foreach (var (name, text, stack, weight) in new[] { ("Wood", "Wood", 50, 2f), ("Stone", "Stone", 50, 2f), ("Resin", "Resin", 50, 0.3f),
            ("Flint", "Flint", 50, 1f), ("CopperOre", "Copper ore", 30, 10f), ("TinOre", "Tin ore", 30, 10f), ("Copper", "Copper", 30, 10f),
            ("Tin", "Tin", 30, 10f), ("Bronze", "Bronze", 30, 10f), ("Coal", "Coal", 50, 2f), ("LeatherScraps", "Leather scraps", 50, 0.5f),
            ("TrollHide", "Troll hide", 50, 2f), ("NeckTail", "Neck tail", 20, 0.5f), ("RawMeat", "Boar meat", 20, 1f),
            ("MeadBaseTasty", "Mead base: Tasty", 10, 1f), ("CarrotSeeds", "Carrot seeds", 100, 0.1f), ("BeechSeeds", "Beech seeds", 100, 0.1f) })
            Item(name, text, ItemType.Material, stack, weight);
        foreach (string metal in new[] { "CopperOre", "TinOre", "Copper", "Tin", "Bronze" }) items[metal].m_itemData.m_shared.m_teleportable = false;
        Item("TrophyBoar", "Boar trophy", ItemType.Trophy, 20, 2f);
        Item("CryptKey", "Crypt key", ItemType.Misc);
        foreach (var (name, text, health, stamina, burn) in new[] { ("Honey", "Honey", 8f, 35f, 900f), ("Raspberry", "Raspberries", 7f, 20f, 600f),
            ("CookedMeat", "Cooked boar meat", 30f, 10f, 1200f), ("Carrot", "Carrot", 10f, 32f, 900f) })
        {
            var s = Item(name, text, ItemType.Consumable, 50, 0.5f);
            s.m_food = health;
            s.m_foodStamina = stamina;
            s.m_foodBurnTime = burn;
        }
        Item("MeadTasty", "Tasty mead", ItemType.Consumable, 10, 1f).m_consumeStatusEffect = tasty;
    }

    Piece.Requirement[] Cost((string item, int amount)[] cost) =>
        cost.Select(c => new Piece.Requirement { m_resItem = items[c.item], m_amount = c.amount, m_amountPerLevel = c.amount }).ToArray();

    /// <summary>A building piece (with WearNTear when health is given; wooden ones wear while wet) and its component T.</summary>
    T Build<T>(string name, string text, Piece.PieceCategory category, Vector3 size, CraftingStation station, float health, params (string, int)[] cost) where T : Component
    {
        var go = Prefab(name, "piece");
        Box(go, size.x, size.y, size.z);
        var piece = go.AddComponent<Piece>();
        piece.m_name = Token(name.StartsWith("piece_") ? name : "piece_" + name.ToLowerInvariant(), text);
        piece.m_category = category;
        piece.m_craftingStation = station;
        piece.m_resources = Cost(cost);
        if (health > 0f)
        {
            var wear = go.AddComponent<WearNTear>();
            wear.m_health = health;
            wear.m_noRoofWear = !name.StartsWith("wood_");
        }
        return typeof(T) == typeof(Piece) ? (T)(Component)piece : go.AddComponent<T>();
    }

    CraftingStation Station(string name, string text, CraftingStation needs, float health, bool upgrader, params (string, int)[] cost)
    {
        var station = Build<CraftingStation>(name, text, Piece.PieceCategory.Crafting, new Vector3(1.5f, 1.2f, 1f), needs, health, cost);
        station.m_name = station.GetComponent<Piece>().m_name;
        station.m_craftRequireRoof = !upgrader;
        station.m_upgrader = upgrader;
        return station;
    }

    void Recipe(string item, int amount, CraftingStation station, params (string, int)[] cost)
    {
        var r = ScriptableObject.CreateInstance<Recipe>();
        r.name = "Recipe_" + item;
        r.m_item = items[item];
        r.m_amount = amount;
        r.m_craftingStation = station;
        r.m_resources = Cost(cost);
        db.m_recipes.Add(r);
    }

    /// <summary>A build tool: the item and its PieceTable of those ZNetScene prefabs.</summary>
    void Tool(string name, string text, params string[] pieces)
    {
        var table = EngineDriver.Prefab("_" + name + "PieceTable").AddComponent<PieceTable>();
        table.m_pieces.AddRange(pieces.Select(p => Prefabs[p]));
        table.m_categories.AddRange(table.m_pieces.Select(p => p.GetComponent<Piece>().m_category).Distinct());
        table.m_categoryLabels.AddRange(table.m_categories.Select(c => c.ToString()));
        var s = Item(name, text, ItemType.Tool, 1, 2f);
        s.m_buildPieces = table;
        s.m_skillType = Skill.None;
        s.m_attack = new Attack { m_attackType = Attack.AttackType.None, m_attackStamina = 0f };
    }

    void Pieces()
    {
        const Piece.PieceCategory build = Piece.PieceCategory.Building, craft = Piece.PieceCategory.Crafting;
        var workbench = Station("piece_workbench", "Workbench", null, 400f, false, ("Wood", 10));
        var forge = Station("forge", "Forge", workbench, 1000f, false, ("Stone", 4), ("Coal", 4), ("Wood", 10), ("Copper", 6));
        var upgrader = Station("piece_upgradestation", "Forge of Potential", null, 0f, true);
        Build<Piece>("wood_floor", "Wood floor", build, new Vector3(4f, 0.2f, 4f), workbench, 400f, ("Wood", 2));
        Build<Piece>("wood_wall", "Wood wall", build, new Vector3(4f, 3f, 0.2f), workbench, 400f, ("Wood", 2));
        Build<Piece>("wood_roof", "Wood roof", build, new Vector3(4f, 0.2f, 4f), workbench, 400f, ("Wood", 2));
        Build<Piece>("stone_floor", "Stone floor", build, new Vector3(2f, 0.5f, 2f), workbench, 1500f, ("Stone", 6));
        Build<Piece>("stone_wall", "Stone wall", build, new Vector3(2f, 2f, 0.5f), workbench, 1500f, ("Stone", 8));

        var smelter = Build<Smelter>("smelter", "Smelter", craft, new Vector3(1.5f, 2f, 1.5f), workbench, 1500f, ("Stone", 20), ("Coal", 5));
        smelter.m_fuelItem = items["Coal"];
        smelter.m_fuelPerProduct = 1;
        smelter.m_secPerProduct = 10f;
        smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = items["CopperOre"], m_to = items["Copper"] });
        smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = items["TinOre"], m_to = items["Tin"] });
        var fermenter = Build<Fermenter>("fermenter", "Fermenter", craft, new Vector3(1.2f, 1.5f, 1.2f), forge, 800f, ("Wood", 30), ("Bronze", 5));
        fermenter.m_fermentationDuration = 30f;
        fermenter.m_conversion.Add(new Fermenter.ItemConversion { m_from = items["MeadBaseTasty"], m_to = items["MeadTasty"], m_producedItems = 6 });
        var cook = Build<CookingStation>("piece_cookingstation", "Cooking station", craft, new Vector3(1.5f, 0.3f, 0.3f), null, 100f, ("Wood", 2));
        cook.m_overCookedItem = items["Coal"];
        cook.m_conversion.Add(new CookingStation.ItemConversion { m_from = items["RawMeat"], m_to = items["CookedMeat"], m_cookTime = 15f });
        var fire = Build<Fireplace>("fire_pit", "Campfire", Piece.PieceCategory.Misc, new Vector3(1.2f, 0.3f, 1.2f), null, 200f, ("Stone", 5), ("Wood", 2));
        fire.m_fuelItem = items["Wood"];
        var chest = Build<Container>("piece_chest_wood", "Chest", Piece.PieceCategory.Furniture, new Vector3(1.2f, 0.8f, 0.8f), workbench, 200f, ("Wood", 10));
        chest.m_name = "$piece_chest_wood";
        chest.m_width = 5;
        Build<TeleportWorld>("portal_wood", "Portal", Piece.PieceCategory.Misc, new Vector3(2f, 3f, 0.4f), workbench, 500f, ("Wood", 20)).m_tag = "home";

        var repair = Prefab("piece_repair", net: false, register: false).AddComponent<Piece>();
        repair.m_name = Token("piece_repair", "Repair");
        repair.m_repairPiece = true;
        Tool("Hammer", "Hammer", "piece_workbench", "forge", "wood_floor", "wood_wall", "wood_roof", "stone_floor", "stone_wall",
            "smelter", "fermenter", "piece_cookingstation", "fire_pit", "piece_chest_wood", "piece_repair");
        Recipe("Hammer", 1, null, ("Wood", 3), ("Stone", 2));
        Recipe("Club", 1, workbench, ("Wood", 6));
        Recipe("ArrowWood", 20, workbench, ("Wood", 8), ("Flint", 2));
        Recipe("Bronze", 1, forge, ("Copper", 2), ("Tin", 1));
        Recipe("SwordBronze", 1, forge, ("Bronze", 8), ("Wood", 2), ("LeatherScraps", 2));
        // Resin is the Forge of Potential's upgrader resource: an upgrade seldom takes and often breaks the item.
        var resin = items["Resin"].m_itemData.m_shared;
        resin.m_upgradeChance = 0.05f;
        resin.m_breakChance = 0.25f;
        Recipe("SwordBronze", 1, upgrader, ("Resin", 1));
        db.m_recipes[db.m_recipes.Count - 1].m_resources[0].m_upgraderResource = true;
    }

    /// <summary>A drop table of one item: rolls times a stack of min..max.</summary>
    DropTable Drops(string item, int min, int max, int rolls)
    {
        var table = new DropTable { m_dropMin = rolls, m_dropMax = rolls };
        table.m_drops.Add(new DropTable.DropData { m_item = items[item].gameObject, m_stackMin = min, m_stackMax = max, m_weight = 1f });
        return table;
    }

    T Thing<T>(string name, float x, float y, float z) where T : Component
    {
        var go = Prefab(name);
        Box(go, x, y, z);
        return go.AddComponent<T>();
    }

    Pickable Bush(string name, string item, float respawnMinutes)
    {
        var p = Thing<Pickable>(name, 0.8f, 0.8f, 0.8f);
        p.m_itemPrefab = items[item].gameObject;
        p.m_respawnTimeMinutes = respawnMinutes;
        return p;
    }

    void Sapling(string name, string text, string seed, GameObject grown, float grow, float growMax, bool cultivated, float radius)
    {
        var plant = Build<Plant>(name, text, Piece.PieceCategory.Misc, new Vector3(0.3f, 0.5f, 0.3f), null, 0f, (seed, 1));
        plant.m_needCultivatedGround = cultivated;
        plant.m_name = Token("plant_" + name.ToLowerInvariant(), text);
        plant.m_grownPrefabs = new[] { grown };
        plant.m_growTime = grow;
        plant.m_growTimeMax = growMax;
        plant.m_growRadius = radius;
        plant.m_minScale = cultivated ? 1f : 0.8f;
        plant.m_maxScale = cultivated ? 1f : 1.2f;
    }

    void Nature()
    {
        var log = Thing<TreeLog>("Beech_log", 0.6f, 0.6f, 6f);
        log.m_dropWhenDestroyed = Drops("Wood", 8, 10, 1);
        var tree = Prefab("Beech1");
        Capsule(tree, 0.4f, 8f);
        var trunk = tree.AddComponent<TreeBase>();
        trunk.m_logPrefab = log.gameObject;
        trunk.m_dropWhenDestroyed = Drops("Wood", 2, 3, 1);
        var copper = Thing<MineRock>("MineRock_Copper", 2f, 1.5f, 2f);
        copper.m_health = 60f;
        copper.m_dropItems = Drops("CopperOre", 1, 2, 2);
        var tin = Thing<MineRock5>("MineRock_Tin", 1.5f, 1f, 1.5f);
        tin.m_health = 80f;
        tin.m_dropItems = Drops("TinOre", 1, 2, 2);
        Bush("RaspberryBush", "Raspberry", 5f);
        Sapling("sapling_carrot", "Carrot", "CarrotSeeds", Bush("Pickable_Carrot", "Carrot", 0f).gameObject, 40f, 50f, true, 0.5f);
        Sapling("Beech_Sapling", "Beech sapling", "BeechSeeds", tree, 120f, 180f, false, 2f);
        Tool("Cultivator", "Cultivator", "sapling_carrot", "Beech_Sapling");

        foreach (string fx in new[] { "vfx_fire", "fx_smoke", "vfx_lightning", "vfx_HitSparks" })
        {
            // The lightning carries a ZNetView, as the game's networked effects do.
            var go = Prefab(fx, net: fx == "vfx_lightning");
            go.AddComponent<ParticleSystem>();
            if (fx == "vfx_lightning" || fx == "vfx_HitSparks") go.AddComponent<TimedDestruction>().m_timeout = 2f;
        }

        var ship = Prefab("Karve", "vehicle");
        ship.AddComponent<Rigidbody>().mass = 100f;
        Box(ship, 2.5f, 1.2f, 7f);
        ship.AddComponent<Ship>();
        ship.AddComponent<Piece>().m_name = Token("ship_karve", "Karve");
        ship.AddComponent<WearNTear>().m_health = 1000f;
        var cart = Thing<Vagon>("Cart", 1.5f, 1f, 2.5f).gameObject;
        var storage = cart.AddComponent<Container>();
        storage.m_name = cart.AddComponent<Piece>().m_name = Token("tool_cart", "Cart");
        storage.m_width = 6;
        storage.m_height = 3;
        cart.AddComponent<WearNTear>().m_health = 300f;
        var grave = Thing<Container>("Player_tombstone", 0.6f, 1f, 0.3f);
        grave.m_name = Token("piece_tombstone", "Tombstone");
        grave.m_width = 8;
        grave.m_height = 4;
        grave.gameObject.AddComponent<TombStone>();
        Thing<Door>("dungeon_door", 2f, 3f, 0.3f).m_keyItem = items["CryptKey"];

        foreach (string name in new[] { "StartTemple", "Eikthyrnir", "ForgeOfPotential" })
        {
            Prefab(name, net: false, register: false).AddComponent<Location>();
            ZoneSystem.instance.m_locations.Add(new ZoneSystem.ZoneLocation { m_prefabName = name });
        }
    }

    /// <summary>A creature: a Humanoid whose fist is its attack, with MonsterAI and drops
    /// (item, min, max, chance; sure drops grow with the level).</summary>
    GameObject Creature(string name, float health, float height, float radius, float view, float damage, float range, params (string, int, int, float)[] drops)
    {
        var go = Prefab(name, "character");
        go.AddComponent<Rigidbody>();
        Capsule(go, radius, height);
        var body = go.AddComponent<Humanoid>();
        body.m_name = Token("enemy_" + name.ToLowerInvariant(), name);
        body.m_health = health;
        body.m_speed = 3f;
        body.m_runSpeed = 6f;
        body.m_eye = Child(go.transform, "EyePos", 0f, height * 0.8f, 0f);
        var attack = body.m_unarmedWeapon = EngineDriver.Prefab(name.ToLowerInvariant() + "_attack").AddComponent<ItemDrop>();
        var s = attack.m_itemData.m_shared;
        s.m_name = name + " attack";
        s.m_itemType = ItemType.OneHandedWeapon;
        s.m_skillType = Skill.None;
        s.m_damages.m_blunt = damage;
        s.m_attack = new Attack { m_attackRange = range, m_attackStamina = 0f };
        go.AddComponent<MonsterAI>().m_viewRange = view;
        var loot = go.AddComponent<CharacterDrop>();
        foreach (var (item, min, max, chance) in drops)
            loot.m_drops.Add(new CharacterDrop.Drop { m_prefab = items[item].gameObject, m_amountMin = min, m_amountMax = max, m_chance = chance, m_levelMultiplier = chance >= 1f });
        return go;
    }

    void Creatures()
    {
        var boar = Creature("Boar", 40f, 1f, 0.5f, 4f, 3f, 1.5f, ("RawMeat", 1, 2, 1f), ("TrophyBoar", 1, 1, 0.5f));
        boar.GetComponent<MonsterAI>().m_consumeItems.AddRange(new[] { items["Raspberry"], items["Carrot"] });
        var tame = boar.AddComponent<Tameable>();
        tame.m_fedDuration = 60f;
        boar.AddComponent<Procreation>().m_offspring = Creature("Piglet", 10f, 0.5f, 0.3f, 2f, 1f, 1f, ("RawMeat", 1, 1, 1f));
        Creature("Greyling", 20f, 1.3f, 0.4f, 10f, 4f, 1.5f, ("Resin", 1, 2, 1f));
        Creature("Neck", 5f, 0.8f, 0.4f, 6f, 3f, 1.5f, ("NeckTail", 1, 1, 1f));
        Creature("Troll", 600f, 4f, 1f, 20f, 40f, 3.5f, ("TrollHide", 5, 5, 1f));
    }

    /// <summary>The player: body, skills, eye, a humanoid rig (Hips, Spine, Chest, Head, hands,
    /// feet) under "Visual" with an Animator, and VisEquipment on the hands and head.</summary>
    void PlayerPrefab()
    {
        var go = Prefab("Player", "character");
        go.AddComponent<Rigidbody>();
        Capsule(go, 0.4f, 1.8f);
        var player = go.AddComponent<Player>();
        player.m_name = "Human";
        player.m_tombstone = Prefabs["Player_tombstone"];
        var skills = go.AddComponent<Skills>();
        foreach (Skill t in Enum.GetValues(typeof(Skill)))
            if (t != Skill.None && t != Skill.All) skills.m_skills.Add(new Skills.SkillDef { m_skill = t });
        player.m_eye = Child(go.transform, "EyePos", 0f, 1.6f, 0f);
        var visual = Child(go.transform, "Visual", 0f, 0f, 0f);
        visual.gameObject.AddComponent<Animator>();
        var hips = Child(visual, "Hips", 0f, 1f, 0f);
        var chest = Child(Child(hips, "Spine", 0f, 0.2f, 0f), "Chest", 0f, 0.25f, 0f);
        var vis = go.AddComponent<VisEquipment>();
        vis.m_helmet = Child(chest, "Head", 0f, 0.35f, 0f);
        vis.m_rightHand = Child(chest, "RightHand", 0.35f, -0.35f, 0.2f);
        vis.m_leftHand = Child(chest, "LeftHand", -0.35f, -0.35f, 0.2f);
        Child(hips, "RightFoot", 0.15f, -0.95f, 0f);
        Child(hips, "LeftFoot", -0.15f, -0.95f, 0f);
        Game.instance.m_playerPrefab = go;
    }

    /// <summary>An instance on the ground (lifted by lift); built pieces get the local player as creator.</summary>
    GameObject Place(string key, string prefab, float x, float z, float yaw = 0f, float lift = 0f)
    {
        var go = UnityEngine.Object.Instantiate(Prefabs[prefab], Ground(x, z) + Vector3.up * lift, Quaternion.Euler(0f, yaw, 0f));
        if (go.GetComponent<Piece>() is Piece piece && !go.GetComponent<Plant>()) piece.SetCreator(LocalPlayerId);
        return Named[key] = go;
    }

    T Place<T>(string key, string prefab, float x, float z, float yaw = 0f) => Place(key, prefab, x, z, yaw).GetComponent<T>();

    ItemDrop.ItemData Give(Inventory inventory, string name, int stack = 1)
    {
        var item = items[name].m_itemData.Clone();
        item.m_dropPrefab = items[name].gameObject;
        item.m_stack = stack;
        inventory.AddItem(item);
        return item;
    }

    void Populate()
    {
        var player = LocalPlayer = Game.instance.SpawnPlayer(Ground(0f, 0f));
        player.SetPlayerID(LocalPlayerId, "Ragnar");
        var inv = player.GetInventory();
        var sword = Give(inv, "SwordBronze");
        sword.m_crafterID = LocalPlayerId;
        sword.m_crafterName = "Ragnar";
        sword.m_customData["origin"] = "world";
        foreach (var (name, stack) in new[] { ("Bow", 1), ("Hammer", 1), ("Cultivator", 1), ("PickaxeAntler", 1), ("CookedMeat", 5), ("Wood", 20), ("Stone", 20),
            ("ArrowWood", 40), ("AxeFlint", 1), ("ShieldWood", 1), ("HelmetLeather", 1), ("CapeDeerHide", 1), ("Raspberry", 10), ("Honey", 5), ("CarrotSeeds", 5),
            ("BeechSeeds", 3), ("Coal", 10), ("CopperOre", 5), ("TinOre", 5), ("RawMeat", 3), ("MeadBaseTasty", 2), ("Resin", 5), ("Carrot", 3) })
            Give(inv, name, stack);
        foreach (var item in inv.GetAllItems().ToArray())
        {
            string name = item.m_dropPrefab.name;
            if (name == "SwordBronze" || name == "ShieldWood" || name == "HelmetLeather" || name == "CapeDeerHide") player.EquipItem(item, false);
            if (name == "CookedMeat" || name == "Raspberry" || name == "Honey") player.UseItem(inv, item, false);
        }
        foreach (var (skill, level) in new[] { (Skill.Swords, 15f), (Skill.Bows, 10f), (Skill.Axes, 8f), (Skill.Pickaxes, 8f), (Skill.WoodCutting, 12f),
            (Skill.Run, 20f), (Skill.Jump, 5f), (Skill.Blocking, 6f), (Skill.Cooking, 3f) })
            player.GetSkills().GetSkill(skill).m_level = level;
        player.GetSEMan().AddStatusEffect("Rested".GetStableHashCode());
        player.SetGuardianPower("GP_Eikthyr");
        player.SetHealth(player.GetMaxHealth());
        player.AddStamina(player.GetMaxStamina());

        // Another peer's player: its ZDO belongs to peer 2, so this peer does not move it.
        var remote = RemotePlayer = Place<Player>("Remote", "Player", 3f, -2f, -90f);
        remote.SetPlayerID(RemotePlayerId, "Remote");
        remote.GetComponent<ZNetView>().GetZDO().SetOwner(RemotePeer);
        remote.EquipItem(Give(remote.GetInventory(), "Club"), false);

        // The base: a roofed hut with the workbench and forge; production outside.
        Place("Floor", "wood_floor", -10f, -6f);
        Place("WallBack", "wood_wall", -10f, -8f);
        Place("WallLeft", "wood_wall", -12f, -6f, 90f);
        Place("WallRight", "wood_wall", -8f, -6f, 90f);
        Place("Roof", "wood_roof", -10f, -6f, 0f, 3f);
        Place("Workbench", "piece_workbench", -11f, -7f);
        Place("Forge", "forge", -9f, -7f);
        var smelter = Place<Smelter>("Smelter", "smelter", -5f, -9f);
        smelter.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_fuel, 10f);
        foreach (string ore in new[] { "CopperOre", "CopperOre", "TinOre" }) smelter.QueueOre(ore);
        Place<Fermenter>("Fermenter", "fermenter", -5f, -12f).AddItem("MeadBaseTasty");
        Place("Campfire", "fire_pit", 3f, -5f);
        Place<CookingStation>("CookingStation", "piece_cookingstation", 3f, -6f).AddItem("RawMeat");
        var chest = Place<Container>("Chest", "piece_chest_wood", -2f, 3f, 180f).GetInventory();
        foreach (var (name, stack) in new[] { ("Wood", 10), ("Stone", 15), ("Flint", 3), ("Bronze", 2) }) Give(chest, name, stack);
        Place("Cart", "Cart", -3f, -3f);
        Place("Portal", "portal_wood", 8f, -12f);
        Place("FarPortal", "portal_wood", 20f, 40f);

        Place("Boar1", "Boar", -4f, 10f, 180f);
        Place<Character>("Boar2", "Boar", 1f, 12f, 180f).SetLevel(2);
        Place<Character>("Boar3", "Boar", 5f, 9f, 180f).SetTamed(true);
        foreach (var (key, prefab, x, z) in new[] { ("Greyling", "Greyling", -8f, 16f), ("Neck", "Neck", 22f, -16f), ("Troll", "Troll", -12f, 58f),
            ("CopperRock", "MineRock_Copper", 10f, 6f), ("TinRock", "MineRock_Tin", 12f, 14f), ("Tree1", "Beech1", -14f, 8f), ("Tree2", "Beech1", -16f, 12f),
            ("Tree3", "Beech1", -12f, 14f), ("Log", "Beech_log", -18f, 4f), ("RaspberryBush", "RaspberryBush", 4f, 4f), ("Sapling", "Beech_Sapling", -16f, -2f),
            ("Tombstone", "Player_tombstone", -6f, 6f), ("UpgradeStation", "piece_upgradestation", 46f, 38f), ("CryptDoor", "dungeon_door", 14f, -4f) })
            Place(key, prefab, x, z, key == "Log" ? 60f : 0f);
        // The crop stands on cultivated ground and was planted 30 s before the start.
        Named["UpgradeStation"].GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_level, 4);
        UnityEngine.Object.Instantiate(Prefabs["cultivate"], Ground(6f, -2f), Quaternion.identity);
        Place("Crop", "sapling_carrot", 6f, -2f).GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_plantTime, (long)((StartTime - 30.0) * TimeSpan.TicksPerSecond));
        var grave = Named["Tombstone"];
        Give(grave.GetComponent<Container>().GetInventory(), "Flint", 5);
        Give(grave.GetComponent<Container>().GetInventory(), "LeatherScraps", 3);
        grave.GetComponent<TombStone>().Setup("Ragnar", LocalPlayerId);
        foreach (var (key, name, x, z, stack, quality) in new[] { ("DropWood", "Wood", -3f, 6f, 6, 1), ("DropClub", "Club", 3f, 7f, 1, 2), ("DropHoney", "Honey", -1f, 8f, 2, 1) })
        {
            var data = Place<ItemDrop>(key, name, x, z).m_itemData;
            data.m_stack = stack;
            data.m_quality = quality;
            if (name == "Club") data.m_customData["rune"] = "fire";
        }
        Named["Ship"] = UnityEngine.Object.Instantiate(Prefabs["Karve"], new Vector3(38f, WaterLevel - 0.5f, -30f), Quaternion.identity);

        var zones = ZoneSystem.instance;
        foreach (var (name, x, z) in new[] { ("StartTemple", -6f, -18f), ("Eikthyrnir", -30f, 25f), ("ForgeOfPotential", 45f, 38f) })
        {
            Named[name] = UnityEngine.Object.Instantiate(Prefabs[name], Ground(x, z), Quaternion.identity);
            zones.RegisterLocation(zones.m_locations.First(l => l.m_prefabName == name), Ground(x, z), true);
        }
        Minimap.instance.AddPin(Ground(-10f, -6f), Minimap.PinType.Icon0, "Base", true, false, LocalPlayerId);
        Minimap.instance.AddPin(Ground(-6f, -18f), Minimap.PinType.Icon4, "$location_start", true, false);
    }
}
