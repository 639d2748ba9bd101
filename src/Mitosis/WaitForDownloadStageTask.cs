/*
 * Finishes once a given download stage of a RemoteAssetBundleCache has all its bundles, and
 * reports the stage's progress in the meantime. If there is no cache or the stage is already
 * complete, it finishes immediately. Otherwise it polls progress on every update and listens for
 * the cache's stage-completed event, and OnDownloadStageFinished stops the polling before marking
 * the task finished.
 */
using UnityEngine;

//////////////////////////////////////////////
// public class WaitForDownloadStageTask : Task
//////////////////////////////////////////////

// 
// This task waits until all bundles of a download stage have been
// downloaded so that it can be part of a task list.
//
namespace Mitosis
{
    public class WaitForDownloadStageTask : Task
    {
        public delegate bool ShouldAllowBypassDelegate();
        
        private UpdateableAction updateAction;
        private RemoteAssetBundleCache bundleCache;
        private int downloadStageToWaitFor;

        private ShouldAllowBypassDelegate bypassDelegate;

        public WaitForDownloadStageTask(string name, RemoteAssetBundleCache argBundleCache, int argDownloadStage) : base(name)
        {
            bundleCache = argBundleCache;
            downloadStageToWaitFor = argDownloadStage;

            updateAction = null;
        }

        protected override void CustomExecute()
        {
            // A null cache is treated as nothing to wait for.
            if (bundleCache == null || bundleCache.HasDownloadedAllBundlesInStage(downloadStageToWaitFor))
            {
                OnDownloadStageFinished();
            }
            else
            {
                updateAction = Updater.ExecuteUntilRemoved(UpdateProgress);
                bundleCache.OnAllBundlesInLoadStageDownloaded += BundleCache_OnAllBundlesInLoadStageDownloaded;
            }
        }

        private void UpdateProgress()
        {
            float progressWithinStage = bundleCache.GetProgressOfDownloadStage(downloadStageToWaitFor);
            
            FireProgressEvent(progressWithinStage);
        }

        private void BundleCache_OnAllBundlesInLoadStageDownloaded(int stageThatFinished)
        {
            // The event is raised for any stage, so other stage numbers are ignored and the
            // subscription stays in place.
            if (stageThatFinished == downloadStageToWaitFor)
            {
                bundleCache.OnAllBundlesInLoadStageDownloaded -= BundleCache_OnAllBundlesInLoadStageDownloaded;
                OnDownloadStageFinished();
            }
        }

        private void OnDownloadStageFinished()
        {
            // updateAction is null on the immediate-finish path, where no polling was registered.
            if (updateAction != null)
                Updater.RemoveAction(updateAction);

            MarkAsFinished();
        }
    }

}
