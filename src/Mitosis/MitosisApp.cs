/*
 * Bootstraps a Unity game from one persistent root object: on the first Awake it sets up logging,
 * the Updater, the bundle config and the random service, then on the next frame either loads the
 * full stack or runs directly. Loading follows a chain of virtual steps, LoadFullApplication to
 * CustomStartLoading to CustomUpdateLoading to OnReadyToPlay to CustomRun, which subclasses
 * override to insert their own work. Relaunch runs a second chain, PrepForReload to Reload to
 * CleanScene to CustomReloading, which destroys unanchored scene objects before rejoining
 * OnReadyToPlay. The static Status records each phase and logs every change, while uncaught
 * exceptions are captured from Unity's log and posted by a polling coroutine.
 */
global using QuavinixApp = Mitosis.MitosisApp;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;
using System.Diagnostics;
using UnityEngine.SceneManagement;
using Quavinix;

using Debug = UnityEngine.Debug;

namespace Mitosis
{

  // Abstract Mitosis application class that is designed only to bootstrap a game
  [RequireComponent(typeof(Updater))]
  public abstract class MitosisApp : MonoBehaviour {


    #region AppStatic

    // Main application Events
    public static event Action<bool> OnMitosisApplicationFocusChanged;
    public static event Action OnMitosisApplicationQuit;

    public enum AppStatus {
      Launched,
      Loading,
      Running,
      Relaunched,
      Exception,
      PrepForReload,
      Reloading,
      Closing,
      Closed
    };

    /// <summary>
    /// Static so it outlives scene reloads; Launched is the only state in which Awake performs
    /// initialization.
    /// </summary>
    private static AppStatus _status = AppStatus.Launched;

    public static AppStatus Status {
      get { return _status; }
      set {
        _status = value;
        Log.Show(Log.MITOSIS_APP_CHANNEL, "APPLICATION STATE CHANGE: " + _status.ToString());
      }
    }

    /// <summary>
    /// Assigned once in Awake while Status is Launched.
    /// </summary>
    public static MitosisApp Instance { get; protected set; }

    public static string BootstrapSceneName { get; protected set; }

    #endregion


    #region Instance
    // Used to store configuration parameters for the backend servers
    public Core.EditorServerConfig ServerConfig;

    // Used to store configuration parameters for the bundle management system
    public Core.EditorBundleConfig BundleConfig;

    /// <summary>
    /// Shared by PrepForReload, which calls Reset on it, so Awake must have assigned it before any
    /// reload.
    /// </summary>
    protected static Updater _updater = null;

    protected static int _exceptionCount = 0;

    public TextAsset BundleConfigFile;

    public BundleConfigModel BundleConfigModel;

    public GamePlayerFactory gameFactory = new GamePlayerFactory();

    public RemoteAssetBundleCache remoteAssetBundleCache;

    public IPushNotificationBridge localPushNotificationProvider;

    /// <summary>
    /// Takes local time (DateTime.Now) when the component is constructed.
    /// </summary>
    public DateTime LastUserSessionTimestamp = DateTime.Now;

    /// <summary>
    /// Holds at most one pending report: a second exception before the coroutine's next poll
    /// overwrites the first.
    /// </summary>
    private string cachedStackTraceToSend = string.Empty;

