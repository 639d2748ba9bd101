/*
 * Loads the four bundles of a zone, deriving their names from the zone key, and then finishes the
 * task. An empty key fails the task instead.
 */
using System;

using UnityEngine.SceneManagement;

namespace Mitosis
{
    // LoadMetaZoneTask
    //
    // Load the scene and zone bundles for the given zone key.
    //
    public class LoadMetaZoneTask : Task
    {
        private string _zoneKey = string.Empty;
        private string _zoneNumber = string.Empty;
        private string _sceneModelBundleId = string.Empty;
        private string _sceneBundleId = string.Empty;
        private string _zoneBundleId = string.Empty;
        private string _zoneAudioBundleId = string.Empty;

        public LoadMetaZoneTask(string name, string zoneKey) :
            base(name, true) {
            _zoneKey = zoneKey;
        }

        public string SceneName { get; private set; }

        protected override void CustomExecute() {
            // The key needs an underscore, and the text after the first one is the zone number.
            // Without an underscore, index 1 does not exist and the split throws. For "Zone_3" the
            // bundles are metascene3, zone3, metazone3 and metazone3audio.
            if (_zoneKey != string.Empty) {
                _zoneNumber = _zoneKey.Split('_')[1];
                _sceneModelBundleId = $"metascene{_zoneNumber}";
                _sceneBundleId = _zoneKey.Replace("_", string.Empty).ToLower();
                _zoneBundleId = $"metazone{_zoneNumber}";
                _zoneAudioBundleId = $"metazone{_zoneNumber}audio";
                AssetManager.LoadBundle(_sceneModelBundleId);
                AssetManager.LoadBundle(_sceneBundleId);
                AssetManager.LoadBundle(_zoneBundleId);
                AssetManager.LoadBundle(_zoneAudioBundleId);
                MarkAsFinished();
            } else {
                Fail($"Load Zone Task failed Zone Key:{_zoneKey}");
            }
        }
    }
}
