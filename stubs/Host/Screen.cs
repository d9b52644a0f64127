// Stand-in for the game and its mod loader (console host): prints the open uGUI canvases, the IMGUI overlay and the mod's last message as text, and finds the numbered controls.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host;

/// <summary>One numbered control of the last <c>screen</c>.</summary>
public sealed class ScreenControl
{
    public int Number;
    public Selectable Target;
    public string Label = "";

    /// <summary>The control's line without its number, e.g. <c>toggle "God mode" on</c>.</summary>
    public string Describe()
    {
        string label = Quote(Label);
        string line;
        switch (Target)
        {
            case Toggle t: line = "toggle " + label + (t.isOn ? " on" : " off"); break;
            case Slider s: line = "slider " + label + " " + N(s.value, "0.00") + " (" + N(s.minValue, "0.##") + ".." + N(s.maxValue, "0.##") + ")"; break;
            case TMP_InputField f:
                line = "input " + (f.text.Length > 0 || !(f.placeholder is TMP_Text p) ? Quote(f.text) : "[" + ScreenView.Clean(p.text) + "]");
                break;
            default: line = "button " + label; break;
        }
        return Target && !Target.IsInteractable() ? line + " (disabled)" : line;
    }

    public override string ToString() => "[" + Number + "] " + Describe();

    static string Quote(string s) => "\"" + s + "\"";
    static string N(float v, string f) => v.ToString(f, CultureInfo.InvariantCulture);
}

/// <summary>
/// <c>screen</c>: every active root canvas in hierarchy order, one line per visible text or
/// control, indented two spaces per printed ancestor; controls numbered in that order and
/// their captions (all texts inside a button or toggle, joined by " · "; for a slider the
/// first non-numeric text beside it) not printed again. Then the IMGUI labels of the last frame and the newest
/// line the mod logged.
/// </summary>
public sealed class ScreenView
{
    public const string LogPrefix = "[ValheimAdminMenu] ";
    readonly List<ScreenControl> last = new List<ScreenControl>();

    /// <summary>The controls numbered by the last Print.</summary>
    public IReadOnlyList<ScreenControl> Controls => last;

    public string Print()
    {
        var sb = new StringBuilder();
        last.Clear();
        last.AddRange(Collect(out var used));
        var byObject = last.ToDictionary(c => c.Target.gameObject);
        int before = sb.Length;
        foreach (var canvas in Roots()) Walk(canvas.transform, 0, byObject, used, sb);
        if (sb.Length == before) sb.AppendLine("(no menu)");
        // An outlined label is drawn several times a pixel or two apart: it is printed once, where it was drawn last.
        var labels = new List<(string text, Rect at)>();
        foreach (var draw in EngineDriver.GuiDraws)
        {
            if ((draw.Kind != "Label" && draw.Kind != "Box") || string.IsNullOrWhiteSpace(draw.Text)) continue;
            string text = Clean(draw.Text);
            int same = labels.FindIndex(l => l.text == text && Mathf.Abs(l.at.x - draw.Rect.x) <= 3f && Mathf.Abs(l.at.y - draw.Rect.y) <= 3f);
            if (same >= 0) labels[same] = (text, draw.Rect);
            else labels.Add((text, draw.Rect));
        }
        foreach (var (text, at) in labels)
            sb.Append("overlay \"").Append(text).Append("\" at (").Append(at.x.ToString("0", CultureInfo.InvariantCulture))
                .Append(',').Append(at.y.ToString("0", CultureInfo.InvariantCulture)).AppendLine(")");
        sb.Append("message: ").Append(LastMessage());
        return sb.ToString();
    }

    /// <summary>The newest line the mod logged, without its level and prefix ("" when none).</summary>
    public static string LastMessage()
    {
        lock (Debug.Lines)
            for (int i = Debug.Lines.Count - 1; i >= 0; i--)
            {
                int at = Debug.Lines[i].IndexOf(LogPrefix, System.StringComparison.Ordinal);
                if (at >= 0) return Debug.Lines[i].Substring(at + LogPrefix.Length);
            }
        return "";
    }