    /// <summary>
    /// The crash-report coroutine and the funnel timer start on every Awake, but the rest runs only
    /// while Status is Launched, so a later Awake does not replace Instance or register the log
    /// handler again.
    /// </summary>
    private void Awake() {

      StartCoroutine(CheckAndSendCachedStackTrace());

      FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("00100_app_load");

      if (Status == AppStatus.Launched) {

        // Logging is created and initialized before any other setup step so later steps can log.
        if (gameObject.GetComponent<Log>() == null) { //Init logging system immediately
          gameObject.AddComponent<Log>();
          Log.Initialize();
        }
        DontDestroyOnLoad(this);

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Unity raises logMessageReceived for every log message; HandleUncaughtException keeps
        // only exceptions.
        Application.logMessageReceived += Instance.HandleUncaughtException;
        // Records the scene active at launch, before any scene change.
        BootstrapSceneName = SceneManager.GetActiveScene().name;

        TrashCan.Create();

        if (gameObject.GetComponent<Updater>() == null) {
          gameObject.AddComponent<Updater>();
        }
        // Fetched after the possible AddComponent, so a component exists here whether or not one
        // was attached in the scene.
        _updater = gameObject.GetComponent<Updater>();
        _updater.Initialize( Updater.ChronoStyle.Unlimited, Updater.DEFAULT_TIME_THRESHOLD_SEC);

        // BundleConfigFile must be assigned in the inspector; its JSON text is deserialized once,
        // at launch.
        this.BundleConfigModel = JsonConvert.DeserializeObject<BundleConfigModel>(BundleConfigFile.text);

        RandomService.Inst.Initialize(); // Initialize so that SessionId can be created

        // Check whether this is a utility app only or the full application should be loaded.
        if (!IsUitilityApplication) {
          // Deferred one frame, so LoadFullApplication runs after the Awake calls of the current
          // frame.
          Updater.ExecuteNextFrame(LoadFullApplication);
        }
        else {
          Status = AppStatus.Running;
          Updater.ExecuteNextFrame(CustomRun);
        }
      }
    }

		/// Whether the app is full application, or a small utility part of the whole.
    public virtual bool IsUitilityApplication { get { return true; } }

    /// <summary>
    /// The cache is built after ManifestManager.Initialize so it receives the DeviceManifest as it
    /// stands after that call; the session handler is attached before CustomStartLoading so
    /// sessions started during loading still download manifests.
    /// </summary>
    protected void LoadFullApplication()
    {
      Status = AppStatus.Loading;

      if (gameObject.GetComponent<DataManager>() == null) {
        gameObject.AddComponent<DataManager>();
      }

      // The same folder is passed to AssetManager on the next lines and to the remote bundle
      // cache.
      var cacheLocation = Application.persistentDataPath + "/AssetBundleCache";

      DataManager.Initialize(ServerConfig, BundleConfig);
      ManifestManager.Initialize();
      AssetManager.Initialize(Application.persistentDataPath + "/AssetBundleCache");

      remoteAssetBundleCache = new RemoteAssetBundleCache(cacheLocation, this, BundleConfig, ManifestManager.DeviceManifest, this.BundleConfigModel);

      SessionEndpointModel.OnAnyUserSessionStarted += SessionEndpointModel_OnAnyUserSessionStarted;

      CustomStartLoading();
    }

    /// <summary>
    /// Only LogType.Exception entries are cached; errors and warnings pass through. Message and
    /// trace are joined with "::" so the report carries both in one string.
    /// </summary>
    void HandleUncaughtException(string condition, string stackTrace, LogType type)
    {
      if (type == LogType.Exception) {

        cachedStackTraceToSend = condition + "::" + stackTrace;

        CustomHandleException(condition, stackTrace);
      }
    }

    #region StackTraceError

    /// <summary>
    /// Loops for the component's life, waking every 3 seconds of real time, unaffected by
    /// Time.timeScale. When a trace is waiting it builds a payload of user id, stack, device data
    /// and the stack string's hash code, sends it if a NetworkManager exists, then clears the slot
    /// whether or not it was sent.
    /// </summary>
    private IEnumerator CheckAndSendCachedStackTrace()
    {
      while (true) {
        if (!string.IsNullOrEmpty(cachedStackTraceToSend)) {
          string stackTrace = cachedStackTraceToSend;
          int stackTraceHashCode = stackTrace.GetHashCode();

          DeviceData deviceData = new DeviceData();
          deviceData.platform = AnalyticsHelper.GetPlatformStringForAnalytics();
          deviceData.id = SystemInfo.deviceUniqueIdentifier;
          deviceData.model = SystemInfo.deviceModel;
          deviceData.os = SystemInfo.operatingSystem;
          deviceData.language = Application.systemLanguage.ToString().ToLower();

          string userId = string.Empty;
          // userId stays empty when no PlayerDataManager or player model exists yet.
          if (BaseManager<PlayerDataManager>.Instance != null && BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel() != null) {
            userId = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().PlayerID;
          }

          Dictionary<string, object> errorLogData = new Dictionary<string, object>();
          errorLogData["userId"] = userId;
          errorLogData["crashStack"] = stackTrace;
          errorLogData["device"] = deviceData;
          errorLogData["crashStackHashCode"] = stackTraceHashCode;

          if (BaseManager<NetworkManager>.Instance != null) {
            BaseManager<NetworkManager>.Instance.SendErrorLog(JsonConvert.SerializeObject(errorLogData));
          }

          cachedStackTraceToSend = string.Empty;
        }
        yield return new WaitForSecondsRealtime(3.0f);
      }
    }

