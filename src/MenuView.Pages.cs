/*
 * Builds the camera, coordinate, marker, terrain, overlay and hotkey pages of the menu by stacking
 * rows (sections, toggles, sliders, fields, selects, action and danger rows) onto a given page
 * RectTransform. Each row is wired to getter and setter lambdas over shared state: app.Phase,
 * app.Settings.Data, app.World, app.Overlay and the hotkey registry. The coordinate and marker
 * rows keep their input in the fields x, y, z, marker and markerName between clicks and hand the
 * result to MoveTo. Location labels resolve a prefab name through a fixed alias table first, then
 * through game localization keys. The hotkeys page starts a key capture by setting BindingKey,
 * BindingFeatureId and bindAfterFrame, and registers refreshers that rewrite its key labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace ValheimAdminMenu;

internal sealed partial class MenuView : IDisposable
{
    /// <summary>
    /// Most rows read and write the phase object p directly, but the freecam and photo mode toggles
    /// go through Release250 instead of setting the flags themselves.
    /// </summary>
    private void CameraPage(RectTransform page)
    {
        var p = app.Phase;
        Section(page,"View");
        ToggleRow(page,"Hide HUD",()=>p.HideHud,v=>p.HideHud=v,"Hides the game HUD while enabled. The menu stays available.");
        ToggleRow(page,L.T("ui.fullbright"),()=>app.Settings.Data.fullbright,v=>{app.Settings.Data.fullbright=v;app.Settings.Save(false);},L.T("ui.locally_lights_up_dark_areas"));
        // This slider is only added when fullbright is already on at the moment the page is built,
        // so switching fullbright on does not show it until the page is built again.
        if(app.Settings.Data.fullbright)SliderRow(page,L.T("ui.fullbright_intensity"),()=>app.Settings.Data.fullbrightIntensity,v=>{app.Settings.Data.fullbrightIntensity=v; app.Settings.Save(false);},0.1f,2f,L.T("ui.intensity_of_the_local_light"));
        SliderRow(page,"Field of view scale",()=>p.FovScale,v=>p.FovScale=v,0.5f,2f,"Scales the camera field of view. Takes effect immediately.");
        SliderRow(page,"Max camera distance",()=>p.CameraDistance,v=>p.CameraDistance=v,0.5f,5f,"Scales third-person zoom range. Current zoom keeps its relative position.");
        SliderRow(page,"Max boat camera distance",()=>p.BoatCameraDistance,v=>p.BoatCameraDistance=v,0.5f,5f,"Scales camera distance while sailing.");
        Section(page,"Freecam");
        // The toggle reads as on when either the phase flag is set or vanilla free-fly is active,
        // so free-fly entered outside the menu still shows as checked.
        ToggleRow(page,"Freecam (free-fly)",()=>p.Freecam || (GameCamera.instance && GameCamera.InFreeFly()),v=>Release250.SetFreecam(v),"Detaches the camera using vanilla GameCamera free-fly. Independent of character Flight.");
        ToggleRow(page,L.T("camera.freecam_build"),()=>p.FreecamBuild,v=>p.FreecamBuild=v,L.T("camera.freecam_build.help"));
        Section(page,"Photo mode");
        ToggleRow(page,"Photo mode",()=>p.PhotoMode,v=>Release250.SetPhotoMode(v),"Hides HUD chrome; optional freeze. Distinct from freecam but can be combined.");
        // Turning freeze on sets timeScale to 0.0001 only while photo mode is active; otherwise it
        // just stores the flag. Turning it off restores 1 only when timeScale is more than 0.001
        // away from 1, so a normal speed is left untouched.
        ToggleRow(page,"Photo freeze world",()=>p.PhotoFreeze,v=>{ p.PhotoFreeze=v; if(p.PhotoMode&&v)UnityEngine.Time.timeScale=0.0001f; else if(!v&&UnityEngine.Mathf.Abs(UnityEngine.Time.timeScale-1f)>0.001f)UnityEngine.Time.timeScale=1f; },"Near-pauses time while Photo mode is on. Restores on exit.");
        Section(page,"Minimap");
        ToggleRow(page,"Minimap zoom control",()=>p.MinimapZoomControl,v=>p.MinimapZoomControl=v,"Expands m_minZoom/m_maxZoom and continuously drives m_largeZoom + m_smallZoom from the slider.");
        SliderRow(page,"Minimap zoom",()=>Release250.MinimapZoom,v=>Release250.MinimapZoom=v,0.5f,2.5f,"0.5 = closest in, 2.5 = farthest out (gentler curve / tighter max than 2.5.3).");
    }

    /// <summary>
    /// x, y and z are strings held on the view, so typed text survives page rebuilds and is only
    /// parsed when Teleport is pressed.
    /// </summary>
    private void Coordinates(RectTransform page, bool remote)
    {
        Section(page,"Coordinates");
        var fx=Field(page,"X ? East / west",x,v=>x=v,"East / west coordinate.",16);
        var fy=Field(page,"Y ? Altitude",y,v=>y=v,"Height above the world origin.",16);
        var fz=Field(page,"Z ? North / south",z,v=>z=v,"North / south coordinate.",16);
        // Formats with the invariant culture so the separator is always a dot, with up to two
        // decimals; for example 123.456 becomes "123.46" and 5 becomes "5".
        ActionRow(page,"Use current position","Copy",()=>{var s=app.RequirePlayer().transform.position;x=s.x.ToString("0.##",System.Globalization.CultureInfo.InvariantCulture);y=s.y.ToString("0.##",System.Globalization.CultureInfo.InvariantCulture);z=s.z.ToString("0.##",System.Globalization.CultureInfo.InvariantCulture);
            // SetTextWithoutNotify shows the copied values without invoking the fields' change
            // callbacks. The Unity truth checks skip any field that has been destroyed.
            if(fx)fx.SetTextWithoutNotify(x); if(fy)fy.SetTextWithoutNotify(y); if(fz)fz.SetTextWithoutNotify(z);},"Copies your position into the coordinate fields.");
        // Bounds passed to Number: X and Z within ±20000, Y within ±10000. remote moves the chosen
        // player instead of the local one.
        ActionRow(page,remote?"Move selected player":"Move to coordinates","Teleport",()=>{var v=new Vector3(Number(x,"X",-20000,20000),Number(y,"Y",-10000,10000),Number(z,"Z",-20000,20000));MoveTo(v,remote);},"Moves to the entered coordinates. Check the altitude before teleporting.");
    }

    /// <summary>
    /// The chosen pin is stored in marker and markerName. marker is nullable and stays null until a
    /// choice has been made.
    /// </summary>
    private void MarkerSelector(RectTransform page, bool remote)
    {
        Section(page,"Map markers");
        // Each choice is built from the live pin list and targets 2 m above the pin. An unnamed
        // pin is labelled by its position rounded to whole numbers, and a named one by Rules.Text
        // applied with 60.
        SelectRow(page,"Destination",()=>markerName,()=>app.World.Pins().Select(pin=>{Vector3 pos=pin.m_pos+Vector3.up*2f;var name=string.IsNullOrEmpty(pin.m_name)?pin.m_pos.ToString("0"):Rules.Text(pin.m_name,60);return Choice(name,()=>{marker=pos;markerName=name;});}));
        // With no marker chosen, the click throws an ArgumentException carrying the user-facing
        // message instead of teleporting.
        ActionRow(page,remote?"Move selected player to marker":"Move to marker","Teleport",()=>{if(marker==null)throw new ArgumentException("Choose a map marker first.");MoveTo(marker.Value,remote);},"Teleports to the chosen map marker.");
    }

    /// <summary>
    /// Builds nothing past this check when RequireCharacter returns false.
    /// </summary>
    private void TerrainPage(RectTransform page)
    {
        if(!RequireCharacter(page))return;
        var w=app.World;
        Section(page,"Brush");
            SliderRow(page,"Radius (m)",()=>w.BrushRadius,v=>w.BrushRadius=v,1,50,"Size of the terrain brush. Large radii only affect loaded heightmaps you own.");
            SliderRow(page,"Feather edge (m)",()=>w.BrushFeather,v=>w.BrushFeather=v,0f,12f,"0 is a hard edge. Higher blends flatten, raise, lower, and fill back into the surrounding ground. Same slope as blueprint paste.");
            SliderRow(page,"Height adjustment (m)",()=>w.BrushAmount,v=>w.BrushAmount=v,0.05f,8,"Raise/lower delta. Precision mode applies 25% of this value.");
            SliderRow(page,"Paint strength",()=>w.PaintStrength,v=>w.PaintStrength=v,0.1f,1,"How strongly paint layers are applied.");
        ToggleRow(page,"Square brush",()=>w.Square,v=>w.Square=v,"Switches from a circular brush to a square brush.");
        ToggleRow(page,"Precision",()=>w.Precision,v=>w.Precision=v,"Applies 25% of the height adjustment and softer raise edges for fine work.");
        ToggleRow(page,"Brush at look hit",()=>w.BrushAtLook,v=>w.BrushAtLook=v,"Centers the brush on the surface under the crosshair instead of your feet (still uses player Y for Flatten to player height).");
        Section(page,"Presets");
        // Each preset passes a radius and a height amount to ApplyBrushPreset; the button caption
        // and help text repeat those numbers, so keep them in step when editing.
        ActionRow(page,"Fine detail","2 m",()=>w.ApplyBrushPreset(2f,0.25f),"Radius 2 m, amount 0.25 m.");
        ActionRow(page,"Building pad","8 m",()=>w.ApplyBrushPreset(8f,1f),"Radius 8 m, amount 1 m.");
        ActionRow(page,"Yard","20 m",()=>w.ApplyBrushPreset(20f,1.5f),"Radius 20 m, amount 1.5 m.");
        ActionRow(page,"Wide reshape","40 m",()=>w.ApplyBrushPreset(40f,2f),"Radius 40 m, amount 2 m. Use carefully near builds.");
        Section(page,"Shape terrain");
        // BrushAtLook is read when the button is clicked, not when the page is built, so the
        // operation name is "levellook" or "level" depending on the current toggle.
        DangerRow(page,"Flatten at brush","Flatten","Levels terrain in the brush to the brush-center height (feet or look hit).",()=>w.Terrain(w.BrushAtLook?"levellook":"level"));
        DangerRow(page,"Flatten to player height","Player Y","Levels the brush area (feet or look XZ) to your feet height - good for pads.",()=>w.Terrain("levelplayer"));
        DangerRow(page,"Raise terrain","Raise","Raises terrain in the brush. Buildings can be affected.",()=>w.Terrain("raise"));
        DangerRow(page,"Lower terrain","Lower","Lowers terrain in the brush. Buildings can be affected.",()=>w.Terrain("lower"));
        DangerRow(page,"Smooth terrain","Smooth","Smooths height differences in the brush.",()=>w.Terrain("smooth"));
        DangerRow(page,"Fill dips","Fill","Levels toward brush height while softly raising dips - useful for hole fill.",()=>w.Terrain("fillholes"));
        DangerRow(page,"Reset terrain","Reset","Removes height and paint changes inside the brush (and nearby player terrain modifiers).",()=>w.Terrain("reset"));
        Section(page,"Paint");
        // PaintMode is an index from 0 to 4 in the order listed here. PaintModeLabel turns the
        // current index back into the row's display text.
        SelectRow(page,"Paint layer",()=>WorldTools.PaintModeLabel(w.PaintMode),()=>new[]{Choice("Dirt",()=>w.PaintMode=0),Choice("Cultivate",()=>w.PaintMode=1),Choice("Paved",()=>w.PaintMode=2),Choice("Grass / Vegetation (Reset)",()=>w.PaintMode=3),Choice("Clear vegetation",()=>w.PaintMode=4)});
        DangerRow(page,"Paint terrain","Paint","Applies the selected ground paint in the brush. Persists in the world save.",()=>w.Terrain("paint"));
        Section(page,"History");
        // The paste rows share LevelLastPaste; false levels the last paste and true feathers it.
        ActionRow(page,"Last brush stroke","Undo",()=>w.UndoTerrain(),"Restores height/paint arrays from before the last Valheaven terrain action. One step only.");
            ActionRow(page,L.T("world.level_last_paste"),L.T("world.level_last_paste.action"),()=>w.LevelLastPaste(false),L.T("world.level_last_paste.help"));
            ActionRow(page,L.T("world.feather_last_paste"),L.T("world.feather_last_paste.action"),()=>w.LevelLastPaste(true),L.T("world.feather_last_paste.help"));
        Note(page,"Terrain edits need ownership of loaded compilers (singleplayer / host). Undo is session-only and replaces the previous snapshot each stroke.");
    }


    /// <summary>
    /// A null name returns "", and an empty or whitespace-only name is returned unchanged. Any
    /// other name yields its display name when one is found, and otherwise the raw name.
    /// </summary>
    internal static string LocationLabel(string name)
    {
        if(string.IsNullOrWhiteSpace(name))return name??"";
        if(TryLocationDisplayName(name,out var display))return display;
        return name;
    }

    /// <summary>
    /// Mode 1 and mode 2 have their own labels; every other value, including 0 and out-of-range
    /// numbers, reads as closest to crosshair.
    /// </summary>
    private static string AimTargetLabel(int mode)
    {
        switch(mode){case 1:return"Highest health";case 2:return"Closest to player";default:return"Closest to crosshair";}
    }


    /// <summary>
    /// Resolves in three stages and stops at the first hit: a case-insensitive substring test, an
    /// exact lowercase name table, then localization of candidate keys. The prefab must not be
    /// null; LocationLabel filters out blank names before calling here.
    /// </summary>
    private static bool TryLocationDisplayName(string prefab,out string display)
    {
        display=null;
        // Any name containing one of these fragments maps to the same label, checked before the
        // table. For example, "UpgradeStation" gives "Forge of Potential".
        if(prefab.IndexOf("upgrad",StringComparison.OrdinalIgnoreCase)>=0
            || prefab.IndexOf("potential",StringComparison.OrdinalIgnoreCase)>=0
            || prefab.IndexOf("refinement",StringComparison.OrdinalIgnoreCase)>=0)
        {
            display="Forge of Potential";
            return true;
        }
        // Matches the whole lowercased name, so "GDKing" gives "The Elder", but "GDKing_Arena"
        // would fall through to the localization stage.
        switch(prefab.ToLowerInvariant())
        {
            case "eikthyr":
            case "eikthyrnir":display="Eikthyr";return true;
            case "gdking":display="The Elder";return true;
            case "bonemass":display="Bonemass";return true;
            case "dragonqueen":display="Moder";return true;
            case "goblinking":display="Yagluth";return true;
            case "mistlands_dvergrboss":
            case "location_dvergrboss":display="The Queen";return true;
            case "fader":
            case "ashlands_fader":display="Fader";return true;
            case "dnbossroom":
            case "location_dnbossroom":
            case "location_dnbossroomnew":
            case "dnbossroomnew":
            case "morkhalla":
            case "location_morkhalla":display="Deep North Boss";return true;
            case "vendor_blackforest":display="Haldor";return true;
            case "hildir_camp":display="Hildir";return true;
            case "bogwitch_camp":display="The Bog Witch";return true;
        }
        // Keys are tried in the order they are yielded, and the first that localizes wins.
        foreach(var key in LocationLocKeys(prefab))
            if(TryLocalizeKey(key,out display))return true;
        return false;
    }

    /// <summary>
    /// Lazily yields candidate localization keys. For "location_Foo" the order is "location_Foo",
    /// "location_location_Foo", "piece_location_Foo", "npc_location_Foo", "Foo", "location_Foo",
    /// "piece_Foo". Repeats are possible and only cost an extra lookup.
    /// </summary>
    private static IEnumerable<string> LocationLocKeys(string prefab)
    {
        var raw=prefab.Trim();
        var lower=raw.ToLowerInvariant();
        yield return raw;
        yield return "location_"+raw;
        yield return "piece_"+raw;
        yield return "npc_"+raw;
        // The prefix test uses the lowercased copy, but the substring is cut from raw. Both have
        // the same length, so the original casing of the remainder is kept.
        if(lower.StartsWith("location_",StringComparison.Ordinal))
        {
            var stripped=raw.Substring("location_".Length);
            yield return stripped;
            yield return "location_"+stripped;
            yield return "piece_"+stripped;
        }
        if(lower.StartsWith("piece_",StringComparison.Ordinal))
            yield return raw.Substring("piece_".Length);
        // These extra keys come last, after the generic prefixes, for names whose localization key
        // differs from the prefab name.
        switch(lower)
        {
            case "vendor_blackforest":yield return "npc_haldor";break;
            case "hildir_camp":yield return "npc_hildir";break;
            case "bogwitch_camp":yield return "npc_bogwitch";break;
            case "forge_of_potential":
            case "upgradestation":
            case "upgrade_station":
            case "forgeofpotential":
                yield return "piece_upgradestation";break;
            case "mistlands_dvergrboss":yield return "location_dvergrboss";break;
        }
    }

    /// <summary>
    /// Adds a leading '$' when missing, so "npc_haldor" is looked up as "$npc_haldor". It fails
    /// when Localization.instance is not set or the key is blank.
    /// </summary>
    private static bool TryLocalizeKey(string key,out string text)
    {
        text=null;
        if(Localization.instance==null||string.IsNullOrWhiteSpace(key))return false;
        var token=key[0]=='$'?key:"$"+key;
        var localized=Localization.instance.Localize(token);
        if(string.IsNullOrWhiteSpace(localized))return false;
        // A lookup that returns its input unchanged, with or without the '$', counts as no
        // translation.
        if(localized==token||localized==key)return false;
        // Also rejected are results that still start with '$', equal the bare key ignoring case,
        // start with "??", or start with "Lore:". Each of these is treated as not found rather
        // than shown as a name.
        if(localized.Length>0&&localized[0]=='$')return false;
        var rawBare=token.Substring(1);
        if(string.Equals(localized,rawBare,StringComparison.OrdinalIgnoreCase))return false;
        if(localized.StartsWith("??",StringComparison.Ordinal))return false;
        if(localized.StartsWith("Lore:",StringComparison.OrdinalIgnoreCase))return false;
        // The result is trimmed, and a translation that is only spaces returns false.
        text=localized.Trim();
        return text.Length>0;
    }
    /// <summary>
    /// Category toggles and colour sliders index o.Categories and Settings.Data.colors by the
    /// position of each entry in categoryNames.
    /// </summary>
    private void OverlayPage(RectTransform page)
    {
        var o = app.Overlay;
        var categoryNames=new[]{"Players","Creatures","Pickables","Ore deposits","Ground drops","Locations (POI)","Tombstones"};
        ToggleRow(page,"Enable ESP",()=>o.Enabled,v=>o.Enabled=v,"Shows labels over nearby objects.");
        Section(page,"Show labels for");
        // c is a per-iteration copy, so each lambda keeps its own index. Categories and the colour
        // slots follow categoryNames order, 0..6.
        for(int category=0; category<categoryNames.Length; category++){int c=category;ToggleRow(page,categoryNames[c],()=>o.Categories[c],v=>o.Categories[c]=v,L.Tf("esp.category.help",categoryNames[c].ToLowerInvariant()));}
        Section(page,"Containers");
        // Containers use their own Overlay.Kind index, so this toggle sits outside the category
        // loop above.
        ToggleRow(page,"Containers",()=>o.Categories[(int)Overlay.Kind.Container],v=>o.Categories[(int)Overlay.Kind.Container]=v,"Labels every Container: chests, crates, reinforced chests, ship holds, carts, and the rest. Tombstones stay on their own toggle.");
        ToggleRow(page,"Show item count",()=>app.Settings.Data.espContainerCount,v=>app.Settings.Data.espContainerCount=v,"Adds the number of stacks beside the container name. Hidden while List contents is on.");
        ToggleRow(page,"List contents",()=>app.Settings.Data.espContainerItems,v=>app.Settings.Data.espContainerItems=v,"Draws item names and stacks under the container name and distance.");
        // The slider value is rounded to a whole number before it is stored.
        SliderRow(page,"Content lines",()=>app.Settings.Data.espContainerLines,v=>app.Settings.Data.espContainerLines=Mathf.RoundToInt(v),1,64,"How many item lines to draw. A chest never lists more lines than its own slot count.",true);
        Note(page,"Hide individual container types under ESP > Filters > Containers.");
        // Colour slot 7 follows the seven category slots 0..6; only red, green and blue are edited.
        int chest=(int)Overlay.Kind.Container;
        // The colour is copied out, changed and written back into the array. Container edits then
        // call RebuildColors; the per-category colour sliders further down write back without that
        // call.
        SliderRow(page,"Container red",()=>app.Settings.Data.colors[chest].r,v=>{var color=app.Settings.Data.colors[chest];color.r=v;app.Settings.Data.colors[chest]=color;o.RebuildColors();},0,1,"Red intensity for container labels.");
        SliderRow(page,"Container green",()=>app.Settings.Data.colors[chest].g,v=>{var color=app.Settings.Data.colors[chest];color.g=v;app.Settings.Data.colors[chest]=color;o.RebuildColors();},0,1,"Green intensity for container labels.");
        SliderRow(page,"Container blue",()=>app.Settings.Data.colors[chest].b,v=>{var color=app.Settings.Data.colors[chest];color.b=v;app.Settings.Data.colors[chest]=color;o.RebuildColors();},0,1,"Blue intensity for container labels.");
        Section(page,"Range & density");
        // The radius is the overlay's own. It is saved only when autoSave is on, then the overlay
        // relinks to the settings.
        SliderRow(page,"Detection radius (m)",()=>o.Radius,v=>{o.Radius=v;if(app.Settings.Data.autoSave)app.Settings.Save(false);o.RelinkSettings();},10,500,"Maximum detection distance.",true);
        // MaxLabels is rounded to a whole number; the slider runs from 10 to 200.
        SliderRow(page,"Maximum labels",()=>o.MaxLabels,v=>o.MaxLabels=Mathf.RoundToInt(v),10,200,"Limits label count. Nearby objects take priority.",true);
        ToggleRow(page,"Avoid overlaps",()=>app.Settings.Data.espAvoidOverlap,v=>app.Settings.Data.espAvoidOverlap=v,"Hides labels that overlap another label.");
        SliderRow(page,"Label spacing (px)",()=>app.Settings.Data.espSpacing,v=>app.Settings.Data.espSpacing=v,0,20,"Extra space between labels.");
        Section(page,"Appearance");
        SliderRow(page,"Text size (px)",()=>app.Settings.Data.espFont,v=>app.Settings.Data.espFont=Mathf.RoundToInt(v),8,24,"Size of the label text.",true);
        ToggleRow(page,"Show distance",()=>app.Settings.Data.espDistance,v=>app.Settings.Data.espDistance=v,"Adds the distance beside each name.");
        ToggleRow(page,"Text outline",()=>app.Settings.Data.espOutline,v=>app.Settings.Data.espOutline=v,"Adds a thin dark outline to improve readability.");
        ToggleRow(page,"Label background",()=>app.Settings.Data.espBackground,v=>app.Settings.Data.espBackground=v,"Adds a background fitted to each label.");
        SliderRow(page,"Background opacity",()=>app.Settings.Data.espOpacity,v=>app.Settings.Data.espOpacity=v,0,1,"Opacity of the label background.");
        SliderRow(page,"Vertical offset (px)",()=>app.Settings.Data.espOffset,v=>app.Settings.Data.espOffset=v,-60,60,"Moves labels above or below objects.");
        ToggleRow(page,"Hide while menu is open",()=>app.Settings.Data.espHideInMenu,v=>app.Settings.Data.espHideInMenu=v,"Hides ESP while you use the menu.");
        SliderRow(page,"Refresh interval (s)",()=>app.Settings.Data.espRefresh,v=>app.Settings.Data.espRefresh=v,0.25f,5,"Time between searches for nearby objects.");
        // Adds one section with red, green and blue sliders for each of the seven categories,
        // using the same copy, change and write-back pattern on colors[c].
        for(int category=0; category<categoryNames.Length; category++){int c=category;Section(page,categoryNames[c]+" color");SliderRow(page,"Red",()=>app.Settings.Data.colors[c].r,v=>{var color=app.Settings.Data.colors[c];color.r=v;app.Settings.Data.colors[c]=color;},0,1,"Red intensity.");SliderRow(page,"Green",()=>app.Settings.Data.colors[c].g,v=>{var color=app.Settings.Data.colors[c];color.g=v;app.Settings.Data.colors[c]=color;},0,1,"Green intensity.");SliderRow(page,"Blue",()=>app.Settings.Data.colors[c].b,v=>{var color=app.Settings.Data.colors[c];color.b=v;app.Settings.Data.colors[c]=color;},0,1,"Blue intensity.");}
        Section(page,"Ore markers");
        ToggleRow(page,"Pin nearby deposits",()=>o.AutoPin,v=>o.AutoPin=v,"Adds map markers for nearby ore deposits.");
        // Passes RemovePins as a method group, so the button calls it directly.
        ActionRow(page,"Deposit markers","Clear",o.RemovePins,"Removes ore markers created by this menu.");
    }

    /// <summary>
    /// HotkeyRegistry.Ensure runs first so that HotkeyRegistry.All is populated before the rows are
    /// built from it.
    /// </summary>
    private void HotkeysPage(RectTransform page)
    {
        HotkeyRegistry.Ensure();
        Section(page, L.T("hotkeys.section.menu"));
        Note(page, L.T("hotkeys.menu.note"));

        var menuBind = Row(page, 46f);
        Stretch(Label(menuBind, L.T("hotkeys.open_menu"), 17f).rectTransform, 0f, 0f, 280f, 0f);
        var menuKey = Label(menuBind, app.Hotkey.ToString(), 17f, Gold, true);
        At(menuKey.rectTransform, 290f, 0f, 140f, 42f);
        // Each refresher checks its label with a Unity truth test, so a label destroyed with an
        // earlier page is skipped rather than written to.
        refreshers.Add(()=>{if(menuKey)menuKey.text=app.Hotkey.ToString();});
        // A null BindingFeatureId here, as opposed to f.Id on the feature rows, marks the capture
        // as being for the menu key. bindAfterFrame records the next frame number.
        var menuChange = ActionButton(menuBind, L.T("hotkeys.change_key"), () =>
        {
            BindingFeatureId = null;
            BindingKey = true;
            bindAfterFrame = Time.frameCount + 1;
            // bindText is only assigned after this button exists. The lambda runs on a later
            // click, by which point it has been set.
            bindText.text = L.T("hotkeys.press_a_key");
        }, L.T("hotkeys.change_key.help"));
        // The button is anchored and pivoted at the right middle of the row, so it stays flush
        // with the right edge whatever the row width.
        var menuChangeRt = menuChange.transform as RectTransform;
        menuChangeRt.anchorMax = new Vector2(1f, 0.5f);
        menuChangeRt.anchorMin = new Vector2(1f, 0.5f);
        menuChangeRt.pivot = new Vector2(1f, 0.5f);
        menuChangeRt.sizeDelta = new Vector2(150f, 34f);
        // bindText is the menu key button's own text, so the feature Bind buttons also write their
        // prompt onto this button.
        bindText = menuChange.GetComponentInChildren<TextMeshProUGUI>();

        Section(page, L.T("hotkeys.section.feature_binds"));
        // foreach gives each iteration a fresh f, so each row's closures act on their own feature.
        foreach (HotkeyFeature f in HotkeyRegistry.All)
        {
            var row = Row(page, 46f);
            Stretch(Label(row, f.Label + (f.Kind == HotkeyKind.Toggle ? L.T("hotkeys.toggle_suffix") : L.T("hotkeys.action_suffix")), 16f).rectTransform, 0f, 0f, 300f, 0f);
            // KeyCode.None is shown as the unbound text, both here and in the refresher.
            var keyLabel = Label(row, f.Key == KeyCode.None ? L.T("hotkeys.unbound") : f.Key.ToString(), 15f, Gold, true);
            At(keyLabel.rectTransform, 300f, 0f, 120f, 42f);
            refreshers.Add(()=>{if(keyLabel)keyLabel.text=f.Key==KeyCode.None?L.T("hotkeys.unbound"):f.Key.ToString();});
            var clear = ActionButton(row, L.T("hotkeys.clear"), () =>
            {
                // Clears the binding and reports it, but saves only when autoSave is on; otherwise
                // the change is not persisted.
                HotkeyRegistry.Clear(f.Id);
                app.Report(L.Tf("toast.hotkey_unbound", f.Label));
                if (app.Settings.Data.autoSave)
                    app.Settings.Save(false);
            }, L.T("hotkeys.clear.help"));
            var clearRt = clear.transform as RectTransform;
            clearRt.anchorMax = new Vector2(1f, 0.5f);
            clearRt.anchorMin = new Vector2(1f, 0.5f);
            clearRt.pivot = new Vector2(1f, 0.5f);
            clearRt.sizeDelta = new Vector2(72f, 34f);
            // Clear sits at the right edge. Bind is placed at -80, which leaves an 8 px gap beside
            // the 72 px wide Clear button.
            clearRt.anchoredPosition = new Vector2(0f, 0f);
            var bind = ActionButton(row, L.T("hotkeys.bind"), () =>
            {
                BindingFeatureId = f.Id;
                BindingKey = true;
                bindAfterFrame = Time.frameCount + 1;
                if (bindText) bindText.text = L.T("hotkeys.press_a_key");
                app.Report(L.Tf("toast.hotkey_press_for", f.Label));
            }, L.T("hotkeys.bind.help"));
            var bindRt = bind.transform as RectTransform;
            bindRt.anchorMax = new Vector2(1f, 0.5f);
            bindRt.anchorMin = new Vector2(1f, 0.5f);
            bindRt.pivot = new Vector2(1f, 0.5f);
            bindRt.sizeDelta = new Vector2(72f, 34f);
            bindRt.anchoredPosition = new Vector2(-80f, 0f);
        }
    }
}
