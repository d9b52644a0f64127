// Stand-in for the game and its mod loader (console host): the text of the `state` (local player) and `world` (objects around it) commands, read through the game's public members.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host;

public static class Report
{
    public const float WorldRadius = 60f;
    public const int WorldLimit = 80;

    static string N(float v, string f = "0.0") => v.ToString(f, CultureInfo.InvariantCulture);
    static string V(Vector3 v) => v.ToString("F1");
    static string OnOff(bool b) => b ? "on" : "off";
    static string Loc(string s) => Localization.instance.Localize(s ?? "");
    static string PrefabOf(ItemDrop.ItemData item) => item.m_dropPrefab ? item.m_dropPrefab.name : Loc(item.m_shared.m_name);

    /// <summary>One item: prefab "display name" xN qN, durability, crafter, custom data, weight and damage by type.</summary>
    public static string Item(ItemDrop.ItemData item)
    {
        var sb = new StringBuilder(PrefabOf(item));
        sb.Append(" \"").Append(Loc(item.m_shared.m_name)).Append("\" x").Append(item.m_stack).Append(" q").Append(item.m_quality);
        if (item.m_shared.m_useDurability) sb.Append(" dur ").Append(N(item.m_durability, "0")).Append('/').Append(N(item.GetMaxDurability(), "0"));
        if (!string.IsNullOrEmpty(item.m_crafterName)) sb.Append(" crafter ").Append(item.m_crafterName);
        if (item.m_customData != null && item.m_customData.Count > 0)
            sb.Append(" {").Append(string.Join(", ", item.m_customData.Select(p => p.Key + "=" + p.Value))).Append('}');
        if (item.m_equipped) sb.Append(" equipped");
        sb.Append(" weight ").Append(N(item.GetWeight(), "0.##"));
        var damage = item.GetDamage();
        foreach (var f in typeof(HitData.DamageTypes).GetFields()) if (f.GetValue(damage) is float v && v > 0f) sb.Append(' ').Append(f.Name.Substring(2)).Append(' ').Append(N(v, "0.#"));
        return sb.ToString();
    }

    static string Contents(Inventory inv) =>
        inv == null || inv.NrOfItems() == 0 ? "empty" : string.Join(", ", inv.GetAllItems().Select(i => PrefabOf(i) + " x" + i.m_stack + (i.m_quality > 1 ? " q" + i.m_quality : "")));

