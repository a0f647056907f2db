// The host's console (example): the commands through which the game is played here (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameConsole
{
    /// <summary>
    /// Stays at -1 until the first "wait", so Waiting starts false because realtimeSinceStartup is
    /// never negative.
    /// </summary>
    float waitUntil = -1;

    /// <summary>
    /// Uses real time rather than scaled time, so a paused or slowed game does not stretch a
    /// "wait".
    /// </summary>
    public bool Waiting => Time.realtimeSinceStartup < waitUntil;

    /// <summary>
    /// With visibleOnly false, inactive objects are included and the CanvasGroup.IsVisible check is
    /// skipped; that is how "inspect" reaches hidden objects.
    /// </summary>
    static IEnumerable<GameObject> All(bool visibleOnly) =>
        Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(!visibleOnly)).Select(t => t.gameObject).Where(g => !visibleOnly || CanvasGroup.IsVisible(g));

    /// <summary>
    /// Full hierarchy path from the root, for example "Canvas/RoomMenu/Back".
    /// </summary>
    static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

    /// <summary>Objects named NAME, at the end of a path NAME, or showing NAME in a text inside them;
    /// NAME#N picks the Nth of several that share a name.</summary>
    static List<GameObject> Find(string name, bool visibleOnly = true)
    {
        // "Back#2" picks the second "Back" in hierarchy order; N counts from 1, and an N past the
        // end gives an empty list.
        var numbered = System.Text.RegularExpressions.Regex.Match(name, @"^(.+)#(\d+)$");
        if (numbered.Success)
            return Find(numbered.Groups[1].Value, visibleOnly).Skip(int.Parse(numbered.Groups[2].Value) - 1).Take(1).ToList();
        var all = All(visibleOnly).ToList();
        // The leading "/" on both sides makes "Back" match only a whole last segment and not
        // "FeedBack", while "RoomMenu/Back" matches a path suffix.
        var found = all.Where(g => ("/" + PathOf(g)).EndsWith("/" + name)).ToList();
        // Text is searched only when no name matched. Every ancestor of a matching text also
        // matches, outermost first, which lets Click skip plain containers and reach the button
        // that wraps the label.
        if (found.Count == 0)
            found = all.Where(g => g.GetComponentsInChildren<TMP_Text>().Any(t => t.text == name && (!visibleOnly || CanvasGroup.IsVisible(t.gameObject)))).ToList();
        return found;
    }

    /// <summary>
    /// First text in the object or its children, quoted after a space; empty when there is none.
    /// </summary>
    static string Label(GameObject go) => go.GetComponentInChildren<TMP_Text>() is TMP_Text t ? $" \"{t.text}\"" : "";

    public void Execute(string line)
    {
        // Splits into at most two parts, so the rest keeps its inner spaces, for example "type
        // ChatInput hello world".
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        var rest = parts.Length > 1 ? parts[1] : "";
        switch (parts[0])
        {
            case "look": Look(); break;
            case "click": Click(rest); break;
            case "type": Type(rest); break;
            case "set": Set(rest); break;
            case "point": Point(rest); break;
            case "key":
                // A press queued straight after a release, as one tap.
                var key = Key(rest);
                Input.Queue(key, true);
                Input.Queue(key, false);
                break;
            // The key stays down until a matching "release".
            case "hold": Input.Queue(Key(rest), true); break;
            case "release": Input.Queue(Key(rest), false); break;
            case "axis":
                // Splits at the last space, so the axis name may contain spaces. The value is
                // parsed invariantly, so it takes "0.5" and not "0,5".
                int cut = rest.LastIndexOf(' ');
                Input.SetAxis(rest[..cut], float.Parse(rest[(cut + 1)..], CultureInfo.InvariantCulture));
                break;
            // Seconds from now. A new "wait" replaces the previous one instead of adding to it.
            case "wait": waitUntil = Time.realtimeSinceStartup + float.Parse(rest, CultureInfo.InvariantCulture); break;
            case "inspect": Inspect(rest); break;
            case "quit": Engine.quitting = true; break;
            default: Console.WriteLine($"[console] unknown command: {parts[0]}"); break;
        }
    }

    /// <summary>
    /// Case-insensitive KeyCode name; surrounding spaces are ignored.
    /// </summary>
    static KeyCode Key(string name) => Enum.Parse<KeyCode>(name.Trim(), true);

    /// <summary>
    /// Prints one line per recognised component, so a button can print both its image and its
    /// button line. Texts inside a Selectable are left out because the control's own line already
    /// shows them.
    /// </summary>
    static void Look()
    {
        Console.WriteLine("== screen ==");
        foreach (var go in All(true))
            foreach (var c in go.GetComponents<Component>())
            {
                string text = c switch
                {
                    TMP_InputField f => $"input {go.name}: \"{f.text}\"{(f.interactable ? "" : " (not interactable)")}",
                    TMP_Dropdown d => $"dropdown {go.name}: {(d.options.Count > d.value ? d.options[d.value].text : "")} ({d.value}){(d.interactable ? "" : " (not interactable)")}",
                    Slider s => $"slider {go.name}: {s.value.ToString("0.###", CultureInfo.InvariantCulture)}{(s.interactable ? "" : " (not interactable)")}",
                    Toggle t => $"toggle {go.name}: {(t.isOn ? "on" : "off")}{(t.IsInteractable() ? "" : " (not interactable)")}",
                    Button b => $"button {go.name}{Label(go)}{(b.IsInteractable() ? "" : " (not interactable)")}",
                    TMP_Text t when t.GetComponentInParent<Selectable>() == null && t.text.Length > 0 => $"text {go.name}: {t.text}",
                    Image i when i.enabled => $"image {go.name}: {(i.sprite ? i.sprite.name : "none")}{(i.fillAmount < 1 ? " fill " + i.fillAmount.ToString("0.##", CultureInfo.InvariantCulture) : "")} {ColorText(i.color)}",
                    _ => null,
                };
                if (text != null) Console.WriteLine(text);
            }
        Console.WriteLine("== end ==");
    }

    /// <summary>
    /// Channels are truncated, not rounded: 0.5 gives 127, which is "7F". Alpha is appended only
    /// below 1, for example (1, 1, 1, 0.5) prints "#FFFFFF7F".
    /// </summary>
    static string ColorText(Color c) => $"#{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}{(c.a < 1 ? ((int)(c.a * 255)).ToString("X2") : "")}";

    static T One<T>(string name) where T : Component
    {
        // First found object that carries a T. The message and the null return are how callers
        // learn of a miss.
        var c = Find(name).Select(g => g.GetComponent<T>()).FirstOrDefault(x => x != null);
        if (c == null) Console.WriteLine($"[console] no visible {typeof(T).Name} named {name}");
        return c;
    }

    static void Click(string name)
    {
        // Only an interactable Selectable is clicked. Its click handlers are called directly with
        // fresh event data, so nothing drawn over the target can intercept the click.
        var target = Find(name).FirstOrDefault(g => g.GetComponent<Selectable>() is Selectable s && s.IsInteractable());
        if (target == null)
        {
            Console.WriteLine($"[console] no visible, interactable button or toggle named {name}");
            return;
        }
        var data = new PointerEventData(EventSystem.current);
        foreach (var h in target.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
    }

    static void Type(string rest)
    {
        // Text after the field name replaces the whole content; with no text the field is cleared.
        var parts = rest.Split(' ', 2);
        var field = One<TMP_InputField>(parts[0]);
        if (field == null) return;
        field.text = parts.Length > 1 ? parts[1] : "";
        // Fired by hand so that listeners see a finished edit, as if the user had submitted the
        // field.
        field.onEndEdit.Invoke(field.text);
    }

    static void Set(string rest)
    {
        // Splits at the last space, so control names may contain spaces. A toggle value must be
        // "true" or "false" in any letter case.
        int cut = rest.LastIndexOf(' ');
        string name = rest[..cut], value = rest[(cut + 1)..];
        var go = Find(name).FirstOrDefault(g => g.GetComponent<Selectable>() != null);
        // A Button or any other Selectable falls to the message, as does a miss.
        switch (go?.GetComponent<Selectable>())
        {
            case Slider s: s.value = float.Parse(value, CultureInfo.InvariantCulture); break;
            case Toggle t: t.isOn = bool.Parse(value); break;
            case TMP_Dropdown d: d.value = int.Parse(value); break;
            default: Console.WriteLine($"[console] no visible slider, toggle or dropdown named {name}"); break;
        }
    }

    static void Point(string rest)
    {
        int cut = rest.LastIndexOf(' ');
        string name = rest[..cut], kind = rest[(cut + 1)..];
        var go = Find(name).FirstOrDefault();
        if (go == null) { Console.WriteLine($"[console] nothing visible named {name}"); return; }
        var data = new PointerEventData(EventSystem.current);
        // Any kind other than enter, exit or click does nothing.
        switch (kind)
        {
            case "enter": foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data); break;
            case "exit": foreach (var h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data); break;
            case "click": foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data); break;
        }
    }

    static void Inspect(string name)
    {
        // Searches hidden and inactive objects too.
        var found = Find(name, false);
        int slash = name.IndexOf('/');
        // Only when no object matched, "Mixer/Param" loads the mixer named before the slash from
        // Resources and reads its exposed parameter. A leading slash is never treated as a mixer
        // name.
        if (found.Count == 0 && slash > 0 && Resources.Load(name[..slash]) is UnityEngine.Audio.AudioMixer mixer && mixer.GetFloat(name[(slash + 1)..], out var level))
            Console.WriteLine($"inspect {name}: {level.ToString("0.##", CultureInfo.InvariantCulture)}");
        else if (found.Count == 0) Console.WriteLine($"[console] nothing named {name}");
        foreach (var go in found)
        {
            var r = go.GetComponent<Renderer>();
            var texture = r != null && r.material != null && r.material.mainTexture != null ? $" texture {r.material.mainTexture.name}" : "";
            var weight = go.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>() is { } v ? " weight " + v.weight.ToString("0.##", CultureInfo.InvariantCulture) : "";
            // Position and rotation are in world space.
            Console.WriteLine($"inspect {PathOf(go)}: {(go.activeInHierarchy ? "active" : "inactive")} position {go.transform.position} rotation {go.transform.eulerAngles}{texture}{weight}");
        }
    }
}
