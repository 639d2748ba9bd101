using System;
using System.IO;
using System.Reflection;
using Mitosis;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Test helper: a fresh engine (empty scene, clock at zero, its own persistentDataPath) and a
    // utility app built as host/ builds the bootstrap object (it carries the framework's Updater),
    // and the setup steps the areas' helpers share.
    public static class Engine
    {
        public static string RepoRoot
        {
            get
            {
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) return dir.FullName;
                throw new InvalidOperationException("repo root not found");
            }
        }

        public static void Fresh()
        {
            NewProcess();
            Bootstrap.CreateApp(typeof(Mitosis.UnitTests.TEMPLATE.TestTemplateApp));
        }

        // A fresh engine, its own persistentDataPath, and an app about to launch.
        public static void NewProcess()
        {
            StandInPlayer.Reset();
            string persistent = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            StandInPlayer.SetPaths(Path.Combine(RepoRoot, "Assets"), persistent);
            MitosisApp.Status = MitosisApp.AppStatus.Launched;
        }

        public static void Frames(int count) { StandInPlayer.RunFrames(count); }

        // Frames until the condition holds; before each frame, the web requests in flight get their answers.
        public static bool RunUntilAnswered(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                StandInPlayer.WaitForNetwork();
                StandInPlayer.Frame();
            }
            return condition();
        }

        // A new process: no connection, user or session known yet (the network manager keeps them in statics).
        public static void NoSession()
        {
            NetworkManager.InternetConnected.SetValue(false);
            NetworkManager.ValidUser.SetValue(false);
            NetworkManager.SessionValid.SetValue(false);
            NetworkManager.Session = NetworkManager.SessionType.None;
        }

        // The data, manifest and asset managers on the app object, initialized as the launch does.
        public static GameObject DataAndAssets()
        {
            MitosisApp app = MitosisApp.Instance;
            GameObject go = app.gameObject;
            go.AddComponent<DataManager>();
            DataManager.Initialize(app.ServerConfig, app.BundleConfig);
            go.AddComponent<ManifestManager>();
            ManifestManager.Initialize();
            go.AddComponent<AssetManager>();
            AssetManager.Initialize(Application.persistentDataPath + "/AssetBundleCache");
            return go;
        }

        // A new process: the IAP bridge keeps the store it was given in private static fields that
        // only the IAP's OnInitialized sets, so they are cleared by reflection.
        public static void NoIapStore()
        {
            foreach (string field in new[] { "m_StoreController", "m_StoreExtensionProvider" })
            {
                typeof(UnityIAPStoreBridge).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        // Static events outlive the previous test's objects: a new process has no session listeners.
        // The event is the game's own and it offers no way to clear it, so the field is cleared by reflection.
        public static void NoSessionListeners()
        {
            typeof(SessionEndpointModel).GetField("OnAnyUserSessionStarted", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
    }
}