    public static string State(Player p)
    {
        if (!p) return "no local player";
        var sb = new StringBuilder();
        sb.Append("player \"").Append(p.GetPlayerName()).Append("\" id ").Append(p.GetPlayerID()).Append(" at ").Append(V(p.transform.position))
            .Append(" look ").AppendLine(p.GetLookDir().ToString("F2"));
        sb.Append("health ").Append(N(p.GetHealth())).Append('/').Append(N(p.GetMaxHealth()))
            .Append("  stamina ").Append(N(p.GetStamina())).Append('/').Append(N(p.GetMaxStamina()))
            .Append("  eitr ").Append(N(p.GetEitr())).Append('/').AppendLine(N(p.GetMaxEitr()));
        sb.Append("god ").Append(OnOff(p.InGodMode())).Append(", ghost ").Append(OnOff(p.InGhostMode())).Append(", fly ").Append(OnOff(p.IsDebugFlying()))
            .Append(", no placement cost ").Append(OnOff(p.NoCostCheat())).Append(", cheated ").Append(p.HaveUniqueKey("cheated") ? "yes" : "no").Append(", dead ").Append(p.IsDead() ? "yes" : "no")
            .Append(", swimming ").Append(p.IsSwimming() ? "yes" : "no").Append(", on ground ").AppendLine(p.IsOnGround() ? "yes" : "no");
        var inv = p.GetInventory();
        sb.Append("carry weight ").Append(N(inv.GetTotalWeight())).Append('/').Append(N(p.GetMaxCarryWeight()))
            .Append(p.IsEncumbered() ? " (encumbered)" : "").Append(", guardian power ").Append(p.GetGuardianPowerName() is string gp && gp.Length > 0 ? gp : "none")
            .Append(" (cooldown ").Append(N(p.m_guardianPowerCooldown, "0")).AppendLine(" s)");
        var riding = p.GetRidingCreature();
        var ship = p.GetControlledShip();
        if (riding || ship || p.IsAttached())
            sb.Append("riding ").AppendLine(riding ? Utils.GetPrefabName(riding.gameObject) : ship ? "ship " + Utils.GetPrefabName(ship.gameObject) : "a seat");
        var gui = InventoryGui.instance;
        if (gui && gui.IsVisible())
            sb.Append("inventory window open").Append(gui.GetCurrentContainer() is Container open ? ", showing " + Utils.GetPrefabName(open.gameObject) + " (" + Contents(open.GetInventory()) + ")" : "")
                .AppendLine(p.GetCurrentCraftingStation() is CraftingStation st ? ", at " + Utils.GetPrefabName(st.gameObject) : "");
        var skills = p.GetSkills().GetSkillList().Where(s => s.m_level > 0f).OrderBy(s => s.m_info.m_skill);
        sb.Append("skills: ").AppendLine(string.Join(", ", skills.Select(s => s.m_info.m_skill + " " + N(s.m_level, "0.#"))));
        sb.Append("status effects: ").AppendLine(string.Join(", ", p.GetSEMan().GetStatusEffects().Where(s => s)
            .Select(s => s.name + (s.m_ttl > 0f ? " " + N(s.GetRemaningTime(), "0") + " s" : ""))));
        sb.Append("foods: ").AppendLine(string.Join(", ", p.GetFoods().Select(f => f.m_name + " " + N(f.m_time, "0") + " s")));
        sb.Append("inventory ").Append(inv.GetWidth()).Append('x').Append(inv.GetHeight()).Append(", ").Append(inv.NrOfItems()).AppendLine(" items:");
        foreach (var item in inv.GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x))
            sb.Append("  (").Append(item.m_gridPos.x).Append(',').Append(item.m_gridPos.y).Append(") ").AppendLine(Item(item));
        sb.Append("equipped: ").Append(string.Join(", ", p.GetEquippedItems().Select(PrefabOf)));
        if (GameCamera.instance is GameCamera cam)
            sb.AppendLine().Append("camera ").Append(GameCamera.InFreeFly() ? "free-fly" : "follow").Append(" at ").Append(V(cam.transform.position))
                .Append(" fov ").Append(N(cam.m_fov)).Append(" distance ").Append(N(cam.m_distance)).Append('/').Append(N(cam.m_maxDistance))
                .Append(" boat ").Append(N(cam.m_maxDistanceBoat)).Append(", hud ").Append(Hud.IsHudVisible() ? "visible" : "hidden")
                .Append(", time scale ").Append(N(Time.timeScale, "0.####"));
        if (Minimap.instance is Minimap map)
            sb.AppendLine().Append("minimap zoom ").Append(N(map.m_smallZoom, "0.####")).Append(" large ").Append(N(map.m_largeZoom, "0.####"))
                .Append(" (").Append(N(map.m_minZoom, "0.####")).Append("..").Append(N(map.m_maxZoom, "0.####")).Append(')');
        return sb.ToString();
    }

    public static string World(Player p)
    {
        var sb = new StringBuilder();
        var center = p ? p.transform.position : Vector3.zero;
        var env = EnvMan.instance;
        if (ZNet.instance && env)
        {
            float day = env.GetDayFraction();
            sb.Append("world ").Append(ZNet.instance.GetWorldName()).Append(", day ").Append((long)(ZNet.instance.m_netTime / Math.Max(1L, env.m_dayLengthSec)) + 1)
                .Append(' ').Append(TimeSpan.FromHours(day * 24f).ToString(@"hh\:mm")).Append(" (").Append(N(day, "0.00")).Append(env.IsDay() ? ", day)" : ", night)")
                .Append(", weather ").Append(env.GetCurrentEnvironment()?.m_name ?? "none");
        }
        var ev = RandEventSystem.instance ? RandEventSystem.instance.GetCurrentRandomEvent() : null;
        sb.Append(", event ").Append(ev == null ? "none" : ev.m_name + " " + N(ev.m_time, "0") + "/" + N(ev.m_duration, "0") + " s at " + V(ev.m_pos));
        if (ZoneSystem.instance)
            sb.Append(", water ").Append(N(ZoneSystem.instance.m_waterLevel)).Append(", ground under player ").Append(N(ZoneSystem.instance.GetGroundHeight(center), "0.00"));
        sb.AppendLine();
        var near = UnityEngine.Object.FindObjectsByType<ZNetView>(FindObjectsSortMode.InstanceID)
            .Where(v => v && (!p || v.gameObject != p.gameObject) && Vector3.Distance(v.transform.position, center) <= WorldRadius)
            .OrderBy(v => Vector3.Distance(v.transform.position, center)).Take(WorldLimit).ToList();
        sb.Append("objects within ").Append(N(WorldRadius, "0")).Append(" m (").Append(near.Count).AppendLine("):");
        foreach (var view in near)
            sb.Append("  ").Append(N(Vector3.Distance(view.transform.position, center), "0.0").PadLeft(4)).Append(" m  ").AppendLine(Describe(view));
        var effects = UnityEngine.Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.InstanceID)
            .Where(e => e && Vector3.Distance(e.transform.position, center) <= WorldRadius).ToList();
        sb.Append("effects: ").AppendLine(string.Join("; ", effects.Select(e => Utils.GetPrefabName(e.gameObject) + " " + V(e.transform.position)
            + (e.transform.parent && e.transform.parent.parent ? " on " + Utils.GetPrefabName(e.transform.parent.parent.gameObject) : ""))));
        if (Minimap.instance)
            sb.Append("pins: ").AppendLine(string.Join("; ", Minimap.instance.GetPins().Select(pin => Loc(pin.m_name) + " " + V(pin.m_pos) + " " + pin.m_type)));
        if (ZoneSystem.instance)
            sb.Append("locations: ").Append(string.Join("; ", ZoneSystem.instance.GetLocationList()
                .Select(l => l.m_location.m_prefabName + " " + V(l.m_position) + (l.m_placed ? "" : " (not placed)"))));
        return sb.ToString();
    }

    /// <summary>One networked object: prefab, position and what the game keeps on it.</summary>
    public static string Describe(ZNetView view)
    {
        var go = view.gameObject;
        var parts = new List<string>();
        var zdo = view.GetZDO();
        void Hp(float now, float max) => parts.Add("hp " + N(now) + "/" + N(max));
        foreach (var c in go.GetComponents<MonoBehaviour>())
            switch (c)
            {
                case Player pl: parts.Add("player \"" + pl.GetPlayerName() + "\" id " + pl.GetPlayerID()); Hp(pl.GetHealth(), pl.GetMaxHealth()); break;
                case Character ch:
                    Hp(ch.GetHealth(), ch.GetMaxHealth());
                    parts.Add("level " + ch.GetLevel() + (ch.IsTamed() ? " tamed" : " wild") + (ch.IsDead() ? " dead" : ""));
                    break;
                case Tameable t: parts.Add((t.GetComponent<Character>().IsTamed() ? "" : "tameness " + N(t.GetTameness() * 100f, "0") + "% ") + (t.IsHungry() ? "hungry" : "fed")); break;
                case Procreation pr when pr.IsPregnant(): parts.Add("pregnant"); break;
                case BaseAI ai when ai.GetTargetCreature() is Character target:
                    parts.Add("target " + (target is Player tp ? tp.GetPlayerName() : Utils.GetPrefabName(target.gameObject)));
                    break;
                case WearNTear w: Hp(w.GetHealth(), w.m_health); break;
                case MineRock _: case MineRock5 _: case TreeBase _: case TreeLog _: case Destructible _:
                    float max = (float)c.GetType().GetField("m_health").GetValue(c);
                    Hp(zdo?.GetFloat(ZDOVars.s_health, max) ?? max, max);
                    break;
                case TombStone t: parts.Add("grave of " + t.GetOwnerName()); break;
                case Container ct: parts.Add("contents " + Contents(ct.GetInventory())); break;
                case CraftingStation s: parts.Add("station level " + s.GetLevel() + (s.m_upgrader ? " upgrader" : "")); break;
                case Smelter s when zdo != null:
                    var queue = Enumerable.Range(0, s.GetQueueSize()).Select(i => zdo.GetString("item" + i));
                    parts.Add("queue " + s.GetQueueSize() + " [" + string.Join(", ", queue) + "] fuel " + N(s.GetFuel()) + "/" + s.m_maxFuel
                        + " progress " + N(zdo.GetFloat(ZDOVars.s_bakeTimer)) + "/" + N(s.m_secPerProduct, "0") + " s");
                    break;
                case Fermenter f when zdo != null:
                    double since = ZNet.instance.m_netTime - zdo.GetLong(ZDOVars.s_startTime) / (double)TimeSpan.TicksPerSecond;
                    parts.Add("fermenter " + f.GetStatus() + (f.GetStatus() == Fermenter.Status.Empty ? "" : " " + zdo.GetString(ZDOVars.s_content)
                        + " " + N((float)since, "0") + "/" + N(f.m_fermentationDuration, "0") + " s"));
                    break;
                case CookingStation k when zdo != null:
                    parts.Add("slots " + string.Join(", ", Enumerable.Range(0, k.m_slotCount).Select(i => zdo.GetString("slot" + i) is string item && item.Length > 0
                        ? item + " " + N(zdo.GetFloat("slot" + i + "_time")) + " s" : "-")) + (k.IsFireLit() ? ", fire lit" : ", no fire"));
                    break;
                case Fireplace f: parts.Add("fuel " + N(f.GetFuel(), "0.00") + "/" + N(f.m_maxFuel, "0") + (f.IsBurning() ? " burning" : " out")); break;
                case Plant pl when zdo != null:
                    double age = (ZNet.instance.m_netTime * TimeSpan.TicksPerSecond - zdo.GetLong(ZDOVars.s_plantTime)) / TimeSpan.TicksPerSecond;
                    parts.Add("plant " + pl.GetStatus() + ", planted " + N((float)age, "0") + " s ago, grows after " + N(pl.m_growTime, "0") + "-" + N(pl.m_growTimeMax, "0") + " s");
                    break;
                case Pickable pk: parts.Add((pk.IsPicked() ? "picked" : "ready") + " (" + (pk.m_itemPrefab ? pk.m_itemPrefab.name : "?") + " x" + pk.m_amount + ")"); break;
                case ItemDrop d: parts.Add("item " + Item(d.m_itemData)); break;
                case Ship s: parts.Add("ship sail " + s.GetSpeedSetting() + " rudder " + N(s.GetRudderValue()) + " speed " + N(s.GetComponent<Rigidbody>().linearVelocity.magnitude, "0.00")); break;
                case Vagon v: parts.Add(v.IsAttached() ? "cart attached" : "cart loose"); break;
                case Door d: parts.Add("door " + (d.IsOpen() ? "open" : "closed") + (d.m_keyItem ? ", key " + d.m_keyItem.name : "")); break;
            }
        if (go.transform.localScale != Vector3.one) parts.Add("scale " + go.transform.localScale.ToString("0.##"));
        if (zdo != null)
        {
            if (!zdo.IsOwner()) parts.Add("owner " + zdo.GetOwner());
            string values = string.Join(" ", zdo.ToString().Split(' ').Skip(4));
            if (values.Length > 0 && !go.GetComponent<ItemDrop>()) parts.Add("zdo: " + values);
        }
        return Utils.GetPrefabName(go) + " " + V(go.transform.position) + (parts.Count > 0 ? "  " + string.Join(", ", parts) : "");
    }
}
