// Stand-in for the game and its mod loader (console host): one session: builds the world, loads the mod as a loader does, runs the commands and frames.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host;

/// <summary>
/// The game's part: a world, frames and keys; the loader's part: the mod's assembly found by
/// name and its Plugin added to a GameObject kept across scenes. Used by Program and the tests.
/// </summary>
public sealed class HostSession
{
    public const string ModAssembly = "ValheimAdminMenu", ModType = "ValheimAdminMenu.Plugin";
    public const int StartFrames = 5;
    public const string Commands = "key K, hold K, release K, frames N, screen, click N|text, hover N|text, drag text dx dy, set N value, look x y z, goto x y z, state, world, quit";

    readonly string dataDir;
    readonly ScreenView screen = new ScreenView();

    public HostSession(string dataDir)
    {
        this.dataDir = string.IsNullOrWhiteSpace(dataDir) ? "userdata" : dataDir;
    }

    public World World { get; private set; }
    /// <summary>The GameObject the loader put the mod's Plugin on, and that component.</summary>
    public GameObject ModObject { get; private set; }
    public MonoBehaviour Mod { get; private set; }
    public Player LocalPlayer => Player.m_localPlayer;
    public ScreenView Screen => screen;

    public void Start()
    {
        EngineDriver.Reset();
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = Path.GetFullPath(dataDir);
        World = new World();
        World.Build();
        LoadMod();
        EngineDriver.Frames(StartFrames);
    }

