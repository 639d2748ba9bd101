// The start: does the Unity player's part and no more. It points Application's paths at this repo,
// builds the bootstrap scene's object (a MitosisApp subclass, Match3App by default; see Bootstrap)
// and runs frames, one per fixed step of wall time, until Application.Quit or -frames N. Lines typed
// on standard input are run between frames by the CUDLR console, as the CUDLR server would run them;
// "tap <name>" is the player's touch instead: it presses the active button of that name (or of a
// prefab instance of that name, "<name>(Clone)").
// "-executeMethod Namespace.Type.Method" runs a static method as Unity's batch mode does, with the
// other arguments left in Environment.GetCommandLineArgs().
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using Mitosis;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        string root = FindRepoRoot();
        StandInPlayer.SetPaths(Path.Combine(root, "Assets"), Path.Combine(root, "PersistentData"));
        Assembly game = typeof(MitosisApp).Assembly;

        string appName = "Match3App", method = null;
        int frames = int.MaxValue;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-executeMethod" && i + 1 < args.Length) method = args[++i];
            else if (args[i] == "-frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
            else if (!args[i].StartsWith("-")) appName = args[i];
        }

        if (method != null)
        {
            int dot = method.LastIndexOf('.');
            Type type = game.GetType(method.Substring(0, dot), true);
            type.GetMethod(method.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
            return 0;
        }

        var typed = new ConcurrentQueue<string>();
        new Thread(() => { string line; while ((line = System.Console.ReadLine()) != null) typed.Enqueue(line); }) { IsBackground = true }.Start();

        Bootstrap.CreateApp(game.GetType(appName, true));
        // Frames come at the player's rate (one fixed step of wall time each), so web requests answer
        // within the game time they would take on a device, and an idle game waits for typed lines.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (int frame = 0; frame < frames && !StandInPlayer.QuitRequested; frame++)
        {
            int ahead = (int)(frame * StandInPlayer.FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
            StandInPlayer.Frame();
            while (typed.TryDequeue(out string line))
            {
                if (line.StartsWith("tap ")) Tap(line.Substring(4).Trim());
                else CUDLR.Console.Run(line);
            }
        }
        if (!StandInPlayer.QuitRequested) StandInPlayer.Quit();
        return 0;
    }

    static void Tap(string name)
    {
        Button button = Array.Find(UnityEngine.Object.FindObjectsOfType<Button>(), b => (b.name == name || b.name == name + "(Clone)") && b.interactable);
        if (button == null) System.Console.WriteLine("nothing to tap: " + name);
        else button.onClick.Invoke();
    }

    static string FindRepoRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) return dir.FullName;
        return Directory.GetCurrentDirectory();
    }
}
