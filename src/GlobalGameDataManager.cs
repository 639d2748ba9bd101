/*
 * Moves the game between meta zones, match-3 boards and a blank scene, and holds global data read
 * from asset bundles. Each transition first loads the interstitial scene additively. Its finished
 * handler finds the InterstitialLoadScreen and gives it an ordered task list that removes the old
 * player, swaps bundles and scenes, then creates and starts the new one. Pending state (meta scene
 * key and model, board, powerups, stars, source scene) lives on the singleton instance. The load
 * calls set it, the task steps read it, and it is cleared once the new scene starts. Match results
 * update and save the player model, and the FTUE helpers gate tutorial dialogs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Mitosis;
using Mitosis.DecoratorMetaGame;
using Quavinix;

public class GlobalGameDataManager : BaseManager<GlobalGameDataManager>
{
	/// <summary>
	/// Debug menu reference on the scene instance. SetupDebugMenu initializes it through the
	/// singleton, so it must be assigned before that call.
	/// </summary>
	public DebugMenu Debug;
	

	//Meta
	public static DecoratorMetaConfig MetaConfigData { get; private set; }

	/// <summary>
	/// Global meta configuration, set by LoadMetaGlobalData. SetupMetaLoad reads its DialogModels,
	/// so that load has to happen before any meta scene load.
	/// </summary>
	public static DecoratorMetaGlobalModel MetaGlobalData { get; private set; }

	/// <summary>
	/// Task data, filled by LoadMetaTasksData from the same "metaglobal" bundle as the quest model
	/// below.
	/// </summary>
	public static DecoratorMetaSceneTasksModel MetaTasksModel { get; private set; }
	
	public static DecoratorMetaSceneQuestsModel MetaQuestsModel { get; private set; }
	
	public static Dictionary<string, SceneModel> MetaZoneModels { get; private set; }

	/// <summary>
	/// Key of the meta zone being loaded, in the form name_number. SetupMetaLoad sets it, the meta
	/// transition steps read it, and OnPlayMetaScene or UnloadPendingMetaScene clears it back to
	/// empty.
	/// </summary>
	private string _pendingMetaScene = string.Empty;
	/// <summary>
	/// Scene model built by UpdateMetaSequenceData and consumed by OnMetaSceneLoaded to create the
	/// meta player. It stays null when the pending key has no underscore part.
	/// </summary>
	private SceneModel _pendingMetaSceneModel = null;
	/// <summary>
	/// Scene passed to the interstitial as the one being left. It is reset to empty right after the
	/// meta transition is handed off.
	/// </summary>
	private string _sourceScene = string.Empty;

    //Match3
    public static IGameGlobalModel M3GlobalData { get; private set; }

    /// <summary>
    /// Board models keyed by string. No code here assigns this property.
    /// </summary>
    public static Dictionary<string, IBoardModel> M3BoardModels { get; private set; }

	//Common
	public static CommonDataModel GlobalCommonData { get; private set; }

	//Campaign
	public static CampaignContainerModel CampaignData = new CampaignContainerModel();
    
	/// <summary>
	/// Loads both common bundles, then deserializes the common data from "commondata" and publishes
	/// it through CommonDataModel.Instance and GlobalCommonData. The FTUE helpers below read it.
	/// </summary>
	public static void LoadCommonGlobalData()
	{
		AssetManager.LoadBundle("commondata");
		AssetManager.LoadBundle("commondialogs");

		CommonDataModel.Instance = AssetManager.LoadJson<CommonDataModel>("commondata", "CommonGlobalData");
		GlobalCommonData = CommonDataModel.Instance;
	}

	/// <summary>
	/// The bundle load comes before the containment check, because the check looks inside that
	/// bundle. A missing asset leaves the current CampaignData untouched.
	/// </summary>
	public static void LoadCampaignData()
	{
		AssetManager.LoadBundle("commondata");
		if(AssetManager.DoesBundleContainAsset("commondata", "CampaignData"))
		{
			CampaignData = AssetManager.LoadJson<CampaignContainerModel>("commondata", "CampaignData");
		}
	}
	
	/// <summary>
	/// Loads the bundle first, then reads the global meta model from it.
	/// </summary>
	public static void LoadMetaGlobalData()
	{
		AssetManager.LoadBundle("metaglobal");
		MetaGlobalData = AssetManager.LoadJson<DecoratorMetaGlobalModel>("metaglobal", "DecorateMetaGameGlobal");
	}

	/// <summary>
	/// The game factory builds the match-3 global model from the "m3global" bundle. LoadBoard,
	/// RecordMatch3Results and the FTUE checks depend on it.
	/// </summary>
	public static void LoadMatch3GlobalData()
	{
		AssetManager.LoadBundle("m3global");
		M3GlobalData = MitosisApp.Instance.gameFactory.CreateOrLoadGameGlobalModel("m3global", "M3Global"); 
    }
	
	/// <summary>
	/// Reads both the task model and the quest model from the "metaglobal" bundle, which is loaded
	/// first.
	/// </summary>
	public static void LoadMetaTasksData()
	{
		AssetManager.LoadBundle("metaglobal");
		MetaTasksModel = AssetManager.LoadJson<DecoratorMetaSceneTasksModel>("metaglobal", "DecorateMetaTasksData");
		MetaQuestsModel = AssetManager.LoadJson<DecoratorMetaSceneQuestsModel>("metaglobal", "DecorateMetaQuestsData");
	}

    public static void SetupDebugMenu()
    {
        Instance.Debug.Initialize();
    }
    
    /// <summary>
    /// Returns the scene recorded by the last transition. If none has been recorded yet, it falls
    /// back to the zone of the player's pending or current task.
    /// </summary>
    public static string GetLastLoadedScene()
    {
	    MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
	    string currentPlayerZone = player.GetZoneForPendingOrCurrentTask();
	    return (string.IsNullOrEmpty(Instance._lastLoadedScene)) ? currentPlayerZone : Instance._lastLoadedScene;
    }

    private string _lastLoadedScene = string.Empty;

	//Match3
	private IBoardModel _pendingBoardModel = null;
	/// <summary>
	/// Powerups chosen before the match. OnStartBoard copies them into the game and then nulls this
	/// field.
	/// </summary>
	private List<Match3Constants.Color> _pendingPreGamePowerups = null;
    /// <summary>
    /// Completion flag and star count of the board's earlier play. OnStartBoard passes them to
    /// StartGame and then resets them to false and 0.
    /// </summary>
    private bool _pendingBoardCompleted = false;
    /// <summary>
    /// Set in LoadBoard from M3GlobalData.IsHardBoard and read through IsPendingBoardHard. It is
    /// not reset when the board starts.
    /// </summary>
    private bool _pendingBoardIsHard = false;
    private int _pendingBoardStars = 0;

	protected override void CustomDispose()
	{
		
	}

    /// <summary>
    /// Stores everything OnStartBoard needs on the singleton before the interstitial loads. The
    /// match transition continues in OnInterstitialMatchSceneLoaded.
    /// </summary>
    public static void LoadBoard(IBoardModel board, List<Match3Constants.Color> preGamePowerups, bool previouslyCompleted, int previousStars)
    {
	    BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel = board;
	    BaseManager<GlobalGameDataManager>.Instance._pendingPreGamePowerups = preGamePowerups;
		BaseManager<GlobalGameDataManager>.Instance._pendingBoardCompleted = previouslyCompleted;
		BaseManager<GlobalGameDataManager>.Instance._pendingBoardStars = previousStars;

		// The hard flag is looked up from the global match-3 data by the board's GUID.
		BaseManager<GlobalGameDataManager>.Instance._pendingBoardIsHard = M3GlobalData.IsHardBoard(board.GetGUID());

		// A null board still overwrites the pending fields, but no load or funnel event starts.
		if (BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel != null)
		{
			FunnelAnalyticsManager.FireFunnelEvent("01100_match_load_start");
			// Starts a timer for the load-finish funnel event at the moment the match load begins.
			FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("01200_match_load_finish");

			LoadSceneTask loadInterstitialTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
			loadInterstitialTask.FinishedEvent += BaseManager<GlobalGameDataManager>.Instance.OnInterstitialMatchSceneLoaded;
			loadInterstitialTask.Start();
		}
	}

	/// <summary>
	/// Restarts the board in place rather than changing scenes. The handler below uses the pending
	/// powerups for RestartMatch3Task, and only the powerups and board are replaced.
	/// </summary>
	public static void RestartBoard(List<Match3Constants.Color> powerups, IBoardModel boardModel)
	{
		LoadSceneTask loadInterstitialTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
		loadInterstitialTask.FinishedEvent += BaseManager<GlobalGameDataManager>.Instance.OnInterstitialRestartSceneLoaded;
		loadInterstitialTask.Start();

		BaseManager<GlobalGameDataManager>.Instance._pendingPreGamePowerups = powerups;
		BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel = boardModel;
	}

	/// <summary>
	/// Only the pending board is replaced. Nothing happens if the singleton is not yet present.
	/// </summary>
	public static void SetPendingBoard(IBoardModel board)
	{
		if (BaseManager<GlobalGameDataManager>.Instance != null)
		{
			BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel = board;
		}
	}

    /// <summary>
    /// Runs when the interstitial scene finishes loading for a restart. It logs the level start and
    /// then runs RestartMatch3Task with the pending powerups, without unloading any scene.
    /// </summary>
    private void OnInterstitialRestartSceneLoaded(ITask task)
	{
		LoadSceneTask loadSceneTask = task as LoadSceneTask;

		// The interstitial is found by a substring match on the task's scene name, defaulting to
		// the active scene. The first root object whose hierarchy holds an InterstitialLoadScreen
		// supplies the screen. The other interstitial handlers repeat this lookup.
		Scene loadedInterstitialScene = SceneManager.GetActiveScene();
        for (int sceneIdx = 0; sceneIdx < SceneManager.sceneCount; ++sceneIdx)
        {
            Scene searchScene = SceneManager.GetSceneAt(sceneIdx);
            if (searchScene.name.Contains(loadSceneTask.SceneName))
            {
                loadedInterstitialScene = searchScene;
                break;
            }
        }

        InterstitialLoadScreen interstitialLoadScreen = null;
        foreach (GameObject go in loadedInterstitialScene.GetRootGameObjects())
        {
            interstitialLoadScreen = go.GetComponentInChildren<InterstitialLoadScreen>();
            if (interstitialLoadScreen != null)
                break;
        }

        List<ITask> tasks = new List<ITask>();

        ActionTask logLevelStartTask = new ActionTask("Log Level Start Event", (obj) =>
        {
                LogLevelStart();
            obj.ExecutionComplete(true, string.Empty);
        }, true);
        tasks.Add(logLevelStartTask);

        RestartMatch3Task restartMatch3Task = new RestartMatch3Task("Restart Match 3", _pendingPreGamePowerups);
        tasks.Add(restartMatch3Task);

		interstitialLoadScreen.TransitionInPlace(tasks);
	}

	private void OnInterstitialMatchSceneLoaded(ITask task)
	{
		LoadSceneTask loadSceneTask = task as LoadSceneTask;
		// Unsubscribing keeps a later interstitial load from calling this match handler again.
		loadSceneTask.FinishedEvent -= BaseManager<GlobalGameDataManager>.Instance.OnInterstitialMatchSceneLoaded;

		Scene loadedInterstitialScene = SceneManager.GetActiveScene();
		for (int sceneIdx = 0; sceneIdx < SceneManager.sceneCount; ++sceneIdx)
		{
			Scene searchScene = SceneManager.GetSceneAt(sceneIdx);
			if (searchScene.name.Contains(loadSceneTask.SceneName))
			{
				loadedInterstitialScene = searchScene;
				break;
			}
		}

		InterstitialLoadScreen interstitialLoadScreen = null;
		foreach(GameObject go in loadedInterstitialScene.GetRootGameObjects())
		{
			interstitialLoadScreen = go.GetComponentInChildren<InterstitialLoadScreen>();
			if(interstitialLoadScreen != null)
				break;
		}
		
		// Order matters. Both old players are deleted, then the board is created, then
		// OnBoardLoaded records the provisional result and OnStartBoard starts play and clears the
		// pending board. OnStartBoard needs the board that CreateBoardTask built.
		List<ITask> tasks = new List<ITask>();
		ActionTask deleteMatchPlayerTask = new ActionTask("Delete Match Player", (obj) =>
		{
			DeleteMatchPlayer();
			obj.ExecutionComplete(true, string.Empty);
		}, true);

		tasks.Add(deleteMatchPlayerTask);

		ActionTask deleteMetaPlayerTask = new ActionTask("Delete Meta Player", (obj) =>
		{
			DeleteMetaPlayer();
			obj.ExecutionComplete(true, string.Empty);
		}, true);

		tasks.Add(deleteMetaPlayerTask);

		CreateBoardTask createBoardTask = new CreateBoardTask("Create Board", _pendingBoardModel);
		tasks.Add(createBoardTask);

		ActionTask match3LoadedTask = new ActionTask("Match3 Loaded", (obj) =>
		{
	    	OnBoardLoaded();
			obj.ExecutionComplete(true, string.Empty);
		}, true);

		tasks.Add(match3LoadedTask);

		ActionTask startMatch3Task = new ActionTask("Start Match3 Game", (obj) =>
		{
			OnStartBoard();
			obj.ExecutionComplete(true, string.Empty);
		}, true);

		tasks.Add(startMatch3Task);

		PlayerDataManager dataMgr = BaseManager<PlayerDataManager>.Instance;
		MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

		string zoneToUnload;
		// The player's last loaded meta zone is the one handed to the transition for removal.
		zoneToUnload = player.LastLoadedZone;

		// GetLastLoadedScene() is evaluated here before _lastLoadedScene becomes "Match3", so the
		// transition receives the scene being left.
		interstitialLoadScreen.TransitionScene(zoneToUnload, "match3scene", "Match3", string.Empty, GetLastLoadedScene(), tasks);
		BaseManager<GlobalGameDataManager>.Instance._lastLoadedScene = "Match3";
	}

	/// <summary>
	/// Stops the meta player's current sequence action before destroying the player. Each step runs
	/// only while an instance exists, so calling this with no meta player does nothing.
	/// </summary>
	public void DeleteMetaPlayer()
	{
		if (DecoratorMetaPlayer.Instance != null)
		{
			DecoratorMetaPlayer.Instance.SequenceHandler.StopCurrentAction();
		}

		if (DecoratorMetaPlayer.Instance != null)
		{
			DecoratorMetaPlayer.DestroyPlayer();
		}
	}

	/// <summary>
	/// Destroys the root GameObject of the match-3 player's hierarchy, then lets the player
	/// instance run its own DestroyPlayer cleanup.
	/// </summary>
	public void DeleteMatchPlayer()
	{
		UnityEngine.Object match3Object = MitosisApp.Instance.gameFactory.GamePlayerInstance as UnityEngine.Object;
		if (MitosisApp.Instance.gameFactory != null && match3Object != null)
		{
			if (MitosisApp.Instance.gameFactory.GamePlayerInstance.gameObject != null)
			{
				Destroy(MitosisApp.Instance.gameFactory.GamePlayerInstance.gameObject.transform.root.gameObject);
			}

			MitosisApp.Instance.gameFactory.GamePlayerInstance.DestroyPlayer();
		}
	}

	/// <summary>
	/// Frees loaded assets that nothing references, through Unity's Resources API.
	/// </summary>
	public static void UnloadUnusedAssets()
    {
        Resources.UnloadUnusedAssets();
	}

    //Meta
	private void OnInterstitialMetaSceneLoaded(ITask task)
	{
			LoadSceneTask loadSceneTask = task as LoadSceneTask;
			loadSceneTask.FinishedEvent -= BaseManager<GlobalGameDataManager>.Instance.OnInterstitialMetaSceneLoaded;

			Scene loadedInterstitialScene = SceneManager.GetActiveScene();
			for (int sceneIdx = 0; sceneIdx < SceneManager.sceneCount; ++sceneIdx)
			{
				Scene searchScene = SceneManager.GetSceneAt(sceneIdx);
				if (searchScene.name.Contains(loadSceneTask.SceneName))
				{
					loadedInterstitialScene = searchScene;
					break;
				}
			}

			InterstitialLoadScreen interstitialLoadScreen = null;
			foreach(GameObject go in loadedInterstitialScene.GetRootGameObjects())
			{
				interstitialLoadScreen = go.GetComponentInChildren<InterstitialLoadScreen>();
				if(interstitialLoadScreen != null)
					break;
			}

			List<ITask> tasks = new List<ITask>();
			
			string newZone = _pendingMetaScene;
			// Example: a pending zone "Area_3" gives the lowercase bundle key "area3".
			string newZoneKey = newZone.Replace("_", string.Empty).ToLower();
			string[] parsedZoneName = newZone.Split('_');
			string bundleToUnloadKey = string.Empty;
			if(parsedZoneName.Length > 1)
			{
				// The bundle to unload is the previous stage of the same zone name, so "Area_3"
				// gives "Area_2". A key with no underscore leaves this empty. A non-numeric second
				// part makes Convert.ToInt32 throw.
				bundleToUnloadKey = string.Format("{0}_{1}", parsedZoneName[0], (System.Convert.ToInt32(parsedZoneName[1]) - 1));
			}

            //Unload the current zones and meta player before load
            ActionTask deleteMatchPlayerTask = new ActionTask("Delete Match Player", (obj) =>
			{
				DeleteMatchPlayer();
				obj.ExecutionComplete(true, string.Empty);
			}, true);

			tasks.Add(deleteMatchPlayerTask);

			ActionTask deleteMetaPlayerTask = new ActionTask("Delete Meta Player", (obj) =>
			{
				DeleteMetaPlayer();
				obj.ExecutionComplete(true, string.Empty);
			}, true);

			tasks.Add(deleteMetaPlayerTask);

			UnloadBundlesTask unloadMetaBundleTask = new UnloadBundlesTask("Unload Meta Bundles Load", bundleToUnloadKey);
			tasks.Add(unloadMetaBundleTask);
			
			// Waits until the remote bundle cache reaches the download stage computed from the
			// player's current task zone, before the zone bundles load.
			WaitForDownloadStageTask waitForDownloadTask = new WaitForDownloadStageTask("Download Bundles", MitosisApp.Instance.remoteAssetBundleCache, GetLoadStageForCurrentZone(PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>()));
			tasks.Add(waitForDownloadTask);

			LoadBundlesTask loadMetaBundlesTask = new LoadBundlesTask("Meta Bundles Load", newZone);
			tasks.Add(loadMetaBundlesTask);

			LoadMetaZoneTask loadMetaZoneTask = new LoadMetaZoneTask("Meta Zone", newZone);
			tasks.Add(loadMetaZoneTask);

			// UpdateMetaSequenceData must run before OnMetaSceneLoaded, which creates the player
			// from the model it builds. OnPlayMetaScene must come last, because it clears that
			// model and the pending key.
			ActionTask updateMetaSequenceTask = new ActionTask("Meta Scene Loaded", (obj) =>
			{
				UpdateMetaSequenceData();
				obj.ExecutionComplete(true, string.Empty);
			}, true);

			tasks.Add(updateMetaSequenceTask);

			ActionTask metaSceneLoadedTask = new ActionTask("Meta Scene Loaded", (obj) =>
			{
				OnMetaSceneLoaded();
				obj.ExecutionComplete(true, string.Empty);
			}, true);

			tasks.Add(metaSceneLoadedTask);

			ActionTask playMetaSceneTask = new ActionTask("Play Meta Scene", (obj) =>
			{
				OnPlayMetaScene();
				obj.ExecutionComplete(true, string.Empty);
			}, true);

			tasks.Add(playMetaSceneTask);

			interstitialLoadScreen.TransitionScene(newZone, newZoneKey, newZone, string.Empty, _sourceScene, tasks);
			// The source scene is used only once and is cleared as soon as the transition starts.
			_sourceScene = string.Empty;
			BaseManager<GlobalGameDataManager>.Instance._lastLoadedScene = newZone;

	}

	/// <summary>
	/// Records the target zone and source scene and starts the meta load funnel timer.
	/// OnMetaSceneLoaded finalizes that timer.
	/// </summary>
	public static void SetupMetaLoad(string sceneKey, string sourceSceneKey)
	{
		// Unloads the preloaded dialog bundles listed in the global meta data, so MetaGlobalData
		// must already be loaded.
		UIDialogManager.UnloadBundlePreLoad(MetaGlobalData.DialogModels);

		FunnelAnalyticsManager.FireFunnelEvent("00400_load_meta_start");
		FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("00500_load_meta_finish");

		BaseManager<GlobalGameDataManager>.Instance._pendingMetaScene = sceneKey;
		BaseManager<GlobalGameDataManager>.Instance._sourceScene = sourceSceneKey;
	}

	/// <summary>
	/// With no callback, it takes the full interstitial path through OnInterstitialMetaSceneLoaded.
	/// </summary>
	public static void LoadMeta(string sceneKey, string sourceSceneKey, System.Action completionCallback = null)
	{
		SetupMetaLoad(sceneKey, sourceSceneKey);
		
		if (completionCallback == null)
		{
			LoadSceneTask loadInterstitialTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
			loadInterstitialTask.FinishedEvent += BaseManager<GlobalGameDataManager>.Instance.OnInterstitialMetaSceneLoaded;
			loadInterstitialTask.Start();
		}
		else
		{
			// With a callback, it builds the scene model and loads the zone scene additively and
			// directly. This path does not create or start the meta player and does not clear the
			// pending state.
			string newZoneKey = sceneKey.Replace("_", string.Empty).ToLower();

			BaseManager<GlobalGameDataManager>.Instance.UpdateMetaSequenceData();
			AssetManager.LoadSceneAsync(newZoneKey, sceneKey, LoadSceneMode.Additive, completionCallback);
		}
    }
	
	/// <summary>
	/// Builds _pendingMetaSceneModel from the pending key. For "Area_3" it reads the SceneModel
	/// asset "Area_3" from bundle "metascene3", using the part after the first underscore.
	/// </summary>
	public void UpdateMetaSequenceData()
	{
		string newZone = _pendingMetaScene;
		string[] parsedZoneName = newZone.Split('_');
		string zoneKey = string.Empty;
		if(parsedZoneName.Length > 1)
		{
			zoneKey = parsedZoneName[1];
		}

		if (!string.IsNullOrEmpty(zoneKey))
		{
			//Load and create scene
			string newZoneKey = string.Format("metascene{0}", zoneKey);
			BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel = AssetManager.LoadJson<SceneModel>(newZoneKey, newZone);

			// When the model lists sequence keys, its sequences are rebuilt by loading each key
			// from the same bundle. Keys whose asset loads as null are skipped. With an empty key
			// list, the sequences loaded in the model are kept as they are.
			if (BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel.SequenceKeys.Count > 0)
			{
				BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel.Sequences.Clear();
				foreach (string sequenceKey in BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel.SequenceKeys)
				{
					DecoratorMetaSceneSequenceActionModel noncachedSeqModel = AssetManager.LoadJson<DecoratorMetaSceneSequenceActionModel>(newZoneKey, sequenceKey);
					if (noncachedSeqModel != null)
					{
						BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel.Sequences.Add(noncachedSeqModel);
					}
				}
			}

			// Conversations follow the same rule. They are rebuilt from ConversationKeys when any
			// are listed, with null loads skipped.
			if (BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel.ConversationKeys.Count > 0)
			{
				BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel.Conversations.Clear();
				foreach (string conversationKey in BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel.ConversationKeys)
				{
					ConversationModel noncachedConversationModel = AssetManager.LoadJson<ConversationModel>(newZoneKey, conversationKey);
					if (noncachedConversationModel != null)
					{
						BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel.Conversations.Add(noncachedConversationModel);
					}
				}
			}
		}
	}

	/// <summary>
	/// Ends the meta load timer. When a scene model is pending, it creates the meta player inside
	/// the loaded zone and loads the player's saved state into it.
	/// </summary>
	public static void OnMetaSceneLoaded()
	{
		FunnelAnalyticsManager.FinalizeTimedFunnelEvent("00500_load_meta_finish");

		if(BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel != null)
		{
			// The zone scene is found by a name containing the model's Key, falling back to the
			// active scene when no loaded scene matches.
			Scene loadedMetaScene = SceneManager.GetActiveScene();
			for (int sceneIdx = 0; sceneIdx < SceneManager.sceneCount; ++sceneIdx)
			{
				Scene searchScene = SceneManager.GetSceneAt(sceneIdx);
				if (searchScene.name.Contains(BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel.Key))
				{
					loadedMetaScene = searchScene;
					break;
				}
			}

			GameObject[] rootObjects = loadedMetaScene.GetRootGameObjects();
			// The player is parented under the root named "World_Anchor" when one exists,
			// otherwise under the first root object.
			Transform parentTransform = rootObjects[0].transform;

			foreach(GameObject go in rootObjects)
			{
				if(go.name == "World_Anchor")
				{
					parentTransform = go.transform;
					break;
				}
			}

			DecoratorMetaPlayer.Create(BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel, parentTransform);
			DecoratorMetaPlayer.Instance.LoadGame(PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>());
		}
	}

	public static void ResetMetaSceneObjects()
	{
		// Assumes a meta player exists. It resets the view's dynamic objects from the current
		// player model.
		DecoratorMetaPlayer.Instance.View.ResetDynamicObjects(PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>());
	}

	/// <summary>
	/// Starts the meta game if a player exists, then saves the pending scene as the player's last
	/// loaded zone and clears the pending scene and model.
	/// </summary>
	public static void OnPlayMetaScene()
	{
		if(DecoratorMetaPlayer.Instance != null)
		{
			DecoratorMetaPlayer.Instance.StartGame();
		}

		PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>().SaveLastLoadedZone(BaseManager<GlobalGameDataManager>.Instance._pendingMetaScene);
		// The save runs even when no meta player exists.
		BaseManager<PlayerDataManager>.Instance.SaveData(true);

        BaseManager<GlobalGameDataManager>.Instance._pendingMetaSceneModel = null;
		BaseManager<GlobalGameDataManager>.Instance._pendingMetaScene = string.Empty;
	}
	
	public static bool IsMetaScenePending(string zoneKey)
	{
		// Exact string comparison against the pending key, which is empty when no meta load is
		// pending.
		return BaseManager<GlobalGameDataManager>.Instance._pendingMetaScene.Equals(zoneKey);
	}

	public static void UnloadPendingMetaScene()
	{
		// Unloads the pending zone scene by name and clears the key. With no pending key it does
		// nothing.
		if(!string.IsNullOrEmpty(BaseManager<GlobalGameDataManager>.Instance._pendingMetaScene))
		{
			AssetManager.UnloadSceneAsync(BaseManager<GlobalGameDataManager>.Instance._pendingMetaScene);
			BaseManager<GlobalGameDataManager>.Instance._pendingMetaScene = string.Empty;
		}
	}

	//Match3
	public static void OnBoardLoaded()
	{
		if(BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel != null)
		{
			MiderelPlayerDataManager miderelDataMgr = MiderelPlayerDataManager.GetOverrideInstance();
			MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
			player.IsWaitingForLevelResultForHeart = true;

			Match3Constants.GameResults results = new Match3Constants.GameResults();
			results.Result = Match3Constants.GameResults.ResultType.Quit;
            // The provisional result keeps the previous result's board GUID.
            results.BoardGuid = player.lastGameResults.BoardGuid;
            // The loss streak restarts when the pending board differs from the last result's
            // board. Example: a streak of 2 on board A, then loading board B, sets it to 0.
            if (results.BoardGuid == null || !results.BoardGuid.Equals(BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel.GetGUID()))
            {
                player.LossStreak = 0;
            }

            player.SaveGameResults(results);

            miderelDataMgr.SaveData(true);
		}
	}

	public static bool IsMatch3ScenePending()
	{
		// A board counts as pending from LoadBoard until OnStartBoard clears it.
		return BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel != null;
	}

	public static void UnloadPendingMatch3Scene()
	{
		AssetManager.UnloadSceneAsync("Match3");
	}

	/// <summary>
	/// Logs the level start, then hands copies of the pending data to the match-3 player and clears
	/// the pending board and powerups.
	/// </summary>
	public static void OnStartBoard()
	{
		LogLevelStart();
		List<Match3Constants.Color> preGamePowerups = new List<Match3Constants.Color>();
		if (BaseManager<GlobalGameDataManager>.Instance._pendingPreGamePowerups != null)
        {
			preGamePowerups = new List<Match3Constants.Color>(BaseManager<GlobalGameDataManager>.Instance._pendingPreGamePowerups);
        }
		
		FunnelAnalyticsManager.FinalizeTimedFunnelEvent("01400_match_data_load_finish");
		// skipFinale is read before the pending board is nulled two lines below. Reading it after
		// that would fail.
		bool skipFinale = BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel.GetSkipFinale();

		BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel = null;
		BaseManager<GlobalGameDataManager>.Instance._pendingPreGamePowerups = null;
		
		// These handlers stay subscribed until OnMatch3Complete removes them when the player
		// exits.
		MitosisApp.Instance.gameFactory.GamePlayerInstance.GameOverEvent += BaseManager<GlobalGameDataManager>.Instance.RecordMatch3Results;
		MitosisApp.Instance.gameFactory.GamePlayerInstance.ExitEvent += BaseManager<GlobalGameDataManager>.Instance.OnMatch3Complete;
		MitosisApp.Instance.gameFactory.GamePlayerInstance.StartGame(BaseManager<GlobalGameDataManager>.Instance._pendingBoardCompleted, BaseManager<GlobalGameDataManager>.Instance._pendingBoardStars, preGamePowerups, skipFinale);
        BaseManager<GlobalGameDataManager>.Instance._pendingBoardCompleted = false;
        BaseManager<GlobalGameDataManager>.Instance._pendingBoardStars = 0;
    }

    /// <summary>
    /// Reads the pending board and powerups for analytics, so it must run before OnStartBoard
    /// clears them. A null powerup list is logged as an empty list.
    /// </summary>
    public static void LogLevelStart()
    {
        List<Match3Constants.Color> preGamePowerups = new List<Match3Constants.Color>();
        if (BaseManager<GlobalGameDataManager>.Instance._pendingPreGamePowerups != null)
        {
            preGamePowerups = new List<Match3Constants.Color>(BaseManager<GlobalGameDataManager>.Instance._pendingPreGamePowerups);
        }

        MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        MiderelAnalyticsHelper.LogLevelStart(BaseManager<GlobalGameDataManager>.Instance._pendingBoardModel, player, preGamePowerups);
    }

    /// <summary>
    /// Handles the game-over event by updating rewards, streaks and board progress, then saving
    /// player data.
    /// </summary>
    public void RecordMatch3Results(Match3Constants.GameResults gameResults)
    {
        MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        IBoardDataProvider boardDataProvider = PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();
        
        player.IsWaitingForLevelResultForHeart = false;
        
        if (gameResults.Result == Match3Constants.GameResults.ResultType.Winner)
        {
            // A first win pays coins from bombs plus stars and 1 crystal, and advances the active
            // board to the next playable one. A repeat win pays only the star coins, and only when
            // there are any.
            if (!boardDataProvider.HasCompletedBoard(gameResults.BoardGuid))
            {
                player.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Coins, (ulong)(gameResults.CoinsFromBombs + gameResults.CoinsFromStars));
                player.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Crystals, 1);
                
                boardDataProvider.CurrentActiveBoardGUID = M3GlobalData.FindNextPlayableBoardGuid(gameResults.BoardGuid);
            }
            else if(gameResults.CoinsFromStars > 0)
            {
                player.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Coins, (ulong)gameResults.CoinsFromStars);
            }

            // Every win records stars and score for the board and clears both loss streaks.
            boardDataProvider.CompleteBoard(gameResults.BoardGuid, gameResults.Stars, gameResults.Score);
            player.LossStreak = 0;
            player.PersistentLossStreak = 0;
        }
        else if (gameResults.Result == Match3Constants.GameResults.ResultType.Loser ||
                gameResults.Result == Match3Constants.GameResults.ResultType.Quit ||
                gameResults.Result == Match3Constants.GameResults.ResultType.Draw)
        {
            // Loss, Quit and Draw each cost one life and raise the persistent streak.
            MiderelPlayerDataManager.GetOverrideInstance().SubtractLives(1);
            player.PersistentLossStreak++;
            
            // The loss streak grows when it is 0, when there is no previous board, or when the
            // previous result was on this board. Example: a streak of 2 with a loss on the same
            // board becomes 3.
            if (player.LossStreak == 0 || (player.lastGameResults.BoardGuid == null || player.lastGameResults.BoardGuid.Equals(gameResults.BoardGuid)))
            {
                player.LossStreak++;
            }
        }
        else
        {
            // Any other result type only resets the loss streak.
            player.LossStreak = 0;
        }

        // The result is saved after the streak check, because that check reads the previous
        // lastGameResults.
        player.SaveGameResults(gameResults);

        BaseManager<PlayerDataManager>.Instance.SaveData(true);
    }

	//Called when the end of level finale has finished
	public void OnMatch3Complete()
	{
		// Unsubscribes both handlers, then returns to the player's last loaded meta zone with
		// "Match3" as the source scene.
		MitosisApp.Instance.gameFactory.GamePlayerInstance.GameOverEvent -= RecordMatch3Results;
		MitosisApp.Instance.gameFactory.GamePlayerInstance.ExitEvent -= OnMatch3Complete;

		PlayerDataManager dataMgr = BaseManager<PlayerDataManager>.Instance;
		MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		
		string metaLocationZone = player.LastLoadedZone;

		LoadMeta(metaLocationZone, "Match3");
	}


    /// <summary>
    /// Returns false when managers or the player are missing or the step is done. With no FTUE
    /// model for the key, it returns true.
    /// </summary>
    public static bool CanShowFTUEDialog(string ftueModelKey)
    {
		if ((Instance == null) || (BaseManager<PlayerDataManager>.Instance == null))
			return false;

        MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		FTUEModel ftueModel = GlobalCommonData.GetFTUEModel(ftueModelKey);

        // don't show the dialog is the player is null
        if (player == null)
        {
            return false;
        }
        
		// don't show the dialog if the FTUE step is already complete
		if (player.IsFTUEStepCompleted(ftueModelKey))
		{
			return false;
		}

        if (ftueModel != null)
        {
            // The board index is looked up before the empty-GUID check. A player with no active
            // board passes at once, skipping the level and prerequisite checks.
            int playerCurrentLevelIdx = M3GlobalData.FindBoardIndex(player.CurrentActiveBoardGUID);
            if (string.IsNullOrEmpty(player.CurrentActiveBoardGUID))
            {
                // FTUE should only observe wait for player to begin the match button to start FTUE 
                return true;
            }
            
            // don't show the dialog if the level requirement isn't met (we use -1 for meta dialogs, which need explicit unlock logic to show)
    	    if (playerCurrentLevelIdx < ftueModel.LevelRequirement || ftueModel.LevelRequirement < 0)
    		{
    			return false;
    		}
    
    		// don't show the dialog if the prereqs aren't complete
            foreach (string ftuePrereq in ftueModel.FTUEPrerequisites)
            {
                if (!player.IsFTUEStepCompleted(ftuePrereq))
                {
                    return false;
                }
            }
        }
		
		return true;
    }

    /// <summary>
    /// When the key has an FTUE model, it shows the shared FTUEStepDialog with that model.
    /// Otherwise it shows a dialog named by the key itself. It returns whether anything was shown.
    /// </summary>
    public static bool ShowFTUEStepDialog(string ftueModelKey)
    {
        if (CanShowFTUEDialog(ftueModelKey))
        {
			FTUEModel ftueModel = GlobalCommonData.GetFTUEModel(ftueModelKey);
			if (ftueModel != null)
			{
				UIDialogManager.ShowDialog<FTUEStepDialog>("FTUEStepDialog", ftueModel);
			}
			else
			{
				UIDialogManager.ShowDialog(ftueModelKey);
			}

            return true;
        }

        return false;
    }

    /// <summary>
    /// Advances the open FTUEStepDialog to the given step. It returns false when that dialog is not
    /// showing, and otherwise returns the dialog's own result.
    /// </summary>
    public static bool PlayNextStepFTUEDialog(string ftueModelKey, System.Action completionCallback = null)
	{
		if (UIDialogManager.IsDialogShowing("FTUEStepDialog"))
		{
			FTUEModel ftueModel = GlobalCommonData.GetFTUEModel(ftueModelKey);
			FTUEStepDialog ftueStepDialog = UIDialogManager.GetLoadedDialog<FTUEStepDialog>();
			return ftueStepDialog.PlayNextStep(ftueModel, completionCallback);
		}

		return false;
	}
	
	/// <summary>
	/// Marks a step complete only when the key is non-empty, the managers and player exist, the
	/// step is not yet done, and every prerequisite is done. The level requirement is not checked
	/// here.
	/// </summary>
	public static bool MarkFTUEComplete(string ftueModelKey)
	{
		if (string.IsNullOrEmpty(ftueModelKey))
			return false;

		if ((Instance == null) || (BaseManager<PlayerDataManager>.Instance == null))
			return false;

        MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		FTUEModel ftueModel = GlobalCommonData.GetFTUEModel(ftueModelKey);

        if (player == null)
            return false;

		// don't complete the FTUE step if it is already complete
		if (player.IsFTUEStepCompleted(ftueModelKey))
		{
			return false;
		}

        // don't complete the FTUE step if the prereqs aren't complete
        if (ftueModel != null)
        {
            foreach (string ftuePrereq in ftueModel.FTUEPrerequisites)
            {
                if (!player.IsFTUEStepCompleted(ftuePrereq))
                {
                    return false;
                }
            }
        }

        player.CompleteFTUEStep(ftueModelKey);

		return true;
	}
    
	/// <summary>
	/// Leaves the meta zone for a blank scene through the interstitial.
	/// </summary>
	public static void LoadBlankFromMeta()
	{
		LoadSceneTask loadInterstitialTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
		loadInterstitialTask.FinishedEvent += BaseManager<GlobalGameDataManager>.Instance.OnLoadBlankFromMeta;
		loadInterstitialTask.Start();
	}

	private void OnLoadBlankFromMeta(ITask task)
	{
		LoadSceneTask loadSceneTask = task as LoadSceneTask;

		Scene loadedInterstitialScene = SceneManager.GetActiveScene();
		for (int sceneIdx = 0; sceneIdx < SceneManager.sceneCount; ++sceneIdx)
		{
			Scene searchScene = SceneManager.GetSceneAt(sceneIdx);
			if (searchScene.name.Contains(loadSceneTask.SceneName))
			{
				loadedInterstitialScene = searchScene;
				break;
			}
		}

		InterstitialLoadScreen interstitialLoadScreen = null;
		foreach(GameObject go in loadedInterstitialScene.GetRootGameObjects())
		{
			interstitialLoadScreen = go.GetComponentInChildren<InterstitialLoadScreen>();
			if(interstitialLoadScreen != null)
				break;
		}

		List<ITask> tasks = new List<ITask>();

		// The last loaded zone names both the bundles to unload and the scene handed to the
		// transition.
		string newZone = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>().LastLoadedZone;
		
		//Unload the meta
		UnloadBundlesTask unloadMetaBundleTask = new UnloadBundlesTask("Unload Meta", newZone);
		tasks.Add(unloadMetaBundleTask);
		
		ActionTask deleteMetaPlayerTask = new ActionTask("Delete Meta Player", (obj) =>
		{
			DeleteMetaPlayer();
            obj.ExecutionComplete(true, string.Empty);
		}, true);

		tasks.Add(deleteMetaPlayerTask);

		PlayerDataManager dataMgr = BaseManager<PlayerDataManager>.Instance;
		string zoneToUnload = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>().LastLoadedZone;

		interstitialLoadScreen.TransitionScene(zoneToUnload, string.Empty, "BlankScene", string.Empty, zoneToUnload, tasks);
	}

	/// <summary>
	/// Leaves a match for a blank scene through the interstitial, deleting only the match-3 player.
	/// </summary>
	public static void LoadBlankFromMatch()
	{
		LoadSceneTask loadInterstitialTask = new LoadSceneTask("Interstitial Load Scene", "InterstitialLoadScene", "interstitialloadscene", LoadSceneMode.Additive);
		loadInterstitialTask.FinishedEvent += BaseManager<GlobalGameDataManager>.Instance.OnLoadBlankFromMatch;
		loadInterstitialTask.Start();
	}

	private void OnLoadBlankFromMatch(ITask task)
	{
		LoadSceneTask loadSceneTask = task as LoadSceneTask;

		Scene loadedInterstitialScene = SceneManager.GetActiveScene();
		for (int sceneIdx = 0; sceneIdx < SceneManager.sceneCount; ++sceneIdx)
		{
			Scene searchScene = SceneManager.GetSceneAt(sceneIdx);
			if (searchScene.name.Contains(loadSceneTask.SceneName))
			{
				loadedInterstitialScene = searchScene;
				break;
			}
		}

		InterstitialLoadScreen interstitialLoadScreen = null;
		foreach(GameObject go in loadedInterstitialScene.GetRootGameObjects())
		{
			interstitialLoadScreen = go.GetComponentInChildren<InterstitialLoadScreen>();
			if(interstitialLoadScreen != null)
				break;
		}

		List<ITask> tasks = new List<ITask>();

		string currentZone = _pendingMetaScene;
		string currentZoneKey = currentZone.Replace("_", string.Empty).ToLower();

		//Unload from matching
		ActionTask deleteMatchPlayerTask = new ActionTask("Delete Match Player", (obj) =>
		{
			DeleteMatchPlayer();
			obj.ExecutionComplete(true, string.Empty);
		}, true);

		tasks.Add(deleteMatchPlayerTask);

		PlayerDataManager dataMgr = BaseManager<PlayerDataManager>.Instance;
		// The transition leaves from "Match3", with "BlankScene" as its second argument.
		interstitialLoadScreen.TransitionScene(string.Empty, "BlankScene", string.Empty, string.Empty, "Match3", tasks);
	}

	public static bool IsPendingBoardHard()
	{
		// Returns the hard flag computed for the most recent LoadBoard call.
		return BaseManager<GlobalGameDataManager>.Instance._pendingBoardIsHard;
	}
	
	/// <summary>
	/// Maps the player's task zone to a remote download stage. For zone "Area_3" the stage is
	/// RemoteDownloadStage.ZONE_LOAD_START_COUNT plus 3, clamped to between 1001 and 1999.
	/// </summary>
	public static int GetLoadStageForCurrentZone(MiderelPlayerModel argPlayerModel)
	{
		int loadStage = -1;
		
		if (argPlayerModel != null)
		{
			string currentZone = argPlayerModel.GetZoneForPendingOrCurrentTask();
			if (!string.IsNullOrEmpty(currentZone))
			{
				// take zone information, get stage information
				string[] stageInfo = currentZone.Split('_');
				// A null player, an empty zone or a zone with no underscore returns -1.
				if (stageInfo.Length > 1)
				{
					// stage info is the part after the '_'
					string stageStr = stageInfo[1];
					int currentStage = -1;
					// int.TryParse sets the result to 0 when it fails, so a non-numeric stage part
					// is treated as stage 0 rather than -1.
					int.TryParse(stageStr, out currentStage);
					
					if (currentStage > -1)
					{
						loadStage = RemoteDownloadStage.ZONE_LOAD_START_COUNT + currentStage;
						loadStage = Mathf.Clamp(loadStage, 1001, 1999);
					}
				}
			}
			
		}
		
		return loadStage;
	}

}
