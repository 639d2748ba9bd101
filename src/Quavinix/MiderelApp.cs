/*
 * Boots the game and takes it from launch to play. Launch starts Firebase messaging and loads the
 * app load scene additively. When that scene is ready, managers are set up and common data is
 * loaded. After bundle stage 0 is downloaded, a chain of tasks runs behind the loading screen
 * while it moves to the intro scene: start the session, wait for bundle stages, load bonus data,
 * prepare either the match-3 board or the meta zone scene, then hand play control to the intro
 * screen. Pressing play loads an interstitial scene, and its finish handler either starts what was
 * prepared or rebuilds it. Reload tears down the players, dialogs, scenes and the managers this
 * class added, then runs the launch path again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Facebook.Unity;
using Firebase;
using Firebase.Messaging;
using Mitosis;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Quavinix
{
    public class MiderelApp : QuavinixApp
    {
        /// <summary>
        /// Null until the app load scene finishes loading. It is then set to the first
        /// AppLoadScreen found, and StartSecondStageLoading runs its transition through it.
        /// </summary>
        public AppLoadScreen LoadingScreen { get; private set; }

        /// <summary>
        /// Hidden at the start of InitializeManagers and shown again once GlobalGameDataManager has
        /// set up the debug menu in InitializeGlobalData.
        /// </summary>
        public GameObject DebugMenuCanvas;

        public override bool IsUitilityApplication => false;

        /// <summary>
        /// Static. It is replaced each time LoadDailyBonusRewards runs during second-stage loading,
        /// so it is null until that step of the chain has run.
        /// </summary>
        public static DailyBonusRewardCache dailyBonusRewardCache;

        /// <summary>
        /// PlayerPrefs key holding the latest messaging token. Each TokenReceived event overwrites
        /// it.
        /// </summary>
        public const string KEY_CLOUD_MESSAGING_TOKEN = "cloud_messaging_token";

        /// <summary>
        /// Holds only the components this class added itself. Reload destroys exactly these and
        /// leaves alone any that were already on the object.
        /// </summary>
        private readonly List<Component> _addedManagers = new List<Component>();

        /// <summary>
        /// Runs on first launch and again through CustomReloading on every reload.
        /// </summary>
        protected override void CustomStartLoading()
        {
            // Cleared so that nothing uses a screen from an earlier launch before
            // OnAppSceneLoadedComplete finds the one in the newly loaded app load scene.
            LoadingScreen = null;

            Debug.Log("[Dev]Pre-Firebase Setup");
            SetupFirebase();
            Debug.Log("[Dev]Post-Firebase setup");

            // Loaded additively so the bootstrap scene stays loaded underneath.
            // OnAppSceneLoadedComplete continues the launch once this task finishes.
            LoadSceneTask sceneLoadTask = new LoadSceneTask("App Load Scene Task", "AppLoadScene", "apploadscene", LoadSceneMode.Additive);
            sceneLoadTask.FinishedEvent += OnAppSceneLoadedComplete;
            sceneLoadTask.Start();
        }

        /// <summary>
        /// Attaches the token and message handlers first, then starts the asynchronous dependency
        /// check. Only a status other than Available leads to any action here: it is logged
        /// together with the status.
        /// </summary>
        private void SetupFirebase()
        {
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;

            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
            {
                var dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                }
                else
                    Debug.LogError(String.Format(
                        "[Dev]Could not resolve all Firebase dependencies: {0}",
                        dependencyStatus));
            });
        }

        /// <summary>
        /// Saves right away so the token persists even if the app stops before the next regular
        /// save.
        /// </summary>
        public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
        {
            UnityEngine.Debug.Log("[Dev]Received Registration Token");

            PlayerPrefs.SetString(KEY_CLOUD_MESSAGING_TOKEN, token.Token);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Logs the sender and notification body only; the message is not acted on further.
        /// </summary>
        public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            UnityEngine.Debug.Log("[Dev]Received a new message from: " + e.Message.From);
            UnityEngine.Debug.Log("[Dev]message: " + e.Message.Notification.Body);
        }

        /// <summary>
        /// Order matters here. Managers are created first, then the loading screen is taken from
        /// the newly loaded scene, and common global data is loaded before the dialog preload
        /// because the preload reads DialogModels from it.
        /// </summary>
        private void OnAppSceneLoadedComplete(ITask task)
        {
            InitializeManagers(false);
            LoadingScreen = UnityEngine.Object.FindObjectOfType<AppLoadScreen>();

            GlobalGameDataManager.LoadCommonGlobalData();
            
            UIDialogManager.Initialize();

            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.GlobalCommonData.DialogModels);

            // If stage 0 is already complete, loading goes on at once; otherwise it waits for the
            // stage-complete event handled below.
            if (remoteAssetBundleCache.HasDownloadedAllBundlesInStage(0))
            {
                StartSecondStageLoading();
            }
            else
            {
                remoteAssetBundleCache.OnAllBundlesInLoadStageDownloaded += RemoteAssetBundleCache_OnAllBundlesInLoadStageDownloaded;
            } 
        }

        private void RemoteAssetBundleCache_OnAllBundlesInLoadStageDownloaded(int obj)
        {
            // Only stage 0 starts the second stage. Other stages finishing here are ignored, and
            // the handler stays attached until stage 0 finishes; it then unsubscribes so it runs
            // at most once.
            if (obj == 0)
            {
                remoteAssetBundleCache.OnAllBundlesInLoadStageDownloaded -= RemoteAssetBundleCache_OnAllBundlesInLoadStageDownloaded;
                StartSecondStageLoading();
            }
        }

        /// <summary>
        /// Loads the remaining global data, then migrates the player model. The model is passed by
        /// ref, so the code that follows reads whatever model the migration leaves in the local
        /// variable.
        /// </summary>
        private void InitializeGlobalData()
        {	        
            GlobalGameDataManager.LoadMetaGlobalData();
            GlobalGameDataManager.LoadMatch3GlobalData();
            GlobalGameDataManager.LoadMetaTasksData();
            GlobalGameDataManager.SetupDebugMenu();
            DebugMenuCanvas.SetActive(true);

            var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

            BaseManager<MiderelSaveDataMigrationManager>.Instance.MigratePlayerData(ref playerModel);
            // Saves right after the migration so the migrated form is what sits in local storage.
            PlayerDataManager.Instance.SaveToLocal();

            AnalyticsHelper.TryLogSessionStart(playerModel, NetworkManager.InternetConnected.Value);
            
            PushNotificationScheduler.ScheduleStartupNotifications(playerModel,
                localPushNotificationProvider,
                GlobalGameDataManager.GlobalCommonData.PushNotificationsToSchedule);

            // Registers with the push manager only when a player model exists, the player has
            // notifications enabled, and the local provider reports that it has registered.
            if (playerModel != null && playerModel.NotifsEnabled && localPushNotificationProvider.HasRegisteredForNotifications())
            {
                BaseManager<PushNotificationManager>.Instance.Register(playerModel);
            }
        }

        /// <summary>
        /// Builds mainFuture from two futures. firstFuture holds the session task joined to it,
        /// then chains these steps: wait for bundle stage 100, wait for the current zone's stage,
        /// load daily bonus and watch-to-earn data, and load the start-session bundles.
        /// seconfFuture chains an action that fills loadMatchOrMeta, then loadMatchOrMeta itself,
        /// then a wait for stage 200, then GetReadyToPlay.
        /// </summary>
        private void StartSecondStageLoading()
        {
            InitializeGlobalData();

            var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

            // Takes the joined session task plus the four chained steps below.
            Future firstFuture = new Future();

            //Start Session Future
            StartSessionTask startSessionTask = new StartSessionTask("SessionTask");
            // Joined rather than chained, unlike every other step in this method.
            firstFuture.Join(startSessionTask);

            var zone1Task = new WaitForDownloadStageTask("Download Bundles", remoteAssetBundleCache, 100);
            firstFuture.Chain(zone1Task);

            // The stage number comes from the player's current zone, so the zone's bundles are
            // waited on here along with the fixed stage 100.
            var zoneTask = new WaitForDownloadStageTask("Download Bundles", remoteAssetBundleCache, GlobalGameDataManager.GetLoadStageForCurrentZone(playerModel));
            firstFuture.Chain(zoneTask);

            var dailybonusTask = new ActionTask("Init Global Data", (obj) =>
            {
                LoadDailyBonusRewards();
                LoadWatchToEarnData();
                obj.ExecutionComplete(true);
            }, true);

            firstFuture.Chain(dailybonusTask);

            var startSessionBundleTask = new LoadBundlesTask("Start Session Bundles", "load_start_session");
            firstFuture.Chain(startSessionBundleTask);

            // Runs once firstFuture is done, through the mainFuture chain below.
            Future seconfFuture = new Future();
            // Chained while still empty. LoadMatch3OrMeta adds its steps only when the action
            // before it runs, so ShouldPlayQuickplay reads player state at that point in the
            // sequence, not when this chain is built.
            Future loadMatchOrMeta = new Future();
            var initDailyBonusData = new ActionTask("Init Global Data", (obj) =>
            {
                LoadMatch3OrMeta(loadMatchOrMeta);
                obj.ExecutionComplete(true);
            }, true);
            seconfFuture.Chain(initDailyBonusData);
            seconfFuture.Chain(loadMatchOrMeta);
            
            // Waits for bundle stage 200 after the match-3 or meta steps and before play is
            // offered.
            var dailybonusTask2 = new WaitForDownloadStageTask("Download Bundles", remoteAssetBundleCache, 200);
            seconfFuture.Chain(dailybonusTask2);



            var readyToPlayTask = new ActionTask("Get Ready To Play", (obj) =>
            {
                GetReadyToPlay();
                obj.ExecutionComplete(true);
            }, true);
            seconfFuture.Chain(readyToPlayTask);


            Future mainFuture = new Future();
            mainFuture.Chain(firstFuture);
            mainFuture.Chain(seconfFuture);

            // Hands mainFuture to the app load screen's transition toward IntroLoadScene.
            // LoadingScreen must have been found in OnAppSceneLoadedComplete; if it is null, this
            // call throws.
            LoadingScreen.TransitionScene("app_load", "introloadscene",
                "IntroLoadScene",string.Empty,
                "AppLoadScene", mainFuture);

        }

        /// <summary>
        /// Appends the load steps for whichever mode ShouldPlayQuickplay picks to loadFuture. The
        /// quickplay branch loads the match-3 scene and builds the first board. The meta branch
        /// loads the zone scene for the player's pending or current task.
        /// </summary>
        public void LoadMatch3OrMeta(Future loadFuture)
        {
            if (ShouldPlayQuickplay())
            {
                var playMatch = new ActionTask("Load Match 3 Scene", (obj) =>
                {
                    AssetManager.LoadBundle("match3scene");
                    // The task completes only in the scene-load callback, so later steps in the
                    // future wait for the scene to be fully loaded.
                    AssetManager.LoadSceneAsync("match3scene",
                        "Match3",
                        LoadSceneMode.Additive,
                        () => {obj.ExecutionComplete(true);});
                }, true);
                loadFuture.Chain(playMatch);

                var introLoadTask = new LoadBundlesTask("Match Bundles Load", "Match3Intro");
                loadFuture.Chain(introLoadTask);

                // Creates the quickplay board using the fixed board and zone keys passed here.
                var firstBoard = new CreateBoardTask("Create Board", "m3bzone01", "QuickPlay");
                loadFuture.Chain(firstBoard);
            }
            else
            {
                var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
                var zoneKey = playerModel.GetZoneForPendingOrCurrentTask();
                // The scene name is the zone key with underscores removed and lowercased; for
                // example "Zone_01" becomes "zone01".
                var sceneName = zoneKey.Replace("_", string.Empty).ToLower();

                var introLoadTask = new LoadBundlesTask("Meta Bundles Load", zoneKey);
                loadFuture.Chain(introLoadTask);

                var setupTask = new ActionTask("Meta Data Update", (task) =>
                {
                    // Sets up the meta load with the zone key before the zone scene itself is
                    // loaded.
                    GlobalGameDataManager.SetupMetaLoad(zoneKey, "IntroLoadScene");
                    task.ExecutionComplete(true);
                }, true);

                loadFuture.Chain(setupTask);

                var sceneLoadTask = new LoadSceneTask("Load Scene", zoneKey, sceneName);
                loadFuture.Chain(sceneLoadTask);

                var metaUpdateTask = new ActionTask("Meta Data Update", (task) =>
                {
                    GlobalGameDataManager.Instance.UpdateMetaSequenceData();
                    task.ExecutionComplete(true);
                }, true);

                loadFuture.Chain(metaUpdateTask);

                var metaTask = new ActionTask("Meta Loaded", (task) =>
                {
                    GlobalGameDataManager.OnMetaSceneLoaded();
                    task.ExecutionComplete(true);
                }, true);
                loadFuture.Chain(metaTask);
            }
        }

        /// <summary>
        /// Adds each manager component that is not already present, then initializes all of them in
        /// a fixed order. It also settles a heart left pending from an earlier session.
        /// </summary>
        protected override void InitializeManagers(bool isReload)
        {
            if (DebugMenuCanvas)
            {
                DebugMenuCanvas.SetActive(false);
            }

            // Every component is added before any Initialize call below runs.
            TryAddComponent<MiderelSaveDataMigrationManager>();
            TryAddComponent<MiderelPlayerDataManager>();
            TryAddComponent<MiderelNetworkManager>();
            TryAddComponent<FacebookManager>();
            TryAddComponent<MiderelStoreManager>();
            // On a relaunch the bridge already exists, and StoreManager gets that one.
            IStorePlatformBridge storeBridge = TryAddComponent<UnityIAPStoreBridge>() ?? GetComponent<UnityIAPStoreBridge>();
            TryAddComponent<UIDialogManager>();
            TryAddComponent<MiderelHelpshiftManager>();
            TryAddComponent<MiderelAppsFlyerManager>();
            TryAddComponent<MiderelGiftingManager>();
            TryAddComponent<AdsManager>();
            TryAddComponent<PushNotificationManager>();
            TryAddComponent<MiderelAnalyticsHelper>();
            
            TryAddComponent<WeekendPromoManager>();

            MiderelSaveDataMigrationManager.Initialize();
            PlayerDataManager.Initialize();
            NetworkManager.Initialize();
            FacebookManager.Instance.Initialize();
            StoreManager.Initialize(storeBridge);
            // A new local push provider is created on every call and replaces the previous one.
            localPushNotificationProvider = PushNotificationFactory.CreateBridge();
            HelpshiftManager.Initialize();
            AppsFlyerManager.Initialize();
            AdsManager.Initialize();
            PushNotificationManager.Initialize();
            
            WeekendPromoManager.Initialize();

            // SignalFox is configured only when an instance exists; its base URL comes from the
            // app config.
            if (SignalFoxManager.Instance != null)
            {
                SignalFoxManager.Instance.TurnOnSignalFoxEvents();
                SignalFoxManager.Instance.SetBaseUrl(DataManager.AppConfigModel.SignalFoxBaseUrl);
                SignalFoxManager.Instance.SetSKU2Flag(false);
            }

            var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            // The flag is still set only if the last session ended while a level result was
            // pending. Clearing it and taking one life charges that level once. Dispose applies
            // the same rule on teardown.
            if (playerModel.IsWaitingForLevelResultForHeart)
            {
                playerModel.IsWaitingForLevelResultForHeart = false;
                MiderelPlayerDataManager.GetOverrideInstance().SubtractLives(1);
            }
        }

        /// <summary>
        /// Adds T only when the object has none, records the new component for reload teardown, and
        /// returns it. It returns null when T already exists, which is why callers that need the
        /// instance fall back to GetComponent.
        /// </summary>
        private T TryAddComponent<T>() where T : class
        {
            if (gameObject.GetComponent<T>() == null)
            {
                Component added = gameObject.AddComponent(typeof(T));
                _addedManagers.Add(added);
                return added as T;
            }
            return null;
        }

        /// <summary>
        /// Reads the minimum and maximum wait times from common data and builds the reward model.
        /// The time checker and the new static cache both wrap that same model.
        /// </summary>
        private void LoadDailyBonusRewards()
        {
            double minPromptTime = GlobalGameDataManager.GlobalCommonData.DailyBonusMinWaitTimeForReward;
            double maxPromptTime = GlobalGameDataManager.GlobalCommonData.DailyBonusMaxWaitTimeForReward;
            DailyBonusRewardModel rewardModel = DailyBonusRewardModel.BuildRewardsFromData();

            DailyBonusTimeChecker rewardValidator = new DailyBonusTimeChecker(minPromptTime, maxPromptTime, rewardModel);
            dailyBonusRewardCache = new DailyBonusRewardCache(rewardValidator, rewardModel);
        }

        private void LoadWatchToEarnData()
        {
            AdsManager.Instance.LoadData();
        }

        /// <summary>
        /// Looks for the IntroLoadScene scene, falling back to the active scene, and searches its
        /// root objects for the first IntroSceneHandler. It subscribes OnReadyToPlay to that
        /// handler's play action and reports that loading is complete. If no handler is found,
        /// nothing is subscribed and play is never triggered from here.
        /// </summary>
        protected void GetReadyToPlay()
        {
            var mainScene = SceneManager.GetActiveScene();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name.Contains("IntroLoadScene"))
                {
                    mainScene = scene;
                    break;
                }
            }
            var roots = mainScene.GetRootGameObjects();

            foreach (var root in roots)
            {
                IntroSceneHandler introScreen = root.GetComponentInChildren<IntroSceneHandler>();

                if (introScreen!= null)
                {
                    introScreen.OnPlayAction += OnReadyToPlay;
                    introScreen.OnLoadComplete();
                    break;
                }
            }
        }

        /// <summary>
        /// Finds the intro handler the same way GetReadyToPlay does and unsubscribes, so each
        /// subscription triggers play once. It then loads the interstitial scene and picks which
        /// handler runs when that load finishes.
        /// </summary>
        protected override void OnReadyToPlay()
        {
            var mainScene = SceneManager.GetActiveScene();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name.Contains("IntroLoadScene"))
                {
                    mainScene = scene;
                    break;
                }
            }
            var roots = mainScene.GetRootGameObjects();

            foreach (var root in roots)
            {
                IntroSceneHandler introScreen = root.GetComponentInChildren<IntroSceneHandler>();

                if (introScreen != null)
                {
                    introScreen.OnPlayAction -= OnReadyToPlay;
                    break;
                }
            }

            LoadSceneTask interstitialSceneLoadTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
            // ShouldPlayQuickplay is checked again here, and the result may differ from the one
            // made during loading. The pending checks test whether the scene prepared during
            // loading fits the current choice; if it does not, a Reload handler rebuilds it.
            if (ShouldPlayQuickplay())
            {
                if (GlobalGameDataManager.IsMatch3ScenePending())
                {
                    interstitialSceneLoadTask.FinishedEvent += PlayMatchBoardClicked;
                }
                else
                {
                    interstitialSceneLoadTask.FinishedEvent += ReloadMatchBoard;
                }
            }
            else
            {
                var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
                var zoneKey = playerModel.GetZoneForPendingOrCurrentTask();

                // The meta scene is rebuilt when a match-3 scene is pending instead, or when no
                // meta scene is pending for this zone. Only a pending meta scene with no pending
                // match-3 scene goes straight to PlayMetaClicked.
                if (GlobalGameDataManager.IsMatch3ScenePending() || !GlobalGameDataManager.IsMetaScenePending(zoneKey))
                {
                    interstitialSceneLoadTask.FinishedEvent += ReloadMeta;
                }
                else
                {
                    interstitialSceneLoadTask.FinishedEvent += PlayMetaClicked;
                }
            }
            interstitialSceneLoadTask.Start();

            PlayerDataManager.Instance.UpdateClientVersion();

            base.OnReadyToPlay();

        }

        /// <summary>
        /// Saves player data when the app goes to the background, but only when a PlayerDataManager
        /// instance exists.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause && PlayerDataManager.Instance)
            {
                PlayerDataManager.Instance.SaveData(false);
            }
        }

        /// <summary>
        /// The board was already built during loading. This only releases the scene bundle and
        /// intro bundles and starts the board. Each handler removes itself from the task first so
        /// it runs only once.
        /// </summary>
        private void PlayMatchBoardClicked(ITask task)
        {
            task.FinishedEvent -= PlayMatchBoardClicked;

            // The load screen is taken from the interstitial scene that this task just loaded.
            var screen = GetLoadScreen(task);

            AssetManager.UnloadBundle("match3scene");

            List<ITask> tasks = new List<ITask>();
            var unloadBundle = new UnloadBundlesTask("Unload Bundles", "Match3Intro");
            tasks.Add(unloadBundle);


            var boardLoaded = new ActionTask("Meta Data Update", (obj) =>
            {
                GlobalGameDataManager.OnBoardLoaded();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(boardLoaded);

            var boardPlay = new ActionTask("Meta Data Update", (obj) =>
            {
                GlobalGameDataManager.OnStartBoard();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(boardPlay);

            screen.TransitionScene(string.Empty, string.Empty,
                string.Empty, string.Empty,
                "IntroLoadScene", tasks);


            // Called after the transition starts, to free assets that nothing references any more.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Unloads any pending meta scene, then repeats the quickplay loading steps with the
        /// board-start steps added. The match3scene bundle is released in the scene-load callback,
        /// once the scene exists.
        /// </summary>
        private void ReloadMatchBoard(ITask task)
        {
            GlobalGameDataManager.UnloadPendingMetaScene();
            task.FinishedEvent -= ReloadMatchBoard;

            var screen = GetLoadScreen(task);

            List<ITask> tasks = new List<ITask>();

            var playMatch = new ActionTask("Load Match 3 Scene", (obj) =>
            {
                AssetManager.LoadBundle("match3scene");
                AssetManager.LoadSceneAsync("match3scene",
                    "Match3",
                    LoadSceneMode.Additive,
                    () => {
                        AssetManager.UnloadBundle("match3scene");
                        obj.ExecutionComplete(true);
                    });
            }, true);
            tasks.Add(playMatch);

            // Both players are deleted after the match-3 scene is loaded and before the new board
            // is created.
            var deleteMatch = new ActionTask("Delete Match Player", (obj) =>
            {
                GlobalGameDataManager.Instance.DeleteMatchPlayer();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(deleteMatch);

            var deleteMeta = new ActionTask("Delete Meta Player", (obj) =>
            {
                GlobalGameDataManager.Instance.DeleteMetaPlayer();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(deleteMeta);

            var introLoadTask = new LoadBundlesTask("Match Bundles Load", "Match3Intro");
            tasks.Add(introLoadTask);

            var firstBoard = new CreateBoardTask("Create Board", "m3bzone01", "QuickPlay");
            tasks.Add(firstBoard);

            var unloadBundle = new UnloadBundlesTask("Unload Bundles", "Match3Intro");
            tasks.Add(unloadBundle);

            var boardLoaded = new ActionTask("Meta Data Update", (obj) =>
            {
                GlobalGameDataManager.OnBoardLoaded();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(boardLoaded);

            var boardPlay = new ActionTask("Meta Data Update", (obj) =>
            {
                GlobalGameDataManager.OnStartBoard();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(boardPlay);

            screen.TransitionScene(string.Empty, string.Empty, 
                string.Empty, string.Empty,
                "IntroLoadScene", 
                tasks);

            Resources.UnloadUnusedAssets();
        }
        
        /// <summary>
        /// The zone scene is already loaded. Its objects are reset before the meta scene is
        /// started.
        /// </summary>
        private void PlayMetaClicked(ITask task)
        {
            task.FinishedEvent -= PlayMetaClicked;

            var screen = GetLoadScreen(task);

            AssetManager.UnloadBundle("match3scene");

            List<ITask> tasks = new List<ITask>();

            var metaPrep = new ActionTask("Meta Start", (obj) =>
            {
                GlobalGameDataManager.ResetMetaSceneObjects();
                GlobalGameDataManager.OnPlayMetaScene();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(metaPrep);

            screen.TransitionScene(string.Empty, string.Empty, 
                string.Empty, string.Empty,
                "IntroLoadScene", 
                tasks);

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Unloads both pending scenes and deletes both players. It then repeats the meta steps
        /// from LoadMatch3OrMeta and starts the meta scene. Unlike PlayMetaClicked, it makes no
        /// ResetMetaSceneObjects call.
        /// </summary>
        private void ReloadMeta(ITask task)
        {
            GlobalGameDataManager.UnloadPendingMetaScene();
            GlobalGameDataManager.UnloadPendingMatch3Scene();
	        task.FinishedEvent -= ReloadMeta;
            var screen = GetLoadScreen(task);

            AssetManager.UnloadBundle("match3scene");

	        var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            var zoneKey = playerModel.GetZoneForPendingOrCurrentTask();
            // Same derivation as in LoadMatch3OrMeta: "Zone_01" becomes "zone01".
            var sceneName = zoneKey.Replace("_", string.Empty).ToLower();

	        List<ITask> tasks = new List<ITask>();


            var deleteMatch = new ActionTask("Delete Match Player", (obj) =>
            {
                GlobalGameDataManager.Instance.DeleteMatchPlayer();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(deleteMatch);

            var deleteMeta = new ActionTask("Delete Meta Player", (obj) =>
            {
                GlobalGameDataManager.Instance.DeleteMetaPlayer();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(deleteMeta);

            var introLoadTask = new LoadBundlesTask("Meta Bundles Load", zoneKey);
            tasks.Add(introLoadTask);

            var setupTask = new ActionTask("Meta Data Update", (obj) =>
            {
                GlobalGameDataManager.SetupMetaLoad(zoneKey, "IntroLoadScene");
                obj.ExecutionComplete(true);
            }, true);

            tasks.Add(setupTask);

            var sceneLoadTask = new LoadSceneTask("Load Scene", zoneKey, sceneName);
            tasks.Add(sceneLoadTask);

            var metaUpdateTask = new ActionTask("Meta Data Update", (obj) =>
            {
                GlobalGameDataManager.Instance.UpdateMetaSequenceData();
                obj.ExecutionComplete(true);
            }, true);

            tasks.Add(metaUpdateTask);

            var metaTask = new ActionTask("Meta Loaded", (obj) =>
            {
                GlobalGameDataManager.OnMetaSceneLoaded();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(metaTask);

            var metaPrep = new ActionTask("Meta Start", (obj) =>
            {
                GlobalGameDataManager.OnPlayMetaScene();
                obj.ExecutionComplete(true);
            }, true);
            tasks.Add(metaPrep);



            screen.TransitionScene(string.Empty, string.Empty, 
                string.Empty, string.Empty,
                "IntroLoadScene", 
                tasks);

            Resources.UnloadUnusedAssets();

        }

        /// <summary>
        /// Finds the scene whose name contains the task's SceneName, falling back to the active
        /// scene, and returns the first InterstitialLoadScreen under its root objects, or null if
        /// there is none. The task must be a LoadSceneTask; any other type leaves sceneTask null
        /// and the loop throws.
        /// </summary>
        private InterstitialLoadScreen GetLoadScreen(ITask task)
        {
	        LoadSceneTask sceneTask = task as LoadSceneTask;
	        Scene mainScene = SceneManager.GetActiveScene();
	        for (int i = 0; i < SceneManager.sceneCount; i++)
	        {
		        var scene = SceneManager.GetSceneAt(i);
		        if (scene.name.Contains(sceneTask.SceneName))
		        {
			        mainScene = scene;
			        break;
		        }
	        }
	        var roots = mainScene.GetRootGameObjects();

	        InterstitialLoadScreen screen = null;

	        foreach (var root in roots)
	        {
		        screen = root.GetComponentInChildren<InterstitialLoadScreen>();

		        if (screen != null)
		        {
			        break;
		        }
	        }
	        return screen;
        }

        protected override void CustomRun()
        {
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.GlobalCommonData.DialogModels);
        }

        protected void OnComplete()
        {
            Log.Show(Log.MIDEREL_APP_CHANNEL, ">>>>>>>>>>>>>>>>>>>> LOADED");
        }

        /// <summary>
        /// Releases what the launch set up: the game players, the open dialogs, the saved player
        /// data and network session (Dispose), every scene loaded over the bootstrap scene, and the
        /// managers InitializeManagers added, which the reload adds and initializes again.
        /// </summary>
        protected override void CustomPrepForReload()
        {
            GlobalGameDataManager.Instance.DeleteMatchPlayer();
            GlobalGameDataManager.Instance.DeleteMetaPlayer();
            UIDialogManager.CloseAllOpenDialogs();
            Dispose();

            // Walks from the last loaded scene down to the first, skipping only the bootstrap
            // scene.
            for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name != BootstrapSceneName)
                {
                    AssetManager.UnloadSceneAsync(scene.name);
                }
            }

            // Destroying the added managers lets InitializeManagers add fresh ones on the next
            // launch. Clearing the list keeps them from being destroyed a second time.
            foreach (Component manager in _addedManagers)
            {
                Destroy(manager);
            }
            _addedManagers.Clear();

            // Called last, after every teardown step has been issued.
            PrepForReloadComplete();
        }

        /// <summary>
        /// The relaunch loads again from the app load scene.
        /// </summary>
        protected override void CustomReloading()
        {
            CustomStartLoading();
        }

        /// <summary>
        /// Charges the pending heart before saving so the lost life is part of the saved data. It
        /// then disposes the network session and the base state.
        /// </summary>
        protected override void Dispose()
        {
            var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            if (playerModel != null && playerModel.IsWaitingForLevelResultForHeart)
            {
                playerModel.IsWaitingForLevelResultForHeart = false;
                MiderelPlayerDataManager.GetOverrideInstance().SubtractLives(1);
            }

            if (PlayerDataManager.Instance != null)
            {
                PlayerDataManager.Instance.SaveData(false);
            }

            if (NetworkManager.Instance)
            {
                NetworkManager.Instance.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// True only when the player has pending unlock task UI and either has no active board, or
        /// has an uncompleted active board at board index 0. Examples: one pending entry with an
        /// empty board GUID gives true; a completed board at index 0 gives false; an empty pending
        /// list gives false whatever the board.
        /// </summary>
        public bool ShouldPlayQuickplay()
        {
            var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

            var boardIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(playerModel.CurrentActiveBoardGUID);

            if (playerModel.PendingUnlockTaskUI.Count > 0)
            {
                if (string.IsNullOrEmpty(playerModel.CurrentActiveBoardGUID) ||
                    (!string.IsNullOrEmpty(playerModel.CurrentActiveBoardGUID)
                    && !playerModel.HasCompletedBoard(playerModel.CurrentActiveBoardGUID) && boardIndex == 0))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any loaded scene's name contains IntroLoadScene.
        /// </summary>
        public bool IsInIntroScene()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name.Contains("IntroLoadScene"))
                    return true;
            }

            return false;
        }
    }
}
