using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Mitosis;
using UnityEngine.Networking;
using static Mitosis.Core;

/// <summary>
/// Tracks which remote bundles are still missing per download stage, drives their downloaders, and
/// holds a process-wide map of bundles kept loaded in RAM.
/// </summary>
public class RemoteAssetBundleCache
{
    /// <summary>
    /// Static, so it is shared by every instance and outlives any one cache; entries stay loaded
    /// until TryUnloadFromRemoteCache unloads them.
    /// </summary>
    private static Dictionary<string, AssetBundle> BundleCache = new Dictionary<string, AssetBundle>();

    /// <summary>
    /// Static, and replaced wholesale on each DownloadManifestsFromSessionList call;
    /// GetCachedManifestModel returns null until the first call.
    /// </summary>
    public static SessionEndpointModel.SessionManifestModel[] lastSessionManifests = null;

    private const string SERVER_BUNDLE_CONFIG = "BundleConfig.json";
    private const string BUNDLE_ID_SERVER_MANIFEST = "serverbundles";
    public const string FOLDER_NAME_ASSET_BUNDLE_CACHE = "AssetBundleCache"; 

    private ServerBundleConfigModel ServerBundleData = null;
    private EditorBundleConfig bundleConfig;
    private BundleConfigModel bundleConfigModel = null;
    private DeviceManifestModel deviceManifestToUpdate = null; //Automatically the last DeviceManifestModel that was downloaded to the device
    
    private string assetBundleCachePath = string.Empty;

    private MonoBehaviour coroutineSource = null;

    //Dictionary to keep track of all the asset bundles that we need to flag as "no RAM uncompression". These are the bundles that we absolutely need to download, but do not need to be uncompressed in 
    //the device's RAM
    //BundleId, keepInRAM
    //Since flagging somewhat of a forefront operation in Unity, use the FullBundleId as a key to the dictionary
    private Dictionary<string, bool> assetBundlesToCacheOnDownload = new Dictionary<string, bool>();

    //Delegate that gets called when we have downloaded all the bundles that we need to download from the list of BundleConfigs provided from the SideScriptableManager
    //We can then show the user that they can play the game
    public event Action<int> OnAllBundlesInLoadStageDownloaded;
    public event Action OnRemoteCacheFinishedDownloading;

    //Download Stage: Number of AssetBundles left to download
    private Dictionary<int, List<string>> downloadStageCounter = new Dictionary<int, List<string>>();

    private Dictionary<int, List<RemoteAssetBundleDownloader>> downloadersByStage = new Dictionary<int, List<RemoteAssetBundleDownloader>>();


    #region Construction
    public RemoteAssetBundleCache(string argAssetBundleCachePath, MonoBehaviour argCoroutineSource, EditorBundleConfig argBundleConfig, DeviceManifestModel argDeviceManifestModel, BundleConfigModel argBundleConfigModel)
    {
        bundleConfig = argBundleConfig;
        deviceManifestToUpdate = argDeviceManifestModel;
        assetBundleCachePath = argAssetBundleCachePath;
        coroutineSource = argCoroutineSource;
        bundleConfigModel = argBundleConfigModel;

        //Check if the cachePath exists first
        DirectoryInfo cacheDirectoryCheck = Directory.CreateDirectory(assetBundleCachePath);
        // Registering the folder as a Unity cache and making it the write target means bundles
        // fetched with a hash are stored under this path.
        Cache newCache = Caching.AddCache(assetBundleCachePath);

        //Just checking that "valid" is the correct field to check
        if (newCache.valid)
            Caching.currentCacheForWriting = newCache;


        //Start off the downloadStageCounter to the total number of downloads that we have to do
        AddDeviceRemoteBundlesToLoadCounter();

    }
    #endregion

    #region Public Functions

    /// <summary>
    /// Seeds the per-stage counters with every non-internal bundle that has no hash recorded in the
    /// device manifest, so a stage is not reported finished before its downloads are even queued.
    /// Does nothing when there is no device manifest.
    /// </summary>
    private void AddDeviceRemoteBundlesToLoadCounter()
    {
        if (deviceManifestToUpdate != null)
        {
            for (int iBundle = 0; iBundle < bundleConfigModel.Entries.Length; iBundle++)
            {
                BundleConfigModel.BundleEntry bundleEntry = bundleConfigModel.Entries[iBundle];
                DeviceManifestModel.BundleEntry deviceBundleEntry = deviceManifestToUpdate.FindEntry(bundleEntry.BundleId);
                bool hasBundleInDevice = false;
                if (deviceBundleEntry != null)
                {
                    if (!string.IsNullOrEmpty(deviceBundleEntry.Hash))
                        hasBundleInDevice = true;
                }
                // An entry with an empty hash counts as not present on the device.
                if (!bundleEntry.IsInternal && !hasBundleInDevice)
                {
                    IncrementDownloadStageCount(bundleEntry.DownloadStage, bundleEntry.BundleId);
                }

            }
        }
    }


