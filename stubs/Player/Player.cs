// Stands in for Unity's player, the host program: it builds the scene, runs the frame loop, and
// takes typed commands on standard input that stand in for mouse and keyboard (one command a
// line; end of input quits). The commands are listed in the README.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public static class Player
{
    public static void Main(string[] args)
    {
        EngineHost.Init();
        SceneBuilder.Build();
        RunFor(0.5);

        string line;
        while (!EngineHost.QuitRequested && (line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (line == "quit")
                break;
            try
            {
                Execute(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
            RunFor(0.1);
        }
        EngineHost.Quit();
        Console.Out.Flush();
    }

    /// <summary>
    /// Runs frames for a time: the frame clock advances by a fixed step a frame, whatever the machine's
    /// load, so one command list gives the same frame times on every run. The frames keep pace with
    /// the real clock where they can, letting background work finish between them.
    /// </summary>
    private static void RunFor(double seconds)
    {
        const float step = 0.02f;
        var real = Stopwatch.StartNew();
        int frames = Math.Max(1, (int)Math.Round(seconds / step));
        for (int frame = 1; frame <= frames && !EngineHost.QuitRequested; frame++)
        {
            Thread.Sleep(Math.Max(0, (int)(frame * step * 1000 - real.ElapsedMilliseconds)));
            EngineHost.Tick(step);
            UIHost.Tick();
        }
    }

    private static void Execute(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string rest(int from) => string.Join(" ", words.Skip(from));
        switch (words[0])
        {
            case "click":
                UIHost.Click(Element(rest(1)));
                break;
            case "dblclick":
                if (words.Length > 2 && int.TryParse(words[words.Length - 1], out int row))
                    UIHost.DoubleClickRow(Collection(string.Join(" ", words.Skip(1).Take(words.Length - 2))), row);
                else
                    UIHost.DoubleClick(Element(rest(1)));
                break;
            case "set":
                UIHost.SetValue(Element(words[1]), rest(2));
                break;
            case "select":
                UIHost.SelectRows(Collection(words[1]), words[2].Split(',').Select(int.Parse).ToList());
                break;
            case "drag":
                UIHost.DragRow(Collection(words[1]), int.Parse(words[2]), Collection(words[3]), int.Parse(words[4]));
                break;
            case "pointer":
                Rect at = Element(words[1]).worldBound;
                Pointer(Element(words[1]), words[2], Coordinate(words[3], at.x, at.width), Coordinate(words[4], at.y, at.height), words.Length > 5 ? int.Parse(words[5]) : 0);
                break;
            case "wheel":
                UIHost.Wheel(Element(words[1]), Number(words[2]));
                break;
            case "key":
                Key(words[1], words.Length > 2 ? words[2] : null);
                break;
            case "hold":
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
                Input.SetKey(key, true);
                RunFor(Number(words[2]));
                Input.SetKey(key, false);
                break;
            case "wait":
                RunFor(Number(words[1]));
                break;
            case "dump":
                if (words.Length > 1)
                    Console.WriteLine(UIHost.Dump(Element(rest(1))));
                else
                    foreach (IPanel panel in UIHost.Panels)
                        Console.WriteLine(UIHost.Dump(panel.visualTree));
                break;
            case "scene":
                foreach (GameObject o in EngineHost.GameObjects)
                    Console.WriteLine($"{PathOf(o.transform)} [{o.tag}] {o.transform.position} {(o.activeInHierarchy ? "active" : "inactive")}{(o.GetComponent<Renderer>()?.sharedMaterial is Material m ? " " + m.name : "")} {o.transform.eulerAngles}");
                break;
            case "clipboard":
                Console.WriteLine(GUIUtility.systemCopyBuffer);
                break;
            case "chart":
                foreach (var chart in Resources.FindObjectsOfTypeAll<XCharts.Runtime.LineChart>())
                    foreach (var serie in chart.series)
                        Console.WriteLine($"{serie.serieName}{(chart.gameObject.activeInHierarchy ? "" : " (hidden)")}: " +
                            string.Join(" ", serie.data.Select(d => string.Format(CultureInfo.InvariantCulture, "{0:0.#},{1:0.##}", d.GetData(0), d.GetData(1)))));
                break;
            case "bounds":
                Rect b = Element(rest(1)).worldBound;
                Console.WriteLine($"{rest(1)} {b.x} {b.y} {b.width} {b.height}");
                break;
            case "screen":
                GameObject shown = EngineHost.GameObjects.FirstOrDefault(o => PathOf(o.transform) == rest(1)) ?? throw new ArgumentException("no object " + rest(1));
                Vector3 s = Camera.main.WorldToScreenPoint(shown.transform.position);
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1:0} {2:0}", rest(1), s.x, Screen.height - s.y));
                break;
            default:
                Console.WriteLine("! unknown command: " + words[0]);
                break;
        }
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>A screen coordinate, or with "%" a share of the element's width or height from its edge.</summary>
    private static float Coordinate(string text, float start, float size) =>
        text.EndsWith("%") ? start + size * Number(text.TrimEnd('%')) / 100 : Number(text);

    /// <summary>
    /// An element by name, or else by the text it shows; where several match, the one in the
    /// topmost displayed subtree. "Parent/Child" looks inside a parent.
    /// </summary>
    private static VisualElement Element(string path)
    {
        // "LIST/ROW[/FIELD]": row ROW of the list or tree in LIST, and the row's FIELD-th toggle, text field or dropdown
        var cell = System.Text.RegularExpressions.Regex.Match(path, @"^(.+?)/(\d+)(?:/(\d+))?$");
        if (cell.Success)
        {
            VisualElement row = UIHost.Row(Collection(cell.Groups[1].Value), int.Parse(cell.Groups[2].Value));
            return cell.Groups[3].Success
                ? UIHost.Walk(row).Where(e => e is Toggle || e is TextField || e is DropdownField).ElementAt(int.Parse(cell.Groups[3].Value))
                : row;
        }
        // "NAME[N]": the N-th displayed match from the top of the tree, where several share a name
        var nth = System.Text.RegularExpressions.Regex.Match(path, @"^(.+)\[(\d+)\]$");
        if (nth.Success)
            return UIHost.FindAll(nth.Groups[1].Value).Where(UIHost.IsDisplayed).Reverse().ElementAt(int.Parse(nth.Groups[2].Value));
        return UIHost.Find(path) ?? throw new ArgumentException("no element " + path);
    }

    private static BaseVerticalCollectionView Collection(string path)
    {
        VisualElement e = Element(path);
        return UIHost.CollectionOf(e) ?? e.Q<BaseVerticalCollectionView>() ?? throw new ArgumentException(path + " is not a list");
    }

    private static void Pointer(VisualElement target, string phase, float x, float y, int button)
    {
        var position = new Vector2(x, y);
        Input.SetMousePosition(new Vector3(x, Screen.height - y, 0));
        switch (phase)
        {
            case "down":
                Input.SetMouseButton(button, true);
                UIHost.PointerDown(target, position, button);
                break;
            case "move":
                UIHost.PointerMove(target, position);
                break;
            case "up":
                Input.SetMouseButton(button, false);
                UIHost.PointerUp(target, position, button);
                break;
            default:
                throw new ArgumentException("pointer phase is down, move or up");
        }
    }

    /// <summary>An action of the input actions: pressed and released, or only one of the two.</summary>
    private static void Key(string name, string phase)
    {
        InputAction action = InputSystem.ListEnabledActions().LastOrDefault(a => a.name == name)
            ?? throw new ArgumentException("no enabled action " + name);
        if (phase != "up")
            action.Trigger();
        if (phase != "down")
            action.Release();
    }

    private static string PathOf(Transform t)
    {
        return t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
    }
}
