using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using Mitosis;

/// <summary>
/// Stage numbers grouped in ranges: 0 is app start, 100–200 the app loader, 1000–2000 zone loads,
/// 3000–4000 custom downloads. -1 means the bundle is not tracked.
/// </summary>
public class RemoteDownloadStage
{
    public const int NOT_REQUIRED = -1;
    public const int APP_START = 0;
    public const int START_OF_APP_LOADER = 100;
    public const int END_OF_APP_LOADER = 200;
    public const int ZONE_LOAD_START_COUNT = 1000;
    public const int ZONE_LOAD_END_COUNT = 2000;
    public const int CUSTOM_DOWNLOAD_START_COUNT = 3000;
    public const int CUSTOM_DOWNLOAD_END_COUNT = 4000;
}

/// <summary>
/// Class used to download remote AssetBundles from the game's server
/// </summary>
public class RemoteAssetBundleDownloader : IFutureCompletable
{
    //Private Members
    private int serverBundleUID;
    private bool shouldKeepInRAM;
    private string fullBundleId;

    private string bundleUrl;

    private string bundleHash;

    private int bundlePriority;

    private int downloadStage;

    private DeviceManifestModel deviceManifest;

    private MonoBehaviour coroutineSource; //The MonoBehavior that is starting the coroutine
    private Coroutine coroutine; //If stopping the exeuction, store the coroutine so we can stop it in OnDestroy or OnDisable

    private UnityWebRequest downloadBundleRequest; //request to download the bundle from the CDN
    private bool wasDownloadSuccessful = false;
    private bool hasFinished = false;

    //Public Events

    public event Action OnTaskCompletedForFuture;

    /// <summary>
    /// Raised exactly once per Run, whether the bundle was found, missing or failed.
    /// </summary>
    public event Action<RemoteAssetBundleDownloader> OnRemoteBundleDownloadFinished;

    public bool WasDownloadSuccessful()
    {
        return wasDownloadSuccessful;
    }

    /// <summary>
    /// Constructor for the AssetBundle Downloader
    /// </summary>
    /// <param name="argServerManifestId">int: The ID of the manifest that exists on the server</param>
    /// <param name="argKeepInRAM">true if we want to decompress the AssetBundle into RAM; false if we only want to comepress on disc</param>
    /// <param name="argFullBundleId">The full bundleId that was asked for. ex. characters, characters-mobile, characters-ultra</param>
    /// <param name="argBundleUrl">The URL of the remote bundle</param>
    /// <param name="argBundleHash">The Hash to associate with the manifest</param>
    /// <param name="argBundlePriority">The Priority to associate with the bundle in the Manifest</param>
    /// <param name="argDownloadStage">The Int used to associate what "load order" this bundle should be in. Ex. it should load before user sees load bar, should wait for Load Bar to be completed, load after loadbar completion</param>
    public RemoteAssetBundleDownloader(int argServerManifestId,
        bool argKeepInRAM,
        string argFullBundleId,
        string argBundleUrl,
        string argBundleHash,
        int argBundlePriority,
        int argDownloadStage,
        DeviceManifestModel argDeviceManifest,
        MonoBehaviour argCoroutineSrc)
    {
        serverBundleUID = argServerManifestId;
        shouldKeepInRAM = argKeepInRAM;
        fullBundleId = argFullBundleId;
        bundleUrl = argBundleUrl;
        bundleHash = argBundleHash;
        deviceManifest = argDeviceManifest;
        coroutineSource = argCoroutineSrc;
        bundlePriority = argBundlePriority;
        downloadStage = argDownloadStage;

        downloadBundleRequest = null;
        wasDownloadSuccessful = false;
    }

    #region Public Functions
    /// <summary>
    /// Function to start the entire AssetBundle Downloading process.
    /// </summary>
    public void Run()
    {
        //Start up the coroutine that will check to see if a bundle exists; and if it does, start downloading it!.
        coroutineSource.StartCoroutine(CheckForExistenceOfBundle(bundleUrl));
    }