    /// <summary>
    /// Linear search by exact, case-sensitive bundle id; returns the first match or null.
    /// </summary>
    public static SessionEndpointModel.SessionManifestModel GetCachedManifestModel(string fullBundleId){

        SessionEndpointModel.SessionManifestModel returnModel = null;

        if (lastSessionManifests != null)
        {
            for (int i = 0; i < lastSessionManifests.Length; i++)
            {
                if (lastSessionManifests[i].bundleId.Equals(fullBundleId))
                {
                    returnModel = lastSessionManifests[i];
                    break;
                }
            }
        }

        return returnModel;
    }

    //This function takes a list of manifests from the Endpoint call: getManifest(), which spits out a list of AssetBundle Data. From here, we save that data into
    //the device Directory, and then start downloading each AssetBundle that was noted
    public void DownloadManifestsFromSessionList(SessionEndpointModel.SessionManifestModel[] manifests)
    {
        //Save a reference to the manifests that are required for the current session
        lastSessionManifests = manifests; 

        //Check to see if we can download the files
        bool shouldContinue = true;

        //Does the player have SOME way to download bundles?
        //If so, commence the downloads!

        if (shouldContinue)
        {
            // Downloaders are chained so that OnAllDownloadsComplete runs only after every chained
            // downloader signals completion, failed ones included.
            Future bundleDownloads = new Future();

            //Go through each bundle and download the ones that are either NOT up to date or we just dont have
            for (int iBundle = 0; iBundle < manifests.Length; iBundle++)
            {
                bool startDownload = true;

                //Check to see if we already have a version of this in our device manifest
                if (deviceManifestToUpdate != null)
                {
                    DeviceManifestModel.BundleEntry myEntry = deviceManifestToUpdate.FindEntry(manifests[iBundle].bundleId);
                    if (myEntry != null)
                    {
                        // Any hash mismatch triggers a re-download; equal hashes skip the bundle.
                        startDownload = (myEntry.Hash.Equals(manifests[iBundle].hash) == false);
                    }
                }

                //Don't download anything that will be downloaded post app start (between number 3000 - 4000)
                if (manifests[iBundle].downloadStage >= RemoteDownloadStage.CUSTOM_DOWNLOAD_START_COUNT && manifests[iBundle].downloadStage < RemoteDownloadStage.CUSTOM_DOWNLOAD_END_COUNT)
                    startDownload = false;

                if (startDownload)
                {
                    RemoteAssetBundleDownloader bundleDownloader = new RemoteAssetBundleDownloader(
                        manifests[iBundle].id,
                        manifests[iBundle].isRequiredForAppStart,
                        manifests[iBundle].bundleId,
                        DataManager.AppConfigModel.CdnBaseUrl + manifests[iBundle].remotePath,
                        manifests[iBundle].hash,
                        manifests[iBundle].stackPriority, 
                        manifests[iBundle].downloadStage,
                        deviceManifestToUpdate,
                        coroutineSource);


                    Debug.Log (manifests[iBundle].bundleId + " download stage: " + manifests[iBundle].downloadStage.ToString ());
                    
                    // The downloader is registered for progress and counted before Run, so
                    // progress and completion checks already see it while it runs.
                    AddStageDownloader(bundleDownloader);
                    // A bundle already seeded by the constructor is not added twice, because the
                    // list holds ids without duplicates.
                    IncrementDownloadStageCount(bundleDownloader.GetDownloadStage(), manifests[iBundle].bundleId);
                    bundleDownloader.OnRemoteBundleDownloadFinished += Downloader_OnRemoteBundleDownloadFinished;
                    bundleDownloads.Chain(bundleDownloader);
                }
            }

            // With no bundles to fetch the chain is empty; the completion handler is expected to
            // run at once.
            bundleDownloads.OnComplete(OnAllDownloadsComplete);
            bundleDownloads.Run();
        }
    }

    /// <summary>
    /// Order matters: the device manifest is saved before ManifestManager.Initialize so that it
    /// registers the updated entries.
    /// </summary>
    private void OnAllDownloadsComplete()
    {
        //Unloads the server manifest from RAM as we're now done with it
        TryUnloadFromRemoteCache(RemoteAssetBundleCache.BUNDLE_ID_SERVER_MANIFEST);

        // Progress for every stage reads 0 after this point.
        downloadersByStage.Clear();


        //1) Save the device Manifest
        DataManager.SaveJsonToDevice(deviceManifestToUpdate, "DeviceManifest.json"); //Register those downloaded assets in the device's Manifest
        //2) Register all bundles with the ManifestManager (which will save another ManifestConfig)
        ManifestManager.Initialize();
       
        //This are emergency unload operations for some bad lifetime code
        AssetManager.UnloadBundle("storedata");
        StoreManager.LoadData();

        if(OnRemoteCacheFinishedDownloading != null)
            OnRemoteCacheFinishedDownloading();
    }

    /// <summary>
    /// Unsubscribes first so a downloader that signals twice cannot decrement or fire the stage
    /// event twice.
    /// </summary>
    private void Downloader_OnRemoteBundleDownloadFinished(RemoteAssetBundleDownloader obj)
    {
        obj.OnRemoteBundleDownloadFinished -= Downloader_OnRemoteBundleDownloadFinished;

        DecrementDownloadStage(obj.GetDownloadStage(), obj.GetFullBundleId());

        //Check if we have finished downloading everything, if so, then we can enable the MainMenu for the user to play by firing this event
        if (HasDownloadedAllBundlesInStage(obj.GetDownloadStage()))
        {
            if (OnAllBundlesInLoadStageDownloaded != null)
                OnAllBundlesInLoadStageDownloaded(obj.GetDownloadStage());
        }
    }

