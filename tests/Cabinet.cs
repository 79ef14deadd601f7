using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Runs the start (the Player apphost, beside which lies the online updater stand-in) in a folder
/// of its own and plays it with typed commands, as a user would; Show returns what one `show` printed.
/// </summary>
sealed class Cabinet : IDisposable
{
    public const string Fire = "10";
    readonly Process process;
    readonly StringBuilder log = new StringBuilder();
    public readonly string dir = Directory.CreateTempSubdirectory("cabinet").FullName;

    public Cabinet(string scene = "Game", bool board = true)
    {
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Player"))
        {
            WorkingDirectory = dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.ArgumentList.Add(scene);
        if (!board) { start.Environment["SUPERENGINE_NO_BOARD"] = "1"; }
        process = Process.Start(start);
    }

    public Cabinet Send(params string[] commands)
    {
        foreach (var c in commands) { process.StandardInput.WriteLine(c); }
        return this;
    }

    /// <summary>Everything printed so far, screens and log lines alike.</summary>
    public string Log { get { return log.ToString(); } }

    public string Show()
    {
        Send("show");
        var screen = new StringBuilder();
        string line;
        while ((line = process.StandardOutput.ReadLine()) != null && line != "") { screen.AppendLine(line); }
        log.Append(screen);
        return screen.ToString();
    }

    /// <summary>Ends the input and returns what was printed after the last screen.</summary>
    public string Finish()
    {
        process.StandardInput.Close();
        string rest = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        log.Append(rest);
        return rest;
    }

    public bool HasExited { get { return process.WaitForExit(2000); } }

    public Dictionary<string, int> Prefs()
    {
        string path = Path.Combine(dir, "PlayerPrefs.txt");
        return !File.Exists(path) ? new Dictionary<string, int>() :
            File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));
    }

    public static IEnumerable<(string name, string what, float x, float y)> Parse(string screen)
    {
        foreach (Match m in Regex.Matches(screen, @"^(.+?): (.+) at (-?[\d.]+), (-?[\d.]+)", RegexOptions.Multiline))
        {
            yield return (m.Groups[1].Value, m.Groups[2].Value,
                float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture));
        }
    }

    public static float BirdY(string screen)
    {
        return Parse(screen).Where(s => s.what.StartsWith("bird_body")).Select(s => s.y).DefaultIfEmpty(float.NaN).First();
    }

    /// <summary>
    /// Flies the bird for a while, holding a fire key while it is below the target height that
    /// target gives for the screen; returns the screens seen.
    /// </summary>
    public List<string> Fly(float seconds, Func<string, float> target)
    {
        var screens = new List<string>();
        for (float t = 0; t < seconds; t += 0.1f)
        {
            string screen = Show();
            screens.Add(screen);
            float y = BirdY(screen);
            Send(y < target(screen) ? "down " + Fire : "up " + Fire, "wait 0.067");
        }
        Send("up " + Fire);
        return screens;
    }

    /// <summary>Opens the setup menu and types the keys given, one press each.</summary>
    public Cabinet Setup(params string[] keys)
    {
        Send("press F2");
        foreach (var k in keys) { Send("press " + k); }
        return this;
    }

    public void Dispose()
    {
        if (!process.HasExited) { process.Kill(); }
        Directory.Delete(dir, true);
    }
}
