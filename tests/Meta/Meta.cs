using System;
using System.Collections.Generic;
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
            Engine.NoSessionListeners();
            MitosisApp app = MitosisApp.Instance;
            app.gameFactory = new Match3GamePlayerFactory();
            GameObject go = Engine.DataAndAssets();
            go.AddComponent<SignalFoxManager>();
            go.AddComponent<GlobalGameDataManager>();
            go.AddComponent<MiderelPlayerDataManager>();
            go.AddComponent<UIDialogManager>();
            go.AddComponent<AdsManager>();
            // A bootstrap scene object, as ManifestManager and AssetManager are (host/Bootstrap.cs).
            go.AddComponent<SimpleTouchManager>();
            GlobalGameDataManager.LoadCommonGlobalData();
            GlobalGameDataManager.LoadMatch3GlobalData();
            GlobalGameDataManager.LoadMetaGlobalData();
            GlobalGameDataManager.LoadMetaTasksData();
            PlayerDataManager.Initialize();
            AdsManager.Initialize();
            AdsManager.Instance.LoadData();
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

        // A player past the intro: task 1.0 current in quest_1, with the given crystals, and the
        // tasks already completed (key: finished subtasks).
        public static void ReturningPlayer(ulong crystals, string[] current, params (string key, int done)[] completed)
        {
            MiderelPlayerModel player = Player;
            player.CurrentTasks.AddRange(current);
            foreach (var task in completed)
            {
                player.CompletedTasks[task.key] = task.done;
            }
            player.CurrentActiveQuestGUID = "quest_1";
            player.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Crystals, Crystals);
            player.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Crystals, crystals);
        }

        public static ulong Crystals { get { return Player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals); } }

        // Plays a sequence or action by key on the zone's handler until it completes.
        public static void Play(string key, int maxFrames = 1200)
        {
            bool done = false;
            DecoratorMetaPlayer.Instance.SequenceHandler.PlaySequence(key, () => done = true);
            Xunit.Assert.True(StandInPlayer.RunUntil(() => done, maxFrames), key + " did not complete");
        }

        // The task dialog as the meta UI opens it, and the press of a task's button.
        public static MiderelGameCore.TaskChunk OpenTask(string taskKey)
        {
            UIDialogManager.ShowDialog("TaskDialog");
            var dialog = Dialog<MiderelGameCore.TaskDialog>("TaskDialog");
            foreach (var chunk in dialog.TaskContainer.GetComponentsInChildren<MiderelGameCore.TaskChunk>())
            {
                if (chunk.TaskModel.Key == taskKey) return chunk;
            }
            return null;
        }

        public static void Press(Component chunk)
        {
            Dialogs.Dlg.Press(chunk, "ActionButton");
        }

        public static T Dialog<T>(string key) where T : OverlayUIDialog
        {
            return UIDialogManager.GetLoadedDialog<T>(key);
        }
    }
}
