using UnityEngine.SceneManagement;

//////////////////////////////////////////////
// public class LoadSceneTask : Task
//////////////////////////////////////////////

// 
// This task loads a scene from a specified bundle. It can load
// with SceneLoadMode set to either Single, or Additive.
//
namespace Mitosis
{
    public class LoadSceneTask : Task
    {
        private string _bundleId = string.Empty;
        private LoadSceneMode _sceneLoadMode;


        // CONSTRUCTORS / INITIALIZATION --

        public LoadSceneTask(string name, string sceneName, string bundleId = "", LoadSceneMode mode = LoadSceneMode.Additive) : base(name)
        {
            SceneName = sceneName;
            _bundleId = bundleId;
            _sceneLoadMode = mode;
        }


        // PROPERTIES --

        public string SceneName { get; private set; }


        // TASK IMPLEMENTATION --

        protected override void CustomExecute()
        {
            // Both a scene name and a bundle id are needed to load anything. An empty value for
            // either skips loading but still finishes the task successfully, so callers never
            // block on a bad argument.
            if (SceneName != string.Empty && _bundleId != string.Empty)
            {
                // Load the bundle first then the scene.
                AssetManager.LoadBundle(_bundleId);
                // The bundle is loaded synchronously before the async scene load starts, so the
                // scene's assets are available when the load begins.
                AssetManager.LoadSceneAsync(_bundleId, SceneName, _sceneLoadMode, OnSceneLoaded);
            }
            else
            {
                Log.ShowFormat("LoadSceneTask", "Load Scene Task didn't load BundleName:{0}, SceneName{1}", _bundleId, SceneName);

                // Calling the callback directly finishes the task on this same frame. No bundle is
                // unloaded, because the callback only unloads when a bundle id is set.
                OnSceneLoaded();
            }
        }


        // PRIVATE --

        //
        // Callback for when a scene is done loading which marks this task as finished.
        //
        private void OnSceneLoaded()
        {
            // Unload the scene bundle. The scene will remain loaded.
            if (_bundleId != string.Empty)
            {
                // Releasing the bundle after the load keeps the loaded scene in place, so no
                // bundle handle is held for the life of the scene.
                AssetManager.UnloadBundle(_bundleId);
            }

            MarkAsFinished();
        }
    }
}