    #endregion

    /// <summary>
    /// Responses with a null or empty manifest list trigger no download.
    /// </summary>
    private void SessionEndpointModel_OnAnyUserSessionStarted(SessionEndpointModel.Response obj)
    {
      if (obj.manifests != null && obj.manifests.Length > 0) {
        remoteAssetBundleCache.DownloadManifestsFromSessionList(obj.manifests);
      }
    }

    /// <summary>
    /// The base loader completes at once by reporting 100 percent; overriding loaders call
    /// CustomUpdateLoading themselves as work progresses.
    /// </summary>
    protected virtual void CustomStartLoading() {

      CustomUpdateLoading(100.0f, true);
    }

    /// <summary>
    /// Only a call with complete set to true advances to OnReadyToPlay.
    /// </summary>
    protected virtual void CustomUpdateLoading(float percent, bool complete) {

      if (complete) {
        OnReadyToPlay();
      }
    }

    /// <summary>
    /// Shared end point of first load and reload: Status becomes Running and CustomRun is deferred
    /// to the next frame.
    /// </summary>
    protected virtual void OnReadyToPlay() {
      Status = AppStatus.Running;
      Updater.ExecuteNextFrame(CustomRun);
    }

    protected virtual void CustomRun() {
    }

    #region Relaunch

    /// <summary>
    /// Marks the relaunch before PrepForReload, whose setter then moves Status on to PrepForReload.
    /// </summary>
    public void Relaunch() {
      Status = AppStatus.Relaunched;
      PrepForReload();
    }

    /// <summary>
    /// The default logs the exception and pauses the editor with Debug.Break; a subclass that
    /// recovers should call HandleExceptionComplete to start a reload.
    /// </summary>
    protected virtual void CustomHandleException(string condition, string stackTrace) {
      Debug.Log("** EXCEPTION ** " + condition);
      Debug.Log(stackTrace);

      Debug.Break();
    }

    /// <summary>
    /// Starts the same reload chain that Relaunch uses.
    /// </summary>
    protected void HandleExceptionComplete() {
      Log.Show(Log.MITOSIS_APP_CHANNEL, "** TODO: Exception recovery ** ");
      PrepForReload();
    }

    /// <summary>
    /// Resets the shared Updater before subclass cleanup runs.
    /// </summary>
    protected virtual void PrepForReload() {
      Status = AppStatus.PrepForReload;
      _updater.Reset();
      CustomPrepForReload();
    }

    /// <summary>
    /// The default has nothing to clean and continues straight to PrepForReloadComplete; overrides
    /// must call it themselves to continue the chain.
    /// </summary>
    protected virtual void CustomPrepForReload() {
      PrepForReloadComplete();
    }

    protected virtual void PrepForReloadComplete() {
      Reload();
    }

    /// <summary>
    /// Cleaning runs as a coroutine so it can yield a frame before CustomReloading.
    /// </summary>
    protected virtual void Reload() {
      Status = AppStatus.Reloading;
      StartCoroutine(CleanScene());
    }

    /// <summary>
    /// The default rejoins the normal start path through OnReadyToPlay.
    /// </summary>
    protected virtual void CustomReloading() {
      OnReadyToPlay();
    }

    protected virtual void Dispose() {
    }

    /// <summary>
    /// Listeners are notified first; then losing focus saves player data locally when both the
    /// manager and its model exist, and regaining focus asks AnalyticsHelper to try logging a
    /// session start.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus) {
      if (OnMitosisApplicationFocusChanged != null) {
        OnMitosisApplicationFocusChanged.Invoke(hasFocus);
      }

