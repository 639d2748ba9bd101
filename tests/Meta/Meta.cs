using System;
using System.Collections.Generic;
using System.Reflection;
using Mitosis;
using Mitosis.DecoratorMetaGame;
using UnityEngine;

namespace Game.Tests.Meta
{
    // Test helper: the app object with the managers the meta game's jobs use, set up as the launch
    // does (data, manifest and assets, common, match-three and meta global data, the player's
    // data, the dialog manager), the zone loaded as GlobalGameDataManager.LoadMeta does it, and
    // the sequence log the actions write.
    public static class Meta
    {
        public static MiderelPlayerModel Player { get { return PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>(); } }
        public static ITaskDataProvider Tasks { get { return PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>(); } }

        // "Started X" / "Completed X" for each sequence action, in order.
        public static readonly List<string> Log = new List<string>();

        public static void Fresh()
        {
            Engine.Fresh();
            typeof(SessionEndpointModel).GetField("OnAnyUserSessionStarted", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            MitosisApp app = MitosisApp.Instance;
            app.gameFactory = new Match3GamePlayerFactory();
            GameObject go = app.gameObject;
            go.AddComponent<DataManager>();
            go.AddComponent<ManifestManager>();
            go.AddComponent<AssetManager>();
            go.AddComponent<SignalFoxManager>();
            go.AddComponent<GlobalGameDataManager>();
            go.AddComponent<MiderelPlayerDataManager>();
            go.AddComponent<UIDialogManager>();
            go.AddComponent<AdsManager>();
            DataManager.Initialize(app.ServerConfig, app.BundleConfig);
            ManifestManager.Initialize();
            AssetManager.Initialize(Application.persistentDataPath + "/AssetBundleCache");
            GlobalGameDataManager.LoadCommonGlobalData();
            GlobalGameDataManager.LoadMatch3GlobalData();
            GlobalGameDataManager.LoadMetaGlobalData();
            GlobalGameDataManager.LoadMetaTasksData();
            PlayerDataManager.Initialize();
            AdsManager.Initialize();
            UIDialogManager.Initialize();
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.GlobalCommonData.DialogModels);

            Log.Clear();
            Application.logMessageReceived -= OnLog;
            Application.logMessageReceived += OnLog;
        }

        static void OnLog(string message, string stackTrace, LogType type)
        {
            const string started = "[SequenceAction] Action Started - Type:";
            const string completed = "[SequenceAction] Action Completed - ";
            if (message.StartsWith(started))
            {
                Log.Add("Started " + message.Split("Key:")[1].TrimEnd(' ', ','));
            }
            else if (message.StartsWith(completed))
            {
                Log.Add("Completed " + message.Substring(completed.Length));
            }
        }

        // Loads the zone through the interstitial, as the game does, until its player has started.
        public static void LoadZone(string zoneKey = "Zone_1")
        {
            GlobalGameDataManager.LoadMeta(zoneKey, "IntroLoadScene");
            StandInPlayer.RunUntil(() => DecoratorMetaPlayer.Instance != null && DecoratorMetaPlayer.Instance.State.Phase.Value == DecoratorMetaSceneState.PlayPhase.GameStart, 600);
        }

        public static T Dialog<T>(string key) where T : OverlayUIDialog
        {
            return UIDialogManager.GetLoadedDialog<T>(key);
        }
    }
}