    /// <summary>As a mod loader does: the plugin assembly by name, its entry type, a new
    /// GameObject that survives scene loads with the entry added as a component.</summary>
    void LoadMod()
    {
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == ModAssembly)
            ?? Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, ModAssembly + ".dll"));
        var type = assembly.GetType(ModType, true);
        ModObject = new GameObject(ModAssembly);
        UnityEngine.Object.DontDestroyOnLoad(ModObject);
        Mod = (MonoBehaviour)ModObject.AddComponent(type);
    }

    /// <summary>Removes the mod (its OnDestroy puts back what it changed) and lets the frame end.</summary>
    public void Stop()
    {
        if (ModObject) UnityEngine.Object.Destroy(ModObject);
        ModObject = null;
        Mod = null;
        EngineDriver.Frames(2);
    }

    public string Banner()
    {
        return "world " + World.WorldName + ": " + ZNetScene.instance.m_prefabs.Count + " prefabs, " + ObjectDB.instance.m_items.Count + " items, "
            + UnityEngine.Object.FindObjectsByType<ZNetView>(FindObjectsSortMode.None).Length + " networked objects; loaded " + ModType + " from "
            + Path.GetFileName(Mod ? Mod.GetType().Assembly.Location : "?") + "; ran " + Time.frameCount + " frames\ncommands: " + Commands;
    }

    /// <summary>Runs one command line and then one frame (quit, blank and # lines run none);
    /// returns the text to print.</summary>
    public string Execute(string line)
    {
        line = (line ?? "").Trim();
        if (line.Length == 0 || line.StartsWith("#")) return "";
        int space = line.IndexOfAny(new[] { ' ', '\t' });
        string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        if (command == "quit") return "";
        string output;
        try
        {
            output = Run(command, rest);
        }
        catch (ArgumentException e)
        {
            output = "error: " + e.Message;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            output = "error: " + e.GetBaseException().Message;
        }
        EngineDriver.Frame();
        return output;
    }

    string Run(string command, string rest)
    {
        string[] args = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (command)
        {
            case "key": EngineDriver.Press(Key(args)); return "";
            case "hold": EngineDriver.Hold(Key(args)); return "";
            case "release": EngineDriver.Release(Key(args)); return "";
            case "frames":
                if (args.Length != 1 || !int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) || n < 1 || n > 1000000)
                    throw new ArgumentException("usage: frames N (1..1000000)");
                EngineDriver.Frames(n - 1);
                return "";
            case "screen": return screen.Print();
            case "click": return Click(rest);
            case "hover": return Hover(rest);
            case "drag": return Drag(args);
            case "set": return Set(args, rest);
            case "look": return Look(Point(args, "look x y z"));
            case "goto": return Goto(args);
            case "state": return Report.State(LocalPlayer);
            case "world": return Report.World(LocalPlayer);
            default: throw new ArgumentException("unknown command '" + command + "'; commands: " + Commands);
        }
    }

    static KeyCode Key(string[] args)
    {
        if (args.Length == 1 && !char.IsDigit(args[0][0]) && Enum.TryParse(args[0], true, out KeyCode key) && Enum.IsDefined(typeof(KeyCode), key)) return key;
        throw new ArgumentException("usage: key|hold|release K, K a KeyCode name (W, Space, Mouse0, Alpha1, Insert...)");
    }

    static float Number(string s, string usage)
    {
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) && !float.IsNaN(v) && !float.IsInfinity(v)) return v;
        throw new ArgumentException("usage: " + usage);
    }

    static Vector3 Point(string[] args, string usage)
    {
        if (args.Length != 3) throw new ArgumentException("usage: " + usage);
        return new Vector3(Number(args[0], usage), Number(args[1], usage), Number(args[2], usage));
    }

    Player RequirePlayer() => LocalPlayer ? LocalPlayer : throw new ArgumentException("no local player");

    string Click(string what)
    {
        if (what.Length == 0) throw new ArgumentException("usage: click N|text");
        var c = screen.Find(what);
        string name = c.ToString();
        if (!EngineDriver.Click(c.Target.gameObject)) return "error: " + name + " did not take the click (disabled, or no active event system)";
        return "clicked " + (c.Target ? c.ToString() : name);
    }

    /// <summary>Drags what holds the text (a title bar, say) by dx, dy pixels and tells where the
    /// panel it belongs to (the canvas's child) now stands.</summary>
    string Drag(string[] args)
    {
        const string usage = "drag text dx dy";
        if (args.Length < 3) throw new ArgumentException("usage: " + usage);
        string text = string.Join(" ", args.Take(args.Length - 2)).Trim('"');
        var delta = new Vector2(Number(args[args.Length - 2], usage), Number(args[args.Length - 1], usage));
        var label = UnityEngine.Object.FindObjectsByType<TMPro.TMP_Text>(FindObjectsSortMode.InstanceID)
            .FirstOrDefault(t => ScreenView.Clean(t.text).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
            ?? throw new ArgumentException("no visible text matches \"" + text + "\"");
        if (!EngineDriver.Drag(label.gameObject, delta)) return "error: nothing there can be dragged";
        var panel = label.transform;
        while (panel.parent && !panel.parent.GetComponent<Canvas>()) panel = panel.parent;
        return "dragged to " + ((RectTransform)panel).anchoredPosition.ToString("F0");
    }

    string Hover(string what)
    {
        if (what.Length == 0) throw new ArgumentException("usage: hover N|text");
        var c = screen.Find(what);
        return EngineDriver.Hover(c.Target.gameObject) ? "hovering " + c : "error: the pointer cannot reach " + c;
    }

    /// <summary>A slider takes the number; an input field is focused, given the text (the rest
    /// of the line, quotes optional) and submitted; a toggle takes on/off.</summary>
    string Set(string[] args, string rest)
    {
        if (args.Length < 1) throw new ArgumentException("usage: set N value");
        var c = screen.Find(args[0]);
        string value = rest.Substring(args[0].Length).Trim();
        if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"') value = value.Substring(1, value.Length - 2);
        if (!c.Target.IsInteractable()) throw new ArgumentException(c + " is disabled");
        switch (c.Target)
        {
            case Slider slider:
                slider.value = Number(value, "set N number");
                break;
            case TMP_InputField field:
                var system = EventSystem.current;
                if (system) system.SetSelectedGameObject(field.gameObject);
                field.ActivateInputField();
                field.text = value;
                field.onSubmit.Invoke(field.text);
                field.DeactivateInputField(true);
                break;
            case Toggle toggle:
                if (value != "on" && value != "off") throw new ArgumentException("usage: set N on|off");
                toggle.isOn = value == "on";
                break;
            default: throw new ArgumentException(c + " takes no value; use click");
        }
        return "set " + c;
    }

    /// <summary>Turns the player's look from its eye toward the point and aims the camera there.</summary>
    string Look(Vector3 point)
    {
        var p = RequirePlayer();
        p.SetLookDir(point - (p.m_eye ? p.m_eye.position : p.transform.position));
        EngineDriver.Aim(point);
        var hover = p.GetHoverObject();
        if (!hover) return "looking at " + point.ToString("F1") + ", nothing in reach";
        var view = hover.GetComponentInParent<ZNetView>();
        var root = view ? view.gameObject : hover;
        return "looking at " + point.ToString("F1") + ", in reach: " + Utils.GetPrefabName(root) + " " + root.transform.position.ToString("F1");
    }

    /// <summary>goto x y z, or goto x z onto the ground.</summary>
    string Goto(string[] args)
    {
        var p = RequirePlayer();
        const string usage = "goto x y z (or goto x z)";
        Vector3 to = args.Length == 2 ? World.Ground(Number(args[0], usage), Number(args[1], usage)) : Point(args, usage);
        if (!p.TeleportTo(to, p.transform.rotation, false)) throw new ArgumentException("the player cannot move now");
        return "at " + p.transform.position.ToString("F1");
    }
}
