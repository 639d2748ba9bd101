/*
 * Loads each bundle named in the bundle context that CommonDataModel holds under BundleContextKey,
 * then finishes the task. An empty key without a matching context counts as success, and any other
 * missing context fails the task.
 */
using UnityEngine.SceneManagement;

namespace Mitosis {
    public class LoadBundlesTask : Task {
        public string BundleContextKey = string.Empty;

        private CommonDataModel.BundleContextModel _bundleContext;

        public LoadBundlesTask(string name, string bundleContextKey) :
        base(name, true ) {

            BundleContextKey = bundleContextKey;
            
        }

        protected override void CustomExecute() {
            _bundleContext = CommonDataModel.Instance.GetBundleContextModel(BundleContextKey);
            if (_bundleContext != null) {
                foreach (string bundleName in _bundleContext.BundleNames) {
                    AssetManager.LoadBundle(bundleName);
                }
                // The task is marked finished as soon as every LoadBundle call has returned.
                MarkAsFinished();
            } else if (BundleContextKey == string.Empty) {
                MarkAsFinished();
            } else {
                Fail("Load Bundle Task contains no bundles to load");
            }
        }

    }
}
