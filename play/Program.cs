// The start: builds the game's scene and runs its frames as a run file says (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        // A missing run file path ends with exit code 2 before anything is built; a full run
        // returns 0.
        if (args.Length < 1) { Console.Error.WriteLine("usage: dotnet run --project play -- RUN.txt [harness]"); return 2; }
        // The run file is parsed before Engine.Boot, so a line whose first word is not an integer
        // throws before any scene exists.
        var commands = Parse(File.ReadAllLines(args[0]));
        // Only a second argument of exactly "harness" picks the small harness scene; any other or
        // none builds the main scene.
        Engine.Boot(args.Length > 1 && args[1] == "harness" ? Harness.Build : Scene.Build);
        Run(commands);
        return 0;
    }

    /// <summary>
    /// Each line reads "frame verb rest", and anything after '#' is dropped. The split is capped at
    /// three parts, so the rest keeps its spaces: "40 move 100 200" becomes (40, "move", "100
    /// 200"). A line needs at least a frame and a verb.
    /// </summary>
    public static List<(int frame, string verb, string arg)> Parse(IEnumerable<string> lines)
    {
        var list = new List<(int, string, string)>();
        foreach (var raw in lines)
        {
            var line = raw.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            list.Add((int.Parse(parts[0]), parts[1], parts.Length > 2 ? parts[2] : ""));
        }
        // OrderBy is a stable sort, so commands for the same frame keep their file order, and Run
        // applies them in that order.
        return list.OrderBy(c => c.Item1).ToList();
    }

    /// <summary>Runs frames up to the last command (or quit): input before a frame, dump after it.</summary>
    public static void Run(List<(int frame, string verb, string arg)> commands)
    {
        // The run ends at the highest frame named. An empty command list gives 0, so no frame is
        // stepped.
        int last = commands.Count == 0 ? 0 : commands.Max(c => c.frame);
        while (Engine.frameCount < last && !Engine.quitRequested)
        {
            // This is the number the coming Step will reach. Its input commands are applied before
            // stepping, so the frame sees them.
            int frame = Engine.frameCount + 1;
            var now = commands.Where(c => c.frame == frame).ToList();
            foreach (var (_, verb, arg) in now)
            {
                // Only input verbs act here. "dump" and "quit" are handled after the step, and any
                // other verb does nothing.
                if (verb == "press") InputSystem.Press(arg);
                else if (verb == "release") InputSystem.Release(arg);
                else if (verb == "click") Click(arg);
                else if (verb == "move")
                {
                    // The argument is "x y". Invariant culture makes "12.5" parse the same on
                    // every machine locale.
                    var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                    InputSystem.SetMousePosition(new Vector2(xy[0], xy[1]));
                }
                else if (verb == "unplug") InputSystem.RemoveDevice(InputSystem.devices.LastOrDefault(d => $"<{d.GetType().Name}>" == arg));
            }
            // A dump on the same frame is written after this step, so it shows that frame's
            // result.
            Engine.Step();
            if (now.Any(c => c.verb == "dump")) Console.Out.Write(Dump());
            // Quit still lets that frame's dump print, then stops before the last command frame if
            // it is earlier.
            if (now.Any(c => c.verb == "quit")) break;
        }
    }

    /// <summary>What the EventSystem does on a pointer click on the named object: down (selects), up, click, up the hierarchy.</summary>
    public static void Click(string name)
    {
        // GameObject.Find only returns active objects, so a click on a hidden object only logs the
        // warning.
        var go = GameObject.Find(name);
        if (go == null) { Debug.LogWarning($"click: no active object named {name}"); return; }
        // One event data object is shared by down, up and click, as a real pointer press would
        // share it.
        var data = new PointerEventData(EventSystem.current);
        // ExecuteHierarchy walks up from go to the first object with a matching handler, so
        // clicking a button's label reaches the button.
        ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
    }

    /// <summary>The screen as text: each active object in hierarchy order with its position and what a player sees of it.</summary>
    public static string Dump()
    {
        var sb = new System.Text.StringBuilder($"--- frame {Engine.frameCount} ---\n");
        void Walk(Transform t, int depth)
        {
            // activeSelf is tested here, and returning stops the recursion, so an inactive object
            // hides its whole subtree.
            if (!t.gameObject.activeSelf) return;
            // UI objects report anchoredPosition in canvas units; all other objects report their
            // world position.
            var p = t is RectTransform rt ? (Vector3)rt.anchoredPosition : t.position;
            var seen = new List<string>();
            foreach (var c in t.GetComponents<Component>())
            {
                // shown remembers the count before this component. The disabled check below then
                // rewrites only the entry this component added, keeping its first word: "sprite
                // a=1.00" becomes "sprite off".
                int shown = seen.Count;
                switch (c)
                {
                    // Newlines in the text are escaped, so each object stays on one dump line.
                    case TMP_Text text: seen.Add($"text \"{text.text?.Replace("\n", "\\n")}\" a={text.alpha:F2}"); break;
                    // The _Slider value is added only when the image's material has that property,
                    // such as the boss shield gauge.
                    case Image img: seen.Add($"image fill={img.fillAmount:F2} a={img.color.a:F2}"
                        + (img.material.HasProperty("_Slider") ? $" _Slider={img.material.GetFloat("_Slider"):F2}" : "")); break;
                    case Slider s: seen.Add($"slider {s.value:F2}"); break;
                    case CanvasGroup cg: seen.Add($"group a={cg.alpha:F2}"); break;
                    case Button b: seen.Add(b.interactable ? "button" : "button (off)"); break;
                    case SpriteRenderer sr: seen.Add($"sprite a={sr.color.a:F2}"); break;
                    // no physics runs: a body and its joints show the values the scripts set
                    case Rigidbody2D rb: seen.Add($"body drag={rb.drag:F2}"); break;
                    // Any joint type prints its own type name, for example "SpringJoint2D on", or
                    // "SpringJoint2D off" once disabled.
                    case Joint2D j: seen.Add($"{j.GetType().Name} on"); break;
                    case PlayerManager pm: seen.Add($"state {pm.gameState.Value}"); break;
                    case Volume v when v.profile != null && v.profile.TryGet(out DepthOfField dof): seen.Add($"dof focus={dof.focusDistance.value:F2}"); break;
                }
                // a disabled component shows nothing of itself
                if (seen.Count > shown && (c is Behaviour { enabled: false } || c is Renderer { enabled: false })) seen[shown] = seen[shown].Split(' ')[0] + " off";
            }
            // Indentation is two spaces per depth, and the position is rounded to one decimal.
            sb.Append(new string(' ', depth * 2)).Append(t.gameObject.name).Append($" ({p.x:F1}, {p.y:F1})");
            var scale = $"({t.localScale.x:F2}, {t.localScale.y:F2}, {t.localScale.z:F2})";
            // Scale is compared after rounding to two decimals, so a scale of 1.004 is not
            // printed.
            if (scale != "(1.00, 1.00, 1.00)") sb.Append(" scale ").Append(scale);
            if (seen.Count > 0) sb.Append(" ").Append(string.Join(", ", seen));
            sb.Append('\n');
            foreach (Transform ch in t) Walk(ch, depth + 1);
        }
        // The roots are copied to an array before walking.
        foreach (var root in Engine.Roots().ToArray()) Walk(root.transform, 0);
        return sb.ToString();
    }
}