    /// <summary>
    /// Function to start downloading an AssetBundle from a URL
    /// </summary>
    /// <param name="argURL">The URL of the AssetBundle we want to pull down</param>
    public IEnumerator CheckForExistenceOfBundle(string argURL)
    {
        bool doesBundleExist = false;

        downloadBundleRequest = UnityWebRequest.Head(argURL);
        // A HEAD request probes whether the bundle exists without downloading its body.
        yield return downloadBundleRequest.SendWebRequest();

        //NETWORK CHECK : Check to see if we got error
        if (downloadBundleRequest.isNetworkError || downloadBundleRequest.isHttpError)
        {
            doesBundleExist = false;
        }
        else
        {
            doesBundleExist = true;
        }


        //CLEANUP: Whatever the outcome, dispose of the request.
        downloadBundleRequest.Dispose();
        downloadBundleRequest = null;

        //RESULT: If we were able to find the bundle, start a coroutine to download it
        if (doesBundleExist)
        {
            coroutine = coroutineSource.StartCoroutine(DownloadAndCacheAssetBundle(fullBundleId, bundleUrl, bundleHash));
        }
        else
        {
            // A missing bundle still completes, so the Future chain and the stage counters never
            // stall.
            FireCompletionEvents();
        }
    }

    public float GetProgress()
    {
        return GetPercentDownloadFinished();
    }

    /// <summary>
    /// Returns the active request's progress, 1 once the downloader has finished (found, missing or
    /// failed), else 0.
    /// </summary>
    public float GetPercentDownloadFinished()
    {
        float percentageDownload = 0f;

        if (downloadBundleRequest != null)
            percentageDownload = downloadBundleRequest.downloadProgress;
        else if (hasFinished)
            percentageDownload = 1f;

        return percentageDownload;
    }

    #endregion

	#region Update Coroutines
    /// <summary>
    /// The Coroutine used to download the AssetBundle from the CDN. Cachees the AssetBundle with the hash identifier from the URL. 
    /// Keeps the AssetBundle in RAM if we force it to be there by passing argKeepInRAM as true in the constructor
    /// </summary>
    /// <param name="argURL"></param>
    public IEnumerator DownloadAndCacheAssetBundle(string argFullBundleId, string argURL, string argBundleHashString)
    {
        //Create the UWR Request.
        if (string.IsNullOrEmpty(argBundleHashString) == false)
        {
            // With a hash, Unity caches the bundle under its id and hash and skips the network if
            // that version is already cached; Hash128.Parse is expected to receive a hex string.
            Hash128 newHashValue = Hash128.Parse(argBundleHashString);
            CachedAssetBundle cachedAssetBundle = new CachedAssetBundle(argFullBundleId, newHashValue);
            downloadBundleRequest = UnityWebRequestAssetBundle.GetAssetBundle(argURL, cachedAssetBundle, 0);
        }
        else
            downloadBundleRequest = UnityWebRequestAssetBundle.GetAssetBundle(argURL);

        //Start the Webrequest
        yield return downloadBundleRequest.SendWebRequest();

        // The extra frames give Unity time to finish the request before its content is read.
        yield return new WaitForEndOfFrame();
        //Wait a frame extra (hack)
        yield return new WaitForEndOfFrame();

        //Check the request for errors
        if (!downloadBundleRequest.isNetworkError && !downloadBundleRequest.isHttpError)
        {
            wasDownloadSuccessful = true;

            //We might encounter a bug where we download an AssetBundle + TextAsset and the TextAsset has the same fileName
            //If a bug this occurs, the Caching System in Unity will override the first loaded asset with the second, and then fail to load or sprioadically fail to load the first loaded asset
            //Unity's fail safe is to check if the system tries to load the asset if its still loaded in memory, and it will allow for sprioadic larenct bugs. This is bad for lots of reasons
            //So now, we'll just check to see if our TextAsset is sitll in works; and if it is, then we won't update it

            //Check to see if we already have that asset bundle loaded
            bool alreadyLoaded = BaseManager<AssetManager>.Instance.IsBundleLoaded(argFullBundleId);
            // A bundle already loaded through AssetManager is not loaded a second time from the
            // request, which avoids a name clash; only the manifest is updated.
            if (alreadyLoaded)
            {
                AddNewAssetBundleToManifest(argFullBundleId, argBundleHashString, argURL, deviceManifest);
            }
            else
            {
                //Get the AssetBundle Data from our handler
                AssetBundle tempAssetBundle = DownloadHandlerAssetBundle.GetContent(downloadBundleRequest);
                if (tempAssetBundle != null)
                {

                    //Cache it to the complete manifest
                    AddNewAssetBundleToManifest(argFullBundleId, argBundleHashString, argURL, deviceManifest);


                    //Clean up the cache if we have too many
                    if (Caching.cacheCount > 5)
                    {
                        //Purge the upload cache
                        Caching.RemoveCache(Caching.GetCacheAt(1));
                    }


                    //Determine if we want to keep the assetBundle in RAM or not
                    if (shouldKeepInRAM)
                    {
                        RemoteAssetBundleCache.TryAddToRemoteCache(argFullBundleId, tempAssetBundle);
                    }
                    else
                    {
                        // Bundles not flagged for RAM stay only in the disk cache and are unloaded
                        // straight away.
                        tempAssetBundle.Unload(true);
                    }
                }
            }

            AnalyticsHelper.LogBundleDownload(serverBundleUID);
        }

        yield return new WaitForEndOfFrame();
        //Wait a frame extra (hack)
        yield return new WaitForEndOfFrame();

        //Dispose of the downloadBundleRequest var. This allows us to properly dispose of the UWR so when we re-request something it doesnt lock us up
        if (downloadBundleRequest != null)
            downloadBundleRequest.Dispose();
        downloadBundleRequest = null;

        // Runs on success and on error alike; a failed download still counts toward stage
        // completion.
        FireCompletionEvents();
    }