    //When doing a DownloadAndCacheBundle(), we need to know if we want to store them in RAM or keep them on the disc
    public void FlagAssetBundleForCaching(string FullBundleId)
    {
        if (assetBundlesToCacheOnDownload.ContainsKey(FullBundleId) == false)
            assetBundlesToCacheOnDownload.Add(FullBundleId, true);
    }

    public void UnflagAssetBundleForCaching(string bundleId)
    {
        if (assetBundlesToCacheOnDownload.ContainsKey(bundleId))
            assetBundlesToCacheOnDownload.Remove(bundleId);
    }

    /// <summary>
    /// Function to determine if we have a cached bundle in the RAM. If we're cleaning up an bundle and not loading it,
    /// we HAVE to check if its different from the last downloaded bundle
    /// </summary>
    /// <returns></returns>
    public static bool HasBundle(string FullBundleId)
    {
        return BundleCache.ContainsKey(FullBundleId);
    }

    public static AssetBundle TryGetBundle(string FullBundleId)
    {
        AssetBundle returnBundle = null;
        if (BundleCache.ContainsKey(FullBundleId))
            returnBundle = BundleCache[FullBundleId];

        return returnBundle;
    }

    /// <summary>
    /// First add wins; a later bundle with the same id is not stored and is left for the caller to
    /// handle.
    /// </summary>
    public static void TryAddToRemoteCache(string fullBundleId, AssetBundle ab)
    {
        if (BundleCache.ContainsKey(fullBundleId) == false)
            BundleCache[fullBundleId] = ab;
    }

    public static void TryUnloadFromRemoteCache(string fullBundleId)
    {
        if (BundleCache.ContainsKey(fullBundleId))
        {
            // Unload(true) also destroys any objects loaded from the bundle, so references to them
            // held elsewhere become invalid.
            BundleCache[fullBundleId].Unload(true);
            BundleCache.Remove(fullBundleId);
        }
    }

    /// <summary>
    /// A stage with no entry counts as fully downloaded.
    /// </summary>
    public bool HasDownloadedAllBundlesInStage(int downloadStage)
    {
        bool hasExausted = true;
        if (downloadStageCounter.ContainsKey(downloadStage))
        {
           List<string> counter = downloadStageCounter[downloadStage];
           hasExausted = (counter.Count <= 0);
        }
        return hasExausted;
    }

    private void AddStageDownloader(RemoteAssetBundleDownloader argDownlaoder)
    {
        int downloadStage = argDownlaoder.GetDownloadStage();
        if (downloadStage > RemoteDownloadStage.NOT_REQUIRED)
        {
            if (downloadersByStage.ContainsKey(downloadStage) == false)
                downloadersByStage.Add(downloadStage, new List<RemoteAssetBundleDownloader>());

            downloadersByStage[downloadStage].Add(argDownlaoder);
        }
    }

    /// <summary>
    /// Average of the downloader progresses in the stage, clamped to [0,1]; e.g. 1.0, 0.5 and 0
    /// give 0.5. Returns 0 for unknown or cleared stages.
    /// </summary>
    public float GetProgressOfDownloadStage(int downloadStage)
    {
        float totalProgress = 0;
        if (downloadStage > RemoteDownloadStage.NOT_REQUIRED && downloadersByStage.ContainsKey(downloadStage))
        {
           List<RemoteAssetBundleDownloader> bundleDownloadersList = downloadersByStage[downloadStage];

            float stageProgress = 0f;
            for (int z = 0; z < bundleDownloadersList.Count; z++)
            {
                stageProgress += bundleDownloadersList[z].GetPercentDownloadFinished();
            }

            totalProgress = stageProgress / bundleDownloadersList.Count;

            totalProgress = Mathf.Clamp(totalProgress, 0f, 1f);
        }

        return totalProgress;
    }

    private void DecrementDownloadStage(int downloadStage, string fullBundleId)
    {
        if (downloadStage > RemoteDownloadStage.NOT_REQUIRED)
        {
            if (downloadStageCounter.ContainsKey(downloadStage))
            {
                downloadStageCounter[downloadStage].Remove(fullBundleId);
            }
        }
    }

     /// <summary>
     /// Stages at or below NOT_REQUIRED (-1) are never counted.
     /// </summary>
     private void IncrementDownloadStageCount(int downloadStage, string fullBundleId)
    {
        if (downloadStage > RemoteDownloadStage.NOT_REQUIRED)
        {
            if (downloadStageCounter.ContainsKey(downloadStage) == false)
                downloadStageCounter.Add(downloadStage, new List<string>());

            if (!downloadStageCounter[downloadStage].Contains(fullBundleId))
                downloadStageCounter[downloadStage].Add(fullBundleId);
        }
    }
    #endregion
}
