//////////////////////////////////////////////
// public class UnloadBundlesTask : Task
//////////////////////////////////////////////

// 
// This task wraps up unloading the bundles of a bundle context so that
// it can be run as part of a task list.
//
namespace Mitosis
{ 
    public class UnloadBundlesTask : Task
    {
        public string BundleContextKey = string.Empty;
        
        private CommonDataModel.BundleContextModel _bundleContext;


        // TASK IMPLEMENTATION --
        public UnloadBundlesTask(string name, string bundleContextKey) : base(name)
        {
            BundleContextKey = bundleContextKey;
        }

        protected override void CustomExecute()
        {
            // A missing context key is not an error. The task logs the fact and finishes
            // successfully.
            _bundleContext = CommonDataModel.Instance.GetBundleContextModel(BundleContextKey);

            if (_bundleContext != null)
            {
                foreach (string bundleName in _bundleContext.BundleNames)
                    AssetManager.UnloadBundle(bundleName);

                MarkAsFinished();
            }
            else {
                Log.Show("UnloadBundlesTask", "Unload Bundle Task contains no bundles to unload");
                MarkAsFinished();
            }
        }

    }
}