      if (!hasFocus && BaseManager<PlayerDataManager>.Instance != null && PlayerDataManager.BasePlayerModel != null) {
        BaseManager<PlayerDataManager>.Instance.SaveToLocal();
      }
      else if (hasFocus) {
        // For the case where the app returns to the foreground after being spent in the background. 
        AnalyticsHelper.TryLogSessionStart(PlayerDataManager.BasePlayerModel, NetworkManager.InternetConnected.Value);
      }
    }

    /// <summary>
    /// Listeners run before Dispose, so they can still use state Dispose may release.
    /// </summary>
    private void OnApplicationQuit() {
      if (OnMitosisApplicationQuit != null) {
        OnMitosisApplicationQuit.Invoke();
      }
      Dispose();
    }

    protected virtual void InitializeManagers(bool isReload) {

    }

		/// <summary>
		/// Yields one frame between cleaning and CustomReloading.
		/// </summary>
		private IEnumerator CleanScene()
		{
      Log.Show(Log.MITOSIS_APP_CHANNEL, "APPLICATION CLEANING SCENE");
      CleanAllAnchors();

      yield return 0;

      CustomReloading();
    }

    /// <summary>
    /// Conditional on UNITY_EDITOR: in other builds calls to this method are removed by the
    /// compiler.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    protected void VerifySceneAnchorStructure()
    {
      // This verifies that any orphaned anchors are logged.
      // Any anchor that does not have an anchor parent anywhere up its transform tree to the scene root is orphaned.
      SceneAnchor[] anchors = GameObject.FindObjectsOfType<SceneAnchor>();
      for (int i = 0; i < anchors.Length; i++) {
        var parentLoop = anchors[i].gameObject;
        bool foundRootScene = false;
        while (!foundRootScene) {
          if (ObjectUtil.IsSceneRoot(parentLoop)) {
            foundRootScene = true;
            break;
          }

          parentLoop = parentLoop.transform.parent.gameObject;
          if (parentLoop.GetComponent<SceneAnchor>() == null) {
            // We reached the end of the parent chain without connecting to a scene root.
            Debug.LogFormat ("SceneAnchor is orphaned and will be deleted: {0}", anchors [i].gameObject.name);
          }
        }
      }
    }

    /// <summary>
    /// Walks the active scene's root objects, skipping this app's own object: a root without a
    /// SceneAnchor is destroyed whole, an anchored root is cleaned recursively.
    /// </summary>
    protected void CleanAllAnchors()
    {
      GameObject[] scene_objects = SceneManager.GetActiveScene().GetRootGameObjects();
      for (int i = 0; i < scene_objects.Length; i++) {
        if ( scene_objects[i] != gameObject ) {
          SceneAnchor anchor = scene_objects[i].GetComponent<SceneAnchor>();
          if (anchor == null) {
            // Anchorless - delete
            TrashCan.DestroyAll(scene_objects[i]);
          }
          else {
            CleanAnchor(anchor);
          }
        }
      }
    }

    /// <summary>
    /// Anchors with persistentChildren, or with no children, are left untouched.
    /// </summary>
    protected void CleanAnchor(SceneAnchor anchor) {
      if (anchor.persistentChildren || anchor.transform.childCount == 0) {
        return;
      }

      // Children are copied to a list first so destroying them does not disturb the transform
      // enumeration. Example: anchor A with children B (no anchor) and C (anchor) destroys B and
      // cleans C in turn.
      List<Transform> transformChildren = new List<Transform>(anchor.transform.childCount);

      foreach (Transform child in anchor.transform) {
        transformChildren.Add(child);
      }

      foreach (var child in transformChildren) {
        var childAnchor = child.GetComponent<SceneAnchor>();
        if (childAnchor == null) {
          // Anchorless - delete
					TrashCan.DestroyAll(child);
        }
        else {
          CleanAnchor(childAnchor);
        }
      }
    }

    #endregion

    #endregion
  }  // class MitosisApp
}  // namespace Mitosis
