// Stand-in for the game's ZInput: named buttons (Forward, Jump, Attack, Use, Hotbar1..8 ...) read from the keys UnityEngine.Input reports for this frame.
using System.Collections.Generic;
using UnityEngine;

public partial class ZInput
{
    private static readonly Dictionary<string, KeyCode> s_buttons = DefaultButtons();
    private static readonly Dictionary<string, float> s_pressedSince = new Dictionary<string, float>();

    static Dictionary<string, KeyCode> DefaultButtons()
    {
        var map = new Dictionary<string, KeyCode>
        {
            ["Forward"] = KeyCode.W,
            ["Backward"] = KeyCode.S,
            ["Left"] = KeyCode.A,
            ["Right"] = KeyCode.D,
            ["Run"] = KeyCode.LeftShift,
            ["Jump"] = KeyCode.Space,
            ["Crouch"] = KeyCode.LeftControl,
            ["Attack"] = KeyCode.Mouse0,
            ["Block"] = KeyCode.Mouse1,
            ["Remove"] = KeyCode.Mouse2,
            ["Use"] = KeyCode.E,
            ["AltPlace"] = KeyCode.LeftShift,
            ["GP"] = KeyCode.F,
            ["MapPing"] = KeyCode.G,
            ["RotateLeft"] = KeyCode.Z,
            ["RotateRight"] = KeyCode.X,
        };
        for (int i = 1; i <= 8; i++) map["Hotbar" + i] = KeyCode.Alpha0 + i;
        return map;
    }

    public static bool GetButton(string name) => s_buttons.TryGetValue(name, out KeyCode key) && Input.GetKey(key);

    public static bool GetButtonDown(string name) => s_buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyDown(key);

    /// <summary>Seconds the button has been held, counted from the first time it was asked about
    /// while down; 0 when it is up.</summary>
    public static float GetButtonPressedTimer(string name)
    {
        if (!GetButton(name))
        {
            s_pressedSince.Remove(name);
            return 0f;
        }
        if (!s_pressedSince.TryGetValue(name, out float since)) s_pressedSince[name] = since = Time.time - Time.deltaTime;
        return Time.time - since;
    }

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
}