    public int GetDownloadStage()
    {
        return downloadStage;
    }

    public string GetFullBundleId()
    {
        return fullBundleId;
    }

    #endregion

    #region Private Functions

    private void FireCompletionEvents()
    {
        hasFinished = true;
        //Fire off the two delegates associated with completing up this file.
        if (OnTaskCompletedForFuture != null)
            OnTaskCompletedForFuture();

        if (OnRemoteBundleDownloadFinished != null)
            OnRemoteBundleDownloadFinished(this);
    }

    /// <summary>
    /// Only the download coroutine is tracked; the HEAD coroutine keeps running after this call.
    /// </summary>
    public void ShutdownDownloader()
    {
        //Stop the coroutine so it doesnt run in memory
        if (coroutineSource != null && coroutine != null)
        {
            coroutineSource.StopCoroutine(coroutine);
            coroutine = null;
            coroutineSource = null;
        }
    }

    #endregion
    /// <summary>
    /// Writes the id, hash and URL both to the device manifest and to ManifestManager's complete
    /// manifest, so later refill passes treat the bundle as current.
    /// </summary>
    public void AddNewAssetBundleToManifest(string argFullBundleId, string bundleHash, string remoteBundleUrl, DeviceManifestModel DeviceManifest)
    {
        //Lets parse the full bundle ID (which will be ex. characters, characters-mobile, characters-ultra into their bundleId + extensionID
        DeviceManifestModel.BundleEntry.GetIdsForBundleEntry(argFullBundleId, out string bundleId, out string extensionID);

        //If there is no device manifest, skip this part!
        if (deviceManifest != null)
        {
            DeviceManifestModel.BundleEntry myEntry = DeviceManifest.FindEntry(argFullBundleId);

            //Create our Device manifest if it doesn't exist
            if (myEntry == null)
            {
                myEntry = new DeviceManifestModel.BundleEntry();
                DeviceManifest.Entries.Add(myEntry);
            }

            //Update the Device Manifest
            myEntry.FullBundleID = argFullBundleId;
            myEntry.Priority = bundlePriority;
            myEntry.ExtensionID = extensionID;
            myEntry.BundleId = bundleId;
            myEntry.Url = remoteBundleUrl;
            myEntry.Hash = bundleHash;
        }

        //Update the complete Manifest with the same information. This way, the REFILL catch all won't refetch these bundles if we call it from the endpoint manifest
        InternalManifest CompleteManifest = ManifestManager.Manifest;

        if (CompleteManifest != null)
        {
            //Update the Complete Manifest
            InternalManifest.BundleStack myStack = CompleteManifest.TryGetBundle(bundleId);
            if (myStack == null)
            {
                InternalManifest.BundleEntry newEntry = new InternalManifest.BundleEntry(argFullBundleId, bundlePriority, false, remoteBundleUrl);
                newEntry.Hash = bundleHash;

                CompleteManifest.AddBundleEntry(newEntry);
            }
            else
            {
                bool foundStack = false;
                // Every stack entry with the matching extension id is updated, not just the first.
                for (int iEntry = 0; iEntry < myStack.Stack.Count; iEntry++)
                {
                    if (myStack.Stack[iEntry].ExtensionID == extensionID)
                    {
                        foundStack = true;

                        myStack.Stack[iEntry].Hash = bundleHash;

                        myStack.Stack[iEntry].Url = remoteBundleUrl;
                    }
                }

                if (!foundStack)
                {
                    InternalManifest.BundleEntry newEntry = new InternalManifest.BundleEntry(argFullBundleId, bundlePriority, false, remoteBundleUrl);
                    newEntry.Hash = bundleHash;

                    CompleteManifest.AddBundleEntry(newEntry);
                }
            }

            // Re-sorted after every change so stack order follows priority.
            CompleteManifest.SortAll();
        }
    }
}
