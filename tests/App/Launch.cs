using System;
using System.IO;
using Mitosis;
using UnityEngine;

namespace Game.Tests.App
{
    // Test helper: the game's launch as host/ starts it (Bootstrap.CreateApp(Match3App)), its backend
    // settings pointed at a GameServer stand-in on a free port (or, without one, at a closed port),
    // driven frame by frame; each frame first waits for the web requests in flight.
    public sealed class Launch : IDisposable
    {
        public readonly GameServer.Server Server;
        public readonly string Persistent;
        readonly bool _ownServer;

        /// <summary>A new process: a fresh engine and statics, the given saved data (persistentDataPath) and server, or new ones.</summary>
        public Launch(bool withServer = true, string persistent = null, GameServer.Server server = null)
        {
            // A new process has no payload handlers (the data manager keeps them in statics; its dispose clears them).
            if (DataManager.Instance) DataManager.Instance.Dispose();
            StandInPlayer.Reset();
            Engine.NoSession();
            Engine.NoSessionListeners();
            Engine.NoIapStore();
            Facebook.Unity.FB.LogOut();   // the sign-in stand-in keeps nobody signed in from one launch to the next
            // A new process has sent no funnel events yet (the game keeps them in a private static map).
            ((System.Collections.IDictionary)typeof(FunnelAnalyticsManager).GetField("funnelEventsSentThisSession", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
            Persistent = persistent ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            StandInPlayer.SetPaths(Path.Combine(Engine.RepoRoot, "Assets"), Persistent);
            Server = server;
            if (withServer && server == null)
            {
                _ownServer = true;
                Server = NewServer();
            }
        }

        public static GameServer.Server NewServer()
        {
            var server = new GameServer.Server();
            server.Configure(Engine.RepoRoot);
            server.Start(0);
            return server;
        }

        /// <summary>Builds the bootstrap object and runs until the app config is read, then points it at the server.</summary>
        public MitosisApp Start()
        {
            MitosisApp.Status = MitosisApp.AppStatus.Launched;
            MitosisApp app = Bootstrap.CreateApp(typeof(Match3App));
            Until(() => MitosisApp.Status == MitosisApp.AppStatus.Loading, 10);
            string url = Server != null ? Server.Url : "http://127.0.0.1:9";
            DataManager.AppConfigModel.DefaultBackendUrl = url;
            DataManager.AppConfigModel.BackupBackendUrl = url;
            DataManager.AppConfigModel.CdnBaseUrl = url + "/cdn";
            DataManager.AppConfigModel.SignalFoxBaseUrl = url + "/signalfox/";
            return app;
        }

        /// <summary>Runs until the intro waits for Play, presses it, and runs until the app is running with the intro gone.</summary>
        public bool Play(int maxFrames = 900)
        {
            if (!Until(() => WaitingIntro() != null, maxFrames)) return false;
            WaitingIntro().PlayButton.onClick.Invoke();
            return Until(() => MitosisApp.Status == MitosisApp.AppStatus.Running && !Loaded("IntroLoadScene") && !Loaded("InterstitialLoadScene"), maxFrames);
        }

        public static IntroSceneHandler WaitingIntro()
        {
            var intro = UnityEngine.Object.FindObjectOfType<IntroSceneHandler>();
            return intro != null && intro.OnPlayAction != null ? intro : null;
        }

        /// <summary>Runs until the intro waits for Play, makes the player a returning one (task 1.0 current in quest_1, the first board active, the given crystals), then plays to the zone's HUD.</summary>
        public bool PlayReturning(ulong crystals = 0)
        {
            if (!Until(() => WaitingIntro() != null, 900)) return false;
            MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            player.CurrentTasks.Add("1.0");
            player.CurrentActiveQuestGUID = "quest_1";
            player.CurrentActiveBoardGUID = "zone01-level-001";
            player.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Crystals, crystals);
            return PlayToHud();
        }

        /// <summary>Presses Play and runs until the zone's HUD (MetaUI) has ended its intro and takes taps.</summary>
        public bool PlayToHud()
        {
            return Play() && Until(() => UnityEngine.Object.FindObjectOfType<MetaUIDialog>() != null && !UnityEngine.Object.FindObjectOfType<MetaUIDialog>().IsMetaInputLocked, 300);
        }

        public static bool Loaded(string scene) { return UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene).isLoaded; }

        public bool Until(Func<bool> condition, int maxFrames)
        {
            return Engine.RunUntilAnswered(condition, maxFrames);
        }

        public void Dispose()
        {
            StandInPlayer.Quit();
            if (_ownServer) Server.Dispose();
        }
    }
}
