// Host example: the engine's part around the client. It runs the frame loop, takes input lines from standard input
// (each executed on the main loop) and prints what a user would see on the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Vuplex.WebView;

namespace Example
{
    public static class Host
    {
        public const string Help = "click|hover|leave TARGET, type|submit TARGET TEXT, toggle TARGET on|off, slide TARGET VALUE, " +
            "choose TARGET OPTION, key ACTION [shift], lclick X Y, drag DX DY, scroll N, wait SECONDS, screen, quit";

        static bool quit;

        // Loads Init and runs the loop until quit (or the end of the input), executing each line between frames.
        public static int Run(TextReader input)
        {
            var lines = new ConcurrentQueue<string>();
            bool ended = false;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                }
                ended = true;
            }) { IsBackground = true };
            reader.Start();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Init");
            return EngineHost.Run(() =>
            {
                while (lines.TryDequeue(out string line))
                {
                    Execute(line);
                    if (quit) return false;
                }
                if (ended && lines.IsEmpty)
                {
                    Application.Quit(0);
                }
                return true;
            });
        }

        // Executes one input line on the main loop and returns what it printed.
        public static string Execute(string line)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(LoopContext());
            try
            {
                string output = Command(line.Trim());
                if (output.Length > 0)
                {
                    Console.Out.WriteLine(output);
                    Console.Out.Flush();
                }
                return output;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return e.Message;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static string Command(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "":
                    return "";
                case "screen":
                    return Screen();
                case "quit":
                    quit = true;
                    Application.Quit(0);
                    return "bye";
                case "wait":
                    EngineHost.RunFor(Number(args[0]));
                    return "";
                case "click":
                    return Click(rest);
                case "hover":
                case "leave":
                    var hovered = Find(rest);
                    if (hovered == null) return NotFound(rest);
                    HostInput.pointerOverUI = verb == "hover";
                    if (verb == "hover") HostInput.Enter(hovered); else HostInput.Exit(hovered);
                    return "";
                case "type":
                case "submit":
                    var (fieldName, text) = Split(rest);
                    var field = Find(fieldName)?.GetComponentInParent<TMP_InputField>();
                    if (field == null) return NotFound(fieldName);
                    bool done = verb == "type" ? TMPHost.Type(field, text) : TMPHost.Submit(field, text);
                    return done ? "" : fieldName + " takes no input";
                case "toggle":
                    var (toggleName, state) = Split(rest);
                    var toggle = Find(toggleName)?.GetComponentInParent<Toggle>();
                    if (toggle == null) return NotFound(toggleName);
                    if (toggle.isOn != (state == "on")) HostInput.Click(toggle.gameObject);
                    return "";
                case "slide":
                    var (sliderName, value) = Split(rest);
                    var slider = Find(sliderName)?.GetComponentInParent<Slider>();
                    if (slider == null) return NotFound(sliderName);
                    slider.value = Number(value);
                    return "";
                case "choose":
                    var (dropdownName, option) = Split(rest);
                    var dropdown = Find(dropdownName)?.GetComponentInParent<TMP_Dropdown>();
                    if (dropdown == null) return NotFound(dropdownName);
                    int index = dropdown.options.FindIndex(o => o.text == option);
                    if (index < 0) return "no option " + option + " in " + dropdownName;
                    dropdown.value = index;
                    return "";
                case "key":
                    bool shift = args.Length > 1 && args[1] == "shift";
                    Input.HostSetKey(KeyCode.LeftShift, shift);
                    int performed = InputAction.HostPerform(args[0]);
                    Input.HostSetKey(KeyCode.LeftShift, false);
                    EngineHost.Step();
                    return performed > 0 ? "" : "no enabled action " + args[0];
                case "lclick":
                    HostInput.pointerOverUI = false;
                    Input.HostMouse(new Vector3(Number(args[0]), Number(args[1]), 0));
                    Input.HostButton(0, true);
                    Input.HostButton(0, false);
                    EngineHost.Step();
                    return "";
                case "drag":
                    HostInput.pointerOverUI = false;
                    Input.HostButton(1, true);
                    EngineHost.Step();
                    Input.HostMouse(Input.mousePosition + new Vector3(Number(args[0]), Number(args[1]), 0));
                    EngineHost.Step();
                    Input.HostButton(1, false);
                    EngineHost.Step();
                    return "";
                case "scroll":
                    HostInput.pointerOverUI = false;
                    Input.HostScroll(new Vector2(0, Number(args[0])));
                    EngineHost.Step();
                    return "";
                default:
                    return "unknown command " + verb + "; lines: " + Help;
            }
        }

        static string Click(string target)
        {
            var go = Find(target);
            if (go != null)
            {
                HostInput.pointerOverUI = true;
                return HostInput.Click(go) ? "" : "nothing to click at " + target;
            }
            if (GUI.HostDraws.Any(d => d.kind == "button" && d.text == target))
            {
                GUI.HostClick(target);
                EngineHost.Step();
                return "";
            }
            return NotFound(target);
        }

        static string NotFound(string target) => "no " + target + " on the screen";

        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // "TARGET REST" or "\"TARGET WITH SPACES\" REST".
        static (string, string) Split(string rest)
        {
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                return (rest.Substring(1, end - 1), rest.Substring(end + 1).Trim());
            }
            int space = rest.IndexOf(' ');
            return space < 0 ? (rest, "") : (rest.Substring(0, space), rest.Substring(space + 1));
        }

        // Every active object on the screen, parents first.
        public static IEnumerable<GameObject> Visible()
        {
            var stack = new Stack<GameObject>(EngineHost.SceneRoots().Reverse());
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                if (go == null || !go.activeInHierarchy) continue;
                yield return go;
                for (int i = go.transform.childCount - 1; i >= 0; i--)
                {
                    stack.Push(go.transform.GetChild(i).gameObject);
                }
            }
        }

        // A target is a path (a/b/c), an object's name, or the text a visible label shows.
        public static GameObject Find(string target)
        {
            var visible = Visible().ToList();
            if (target.Contains('/'))
            {
                return visible.FirstOrDefault(go => ("/" + PathOf(go)).EndsWith("/" + target.Trim('/')));
            }
            return visible.FirstOrDefault(go => go.name == target)
                ?? visible.FirstOrDefault(go => Shown(go) == target)
                ?? visible.FirstOrDefault(go => string.Equals(Shown(go), target, StringComparison.OrdinalIgnoreCase));
        }

        static string PathOf(GameObject go)
        {
            var parent = go.transform.parent;
            return parent == null ? go.name : PathOf(parent.gameObject) + "/" + go.name;
        }

        // The text a label on this object shows, rich-text tags removed.
        static string Shown(GameObject go)
        {
            var tmp = go.GetComponent<TMP_Text>();
            if (tmp != null && tmp.isActiveAndEnabled) return Plain(tmp.text);
            var text = go.GetComponent<Text>();
            return text != null && text.isActiveAndEnabled ? Plain(text.text) : null;
        }

        static string Plain(string s) => Regex.Replace(Regex.Replace(s ?? "", "<[^>]*>", ""), @"\s*\n\s*", " / ").Trim();

        // What a user sees: the active UI, the web views, the OnGUI labels and buttons, and the toasts.
        public static string Screen()
        {
            var sb = new StringBuilder("--- screen ---\n");
            var skip = new HashSet<GameObject>();
            foreach (var go in Visible())
            {
                var parent = go.transform.parent;
                if (parent != null && skip.Contains(parent.gameObject))
                {
                    skip.Add(go);
                    continue;
                }
                string line = Describe(go, out bool whole);
                if (whole) skip.Add(go);
                if (line != null) sb.Append(' ', 2 * Depth(go)).Append(line).Append('\n');
            }
            sb.Append(WorldScene.Dump());
            foreach (var (kind, text) in GUI.HostDraws)
            {
                sb.Append("gui ").Append(kind).Append(": ").Append(Plain(text)).Append('\n');
            }
            foreach (var toast in ToastNotification.Visible())
            {
                sb.Append("toast ").Append(toast).Append('\n');
            }
            return sb.Append("---").ToString();
        }

        static int Depth(GameObject go) => go.transform.parent == null ? 0 : 1 + Depth(go.transform.parent.gameObject);

        // One line for an element a user sees (null for a plain container); whole when its children belong to it.
        static string Describe(GameObject go, out bool whole)
        {
            whole = true;
            var field = go.GetComponent<TMP_InputField>();
            if (field != null && field.isActiveAndEnabled)
                return $"field {go.name}: \"{field.text}\"{(field.isFocused ? " (focused)" : "")}";
            var dropdown = go.GetComponent<TMP_Dropdown>();
            if (dropdown != null && dropdown.isActiveAndEnabled)
                return $"dropdown {go.name}: {(dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : "")} " +
                    $"[{string.Join(" | ", dropdown.options.Select(o => o.text))}]";
            var slider = go.GetComponent<Slider>();
            if (slider != null && slider.isActiveAndEnabled)
                return $"slider {go.name}: {slider.value.ToString(CultureInfo.InvariantCulture)}";
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null && toggle.isActiveAndEnabled)
                return $"toggle {go.name}: {(toggle.isOn ? "on" : "off")} {Labels(go)}";
            var button = go.GetComponent<Button>();
            if (button != null && button.isActiveAndEnabled)
                return $"button {go.name}: {Labels(go)}{(button.interactable ? "" : " (disabled)")}";
            var web = go.GetComponent<CanvasWebViewPrefab>();
            if (web != null && web.isActiveAndEnabled)
                return $"webview {go.name}: {string.Join(" ", new[] { web.WebView?.Url, Page(web.WebView?.Content) }.Where(s => !string.IsNullOrEmpty(s)))}";
            whole = false;
            if (go.GetComponent<EventTrigger>() != null)
                return $"item {go.name} ({ColorName(go.GetComponent<Graphic>()?.color ?? Color.clear)})";
            var tmp = go.GetComponent<TMP_Text>();
            if (tmp != null && tmp.isActiveAndEnabled && tmp.text != "")
                return $"text {go.name}: {Plain(tmp.text)}{(tmp.color != Color.white ? " (" + ColorName(tmp.color) + ")" : "")}";
            var text = go.GetComponent<Text>();
            if (text != null && text.isActiveAndEnabled && text.text != "")
                return $"text {go.name}: {Plain(text.text)}";
            return null;
        }

        // A page's visible text: the body without its tags.
        static string Page(string html) => html == null ? null
            : Regex.Replace(Regex.Replace(Regex.Replace(html, @"(?is)<(head|script|style)\b.*?</\1>", " "), "<[^>]*>", " "), @"\s+", " ").Trim();

        static string Labels(GameObject go) => string.Join(" ", go.GetComponentsInChildren<TMP_Text>().Select(t => Plain(t.text)));

        static string ColorName(Color c)
        {
            foreach (var (name, named) in new[] { ("white", Color.white), ("black", Color.black), ("red", Color.red),
                ("blue", Color.blue), ("green", Color.green), ("grey", Color.gray), ("yellow", Color.yellow) })
            {
                if (Mathf.Approximately(c.r, named.r) && Mathf.Approximately(c.g, named.g) && Mathf.Approximately(c.b, named.b) && Mathf.Approximately(c.a, named.a))
                    return name;
            }
            return "#" + string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => ((int)Mathf.Round(Mathf.Clamp01(v) * 255)).ToString("X2")));
        }

        // The main loop's synchronization context, so that continuations of what a line starts run on the loop.
        static SynchronizationContext LoopContext()
        {
            SynchronizationContext loop = SynchronizationContext.Current;
            EngineHost.Run(() =>
            {
                loop = SynchronizationContext.Current;
                return false;
            });
            return loop;
        }
    }
}