    /// <summary>A control by its number in the last <c>screen</c>, or else the first visible
    /// control now open whose label or text contains <paramref name="what"/> (any case).</summary>
    public ScreenControl Find(string what)
    {
        if (int.TryParse(what, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
        {
            var c = last.FirstOrDefault(x => x.Number == n);
            if (c == null) throw new System.ArgumentException("no control [" + n + "]; run screen first");
            if (!c.Target || !c.Target.gameObject.activeInHierarchy) throw new System.ArgumentException("control [" + n + "] is gone; run screen again");
            return c;
        }
        return Collect(out _).FirstOrDefault(c => (c.Label.Length > 0 ? c.Label : c.Describe()).IndexOf(what, System.StringComparison.OrdinalIgnoreCase) >= 0)
            ?? throw new System.ArgumentException("no visible control matches \"" + what + "\"");
    }

    static IEnumerable<Canvas> Roots() =>
        Object.FindObjectsByType<Canvas>(FindObjectsSortMode.InstanceID).Where(c => c.isActiveAndEnabled && c.isRootCanvas);

    public static string Clean(string text)
    {
        text = Regex.Replace(text ?? "", "<[^>]*>", "");
        return Regex.Replace(text.Replace("\r", ""), "\\s*\n\\s*", " / ").Trim();
    }

    static bool Hidden(GameObject go) => go.GetComponents<CanvasGroup>().Any(g => g.enabled && g.alpha <= 0f);

    static bool Visible(TMP_Text t) => t && t.isActiveAndEnabled && Clean(t.text).Length > 0;

    static bool IsNumber(string s) => float.TryParse(Clean(s).TrimEnd('%', 'x', 'm', 's'), NumberStyles.Float, CultureInfo.InvariantCulture, out _);

    /// <summary>Visible texts under t, in hierarchy order, skipping hidden groups and, if given, one subtree.</summary>
    static IEnumerable<TMP_Text> Texts(Transform t, Transform skip = null)
    {
        if (t == skip || !t.gameObject.activeInHierarchy || Hidden(t.gameObject)) yield break;
        var own = t.GetComponent<TMP_Text>();
        if (Visible(own)) yield return own;
        foreach (Transform child in t)
            foreach (var x in Texts(child, skip)) yield return x;
    }

    /// <summary>The visible controls in hierarchy order with their labels; used gets the texts
    /// that serve as captions (and slider readouts).</summary>
    static List<ScreenControl> Collect(out HashSet<TMP_Text> used)
    {
        var found = new List<ScreenControl>();
        var taken = new HashSet<TMP_Text>();
        void Visit(Transform t)
        {
            if (!t.gameObject.activeInHierarchy || Hidden(t.gameObject)) return;
            var control = t.GetComponents<Selectable>().FirstOrDefault(s => s.isActiveAndEnabled && !(s is Scrollbar));
            if (control)
            {
                var c = new ScreenControl { Number = found.Count + 1, Target = control };
                var own = Texts(t).ToList();
                taken.UnionWith(own);
                if (control is Slider && t.parent != null)
                {
                    var near = Texts(t.parent, t).Where(x => !taken.Contains(x)).ToList();
                    var label = near.FirstOrDefault(x => !IsNumber(x.text));
                    if (label) { c.Label = Clean(label.text); taken.Add(label); }
                    taken.UnionWith(near.Where(x => x.transform.parent == t.parent && IsNumber(x.text)));
                }
                else if (!(control is TMP_InputField)) c.Label = string.Join(" · ", own.Select(x => Clean(x.text)));
                found.Add(c);
            }
            foreach (Transform child in t) Visit(child);
        }
        foreach (var canvas in Roots()) Visit(canvas.transform);
        used = taken;
        return found;
    }

    static void Walk(Transform t, int depth, Dictionary<GameObject, ScreenControl> controls, HashSet<TMP_Text> used, StringBuilder sb)
    {
        var go = t.gameObject;
        if (!go.activeInHierarchy || Hidden(go)) return;
        string line = null;
        if (controls.TryGetValue(go, out var c)) line = c.ToString();
        else if (go.GetComponent<TMP_Text>() is TMP_Text text && Visible(text) && !used.Contains(text)) line = Clean(text.text);
        if (line != null) sb.Append(' ', depth * 2).AppendLine(line);
        foreach (Transform child in t) Walk(child, line != null ? depth + 1 : depth, controls, used, sb);
    }
}
