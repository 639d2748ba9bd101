using System;
using Mitosis;
using UnityEngine;

namespace Game.Tests.Data
{
    // Test helper: an app that loads as the full game does (MitosisApp.LoadFullApplication: settings,
    // manifests, asset manager, remote bundle cache) with the shipped AppConfig pointed at a GameServer
    // stand-in, and the data and service managers set up as MiderelApp.InitializeManagers does.
    public static class Services
    {
        public class DataApp : MitosisApp
        {
            public override bool IsUitilityApplication { get { return false; } }

            // As Match3App does.
            protected override void CustomStartLoading()
            {
                gameFactory = new Match3GamePlayerFactory();
                base.CustomStartLoading();
            }
        }

        public static void Start(GameServer.Server server, bool encrypt = true) { Start(server.Url, encrypt); }

        public static void Start(string backendUrl, bool encrypt = true)
        {
            Engine.NewProcess();
            Engine.NoSession();

            GameObject app = Bootstrap.CreateApp(typeof(DataApp)).gameObject;
            app.AddComponent<ManifestManager>();
            app.AddComponent<AssetManager>();
            app.AddComponent<SignalFoxManager>();
            StandInPlayer.Frame();
            DataManager.AppConfigModel.DefaultBackendUrl = backendUrl;
            DataManager.AppConfigModel.CdnBaseUrl = backendUrl + "/cdn";
            DataManager.AppConfigModel.EncryptJsonOnDevice = encrypt;
            AssetManager.LoadBundle("commondata");

            app.AddComponent<MiderelSaveDataMigrationManager>();
            app.AddComponent<MiderelPlayerDataManager>();
            app.AddComponent<MiderelNetworkManager>();
            app.AddComponent<MiderelStoreManager>();
            app.AddComponent<UIDialogManager>();
            app.AddComponent<MiderelHelpshiftManager>();
            app.AddComponent<Quavinix.MiderelGiftingManager>();
            MiderelSaveDataMigrationManager.Initialize();
            PlayerDataManager.Initialize();
            NetworkManager.Initialize();
        }

        // The managers live as long as the app; a test ends the app's life as quitting would.
        public static void Stop()
        {
            if (NetworkManager.Instance) NetworkManager.Instance.Dispose();
            if (DataManager.Instance) DataManager.Instance.Dispose();
        }

        // Frames until the condition holds; between frames, the web requests in flight get their answers.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            return Engine.RunUntilAnswered(condition, maxFrames);
        }

        public static StartSessionTask StartSession()
        {
            var task = new StartSessionTask("SessionTask");
            task.Start();
            RunUntil(() => task.FinishingState != TaskUtil.FinishingState.NotFinished);
            return task;
        }

        public static int ClosedPort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
