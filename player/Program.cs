// The start: stands in for the Unity player. It loads a scene that Scenes builds, runs frames of
// the engine stand-in and plays the cabinet from commands on standard input, one a line:
// down KEY, up KEY, press KEY, wait SECONDS, board N, powerdown, show.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

static class Program
{
    [DllImport("SuperengineNative")]
    static extern void stub_queue_msg(int msg);

    [DllImport("SuperengineNative")]
    static extern void stub_lose_power(int lost);

    static int Main(string[] args)
    {
        Scenes.Register();
        World.LoadLevel(args.Length > 0 ? args[0] : "Preface");
        string line;
        while (!World.quit && (line = Console.ReadLine()) != null)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) { continue; }
            string arg = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "down": Input.SetKey(Key(arg), true); World.Step(); break;
                case "up": Input.SetKey(Key(arg), false); World.Step(); break;
                case "press": Input.SetKey(Key(arg), true); World.Step(); Input.SetKey(Key(arg), false); World.Step(); break;
                case "wait":
                    int frames = (int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) / World.frameTime);
                    for (int i = 0; i < frames && !World.quit; i++) { World.Step(); }
                    break;
                case "board": stub_queue_msg(Convert.ToInt32(arg, arg.StartsWith("0x") ? 16 : 10)); World.Step(); break;
                case "powerdown": stub_lose_power(1); World.Step(); break;
                case "show": Show(); break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }
        return 0;
    }

    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

    /// <summary>
    /// Prints each visible renderer and each GUI box, label and button of the last OnGUI pass,
    /// then a blank line.
    /// </summary>
    static void Show()
    {
        foreach (var go in World.Objects.Where(o => o.activeInHierarchy))
        {
            var r = go.renderer;
            if (r == null || !r.enabled) { continue; }
            var sprite = r as SpriteRenderer;
            var mesh = r as TextMesh;
            var gui = r as GUIText;
            string what = sprite != null ? sprite.sprite?.name : "\"" + (mesh != null ? mesh.text : gui.text) + "\"";
            float alpha = sprite != null ? sprite.color.a : mesh != null ? mesh.color.a : 1;
            if (what == null || what == "\"\"" || alpha <= 0) { continue; }
            Vector3 p = go.transform.position;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1} at {2:0.00}, {3:0.00}{4}",
                go.name, what, p.x, p.y, alpha < 1 ? string.Format(CultureInfo.InvariantCulture, " alpha {0:0.00}", alpha) : ""));
        }
        foreach (var d in GUI.drawn)
        {
            var c = d.contentColor;
            string color = c.r == 1 && c.g == 1 && c.b == 1 ? "" : c.r == 0 && c.g == 1 ? " [green]" : c.g == 0 ? " [red]" : " [yellow]";
            Console.WriteLine(d.kind + ": " + d.text + color);
        }
        Console.WriteLine();
    }
}
