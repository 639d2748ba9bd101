// The start: does the Unity player's part and no more. It points Application's paths at this repo,
// builds the bootstrap scene's object (a MitosisApp subclass, Match3App by default; see Bootstrap)
// and runs frames, one per fixed step of wall time, until Application.Quit or -frames N. Lines typed
// on standard input are run between frames (Typed): the device's lines are the player's touches and the
// phone's state ("tap <name> [n]", "drag x1 y1 x2 y2", "type <name> <text>", "pause", "resume"); any
// other line goes to the CUDLR console, as the CUDLR server would run it. A name also finds a prefab
// instance of that name, "<name>(Clone)"; of several, a tap without n takes the last in the hierarchy,
// which Unity draws on top (the dialog opened last). A name may be "<parent>/<name>", where rows repeat
// a button's name.
// "-persistentDataPath DIR" keeps the player's saved data there instead of PersistentData/ (a second player).
// "-executeMethod Namespace.Type.Method" runs a static method as Unity's batch mode does, with the
// other arguments left in Environment.GetCommandLineArgs().
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        string root = FindRepoRoot();
        Assembly game = typeof(MitosisApp).Assembly;

        string appName = "Match3App", method = null, persistent = Path.Combine(root, "PersistentData");
        int frames = int.MaxValue;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-executeMethod" && i + 1 < args.Length) method = args[++i];
            else if (args[i] == "-frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
            else if (args[i] == "-persistentDataPath" && i + 1 < args.Length) persistent = Path.GetFullPath(args[++i]);
            else if (!args[i].StartsWith("-")) appName = args[i];
        }
        StandInPlayer.SetPaths(Path.Combine(root, "Assets"), persistent);

        if (method != null)
        {
            int dot = method.LastIndexOf('.');
            Type type = game.GetType(method.Substring(0, dot), true);
            Bootstrap.CreateScene(type);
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
            // As Unity's event system, a handler's exception is logged and the player goes on.
            while (typed.TryDequeue(out string line))
            {
                try { Typed(line); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
        if (!StandInPlayer.QuitRequested) StandInPlayer.Quit();
        return 0;
    }

    /// <summary>Runs one typed line between frames, as the device or the CUDLR console would.</summary>
    public static void Typed(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string verb = words.Length > 0 ? words[0] : "";
        if (verb == "tap" && words.Length == 2) Tap(words[1], 0);
        else if (verb == "tap" && words.Length == 3 && int.TryParse(words[2], out int n) && n > 0) Tap(words[1], n);
        else if (verb == "drag" && words.Length == 5 && Array.TrueForAll(words[1..], w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
        {
            float[] p = Array.ConvertAll(words[1..], w => float.Parse(w, CultureInfo.InvariantCulture));
            Input.StandInDrag(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]));
        }
        else if (verb == "type" && words.Length >= 2) Type(words[1], string.Join(" ", words[2..]));
        else if (verb == "pause" || verb == "resume") StandInPlayer.SetPaused(verb == "pause");
        else CUDLR.Console.Run(line);
    }

    // The n-th (0: the last) active, interactable button of that name; with none, the n-th active object of that
    // name gets the pointer click, which goes to the IPointerClickHandlers of it or its nearest parent holding one.
    static void Tap(string name, int n)
    {
        Button[] buttons = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Button>(), b => Named(b.gameObject, name) && b.interactable);
        GameObject[] named = buttons.Length > 0 ? Array.ConvertAll(buttons, b => b.gameObject) : Array.FindAll(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => Named(g, name));
        if (n > named.Length || named.Length == 0)
        {
            System.Console.WriteLine("nothing to tap: " + name + (n > 0 ? " " + n + " (" + named.Length + " of that name)" : ""));
            return;
        }
        GameObject target = named[n > 0 ? n - 1 : named.Length - 1];
        if (buttons.Length > 0) { target.GetComponent<Button>().onClick.Invoke(); return; }
        for (Transform t = target.transform; t != null; t = t.parent)
        {
            IPointerClickHandler[] handlers = t.GetComponents<IPointerClickHandler>();
            if (handlers.Length == 0) continue;
            foreach (IPointerClickHandler h in handlers) h.OnPointerClick(new PointerEventData());
            return;
        }
        System.Console.WriteLine("nothing takes a tap: " + name);
    }

    static bool Named(GameObject go, string name) { return go.name == name || go.name == name + "(Clone)" || go.transform.parent?.name + "/" + go.name == name; }

    // The device's keyboard filling the active input field of that name.
    static void Type(string name, string text)
    {
        TMP_InputField field = Array.FindLast(UnityEngine.Object.FindObjectsOfType<TMP_InputField>(), f => Named(f.gameObject, name));
        if (field == null) System.Console.WriteLine("no field to type in: " + name);
        else field.text = text;
    }

    static string FindRepoRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) return dir.FullName;
        return Directory.GetCurrentDirectory();
    }
}
