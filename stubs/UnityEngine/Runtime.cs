// Stand-in for the Unity engine's runtime services (namespace UnityEngine): clock, keyboard, GUI
// record, application, preferences file and local file reads. Not Unity's code: the start sets the
// keys and reads what the GUI drew.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return (float)World.time; } }
        public static float deltaTime { get { return World.frameTime; } }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static bool showCursor = true;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    /// <summary>Keys held in this frame and the last; the start sets them between frames.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> previous = new HashSet<KeyCode>();

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) { held.Add(key); } else { held.Remove(key); }
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && previous.Contains(key); }

        internal static KeyCode FirstKeyDown() { return held.Except(previous).FirstOrDefault(); }
        internal static KeyCode FirstKeyUp() { return previous.Except(held).FirstOrDefault(); }
        internal static void EndFrame() { previous = new HashSet<KeyCode>(held); }
    }

    public enum EventType { KeyDown = 4, KeyUp = 5, Repaint = 7 }

    /// <summary>One event a frame: KeyDown for a key pressed in it, else KeyUp for one released, else Repaint.</summary>
    public class Event
    {
        public EventType type;
        public KeyCode keyCode;
        public static Event current { get; internal set; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public TextAnchor alignment;
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
    }

    /// <summary>
    /// Draws nothing: each box, label and button of the last OnGUI pass is recorded with its text
    /// and content colour.
    /// </summary>
    public static class GUI
    {
        public struct Drawn
        {
            public string kind, text;
            public Color contentColor;
        }

        public static GUISkin skin;
        public static int depth;
        public static Color color;
        public static Color contentColor;
        public static List<Drawn> drawn { get; private set; } = new List<Drawn>();

        internal static void Begin()
        {
            drawn = new List<Drawn>();
            var key = Input.FirstKeyDown();
            var up = Input.FirstKeyUp();
            Event.current = key != KeyCode.None ? new Event { type = EventType.KeyDown, keyCode = key }
                : new Event { type = up == KeyCode.None ? EventType.Repaint : EventType.KeyUp, keyCode = up };
        }

        internal static void Reset()
        {
            color = contentColor = Color.white;
            depth = 0;
        }

        static void Record(string kind, string text) { drawn.Add(new Drawn { kind = kind, text = text, contentColor = contentColor }); }

        public static void Box(Rect position, string text) { Record("box", text); }
        public static void Label(Rect position, string text) { Record("label", text); }
        public static bool Button(Rect position, string text) { Record("button", text); return false; }
    }

    public static class Application
    {
        public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static void LoadLevel(string name) { World.RequestLevel(name); }
        public static void Quit() { World.RequestQuit(); }
    }

    /// <summary>Reads a local file at once.</summary>
    public class WWW
    {
        public string text { get; private set; }
        public bool isDone { get { return true; } }
        public WWW(string url) { text = File.ReadAllText(url); }
    }

    /// <summary>Integers kept in a text file, one "key=value" a line, read at first use.</summary>
    public static class PlayerPrefs
    {
        public static string path = "PlayerPrefs.txt";
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = !File.Exists(path) ? new Dictionary<string, int>() : File.ReadAllLines(path)
                        .Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            int v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { Values[key] = value; }

        public static void Save() { File.WriteAllLines(path, Values.Select(p => p.Key + "=" + p.Value)); }
    }
}
