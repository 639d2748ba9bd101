// The bootstrap scene's content, as the scene holds it: the app object with its serialized settings
// and, for the full game, the scene objects its launch expects on that object: ManifestManager,
// AssetManager, SignalFoxManager, GlobalGameDataManager with its DebugMenu, the debug menu canvas
// (Assets/Resources/Bootstrap/DebugMenuCanvas.prefab.json), and SimpleTouchManager, the input
// manager the board and the zone reach through its instance and nothing adds. Host and tests build
// it the same way. A -executeMethod start gets the scene it runs in instead (CreateScene).
using System;
using System.IO;
using Mitosis;
using Quavinix;
using UnityEngine;

public static class Bootstrap
{
    public static MitosisApp CreateApp(Type appType)
    {
        // An app whose scene holds more than the app object ships that scene's root as
        // Resources/Bootstrap/<app type>.prefab.json.
        GameObject scene = Resources.Load<GameObject>("Bootstrap/" + appType.Name);
        bool described = scene != null && scene.GetComponent(appType) != null;
        if (described) scene.SetActive(false);
        var go = described ? UnityEngine.Object.Instantiate(scene) : new GameObject(appType.Name);
        go.SetActive(false);
        var app = (MitosisApp)(go.GetComponent(appType) ?? go.AddComponent(appType));
        app.ServerConfig = Core.EditorServerConfig.Local;
        app.BundleConfig = Core.EditorBundleConfig.Local;
        app.BundleConfigFile = new TextAsset(File.ReadAllText(Path.Combine(Application.dataPath, "BundleConfig.json"))) { name = "BundleConfig" };
        if (app is MiderelApp game)
        {
            go.AddComponent<ManifestManager>();
            go.AddComponent<AssetManager>();
            go.AddComponent<SignalFoxManager>();
            go.AddComponent<SimpleTouchManager>();
            game.DebugMenuCanvas = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Bootstrap/DebugMenuCanvas"), go.transform);
            go.AddComponent<GlobalGameDataManager>().Debug = game.DebugMenuCanvas.GetComponent<DebugMenu>();
        }
        go.SetActive(true);
        return app;
    }

    // The scene a -executeMethod start runs in, as the editor has the open scene's objects:
    // Resources/Bootstrap/<the method's type>.prefab.json when one ships, and an Updater initialised
    // as MitosisApp's Awake initialises the app's (the model defers some hits to it; no frame runs).
    public static void CreateScene(Type type)
    {
        GameObject scene = Resources.Load<GameObject>("Bootstrap/" + type.Name);
        GameObject go = scene != null ? UnityEngine.Object.Instantiate(scene) : new GameObject(type.Name);
        go.AddComponent<Updater>().Initialize(Updater.ChronoStyle.Unlimited, Updater.DEFAULT_TIME_THRESHOLD_SEC);
    }
}
