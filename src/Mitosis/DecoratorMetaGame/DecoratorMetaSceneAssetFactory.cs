/*
 * Turns a scene's asset keys into live objects. Each object and anchor request goes through
 * RequestObject, which returns the cached instance for the key or loads the prefab through
 * LoadFromBundles from the first loaded bundle that holds it, instantiates it under the given
 * parent and caches it in _assets. Camera anchors are also kept in _cameraAnchors, which
 * RequestCameraObject reads for its presets, so anchors must be requested before the camera for
 * those presets to get a checkpoint. Animator overrides, clips and audio controller prefabs are
 * loaded without being instantiated or cached.
 */
using System.Collections.Generic;
using UnityEngine;
using Quavinix;

namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Loads a scene's prefabs from its zone bundle ("Zone_1" uses "metazone1", its audio
    /// "metazone1audio") or else the shared "meta" bundle, under the SceneModel's asset folders,
    /// and keeps one instance per key, which RequestAsset hands to the sequence actions. A prefab
    /// found in no loaded bundle gives null.
    /// </summary>
    public class DecoratorMetaSceneAssetFactory : MonoBehaviour
    {
        /// <summary>
        /// Last in every bundle list, so a zone bundle's copy of a path is used before the shared
        /// one.
        /// </summary>
        const string META_BUNDLE = "meta";

        private DecoratorMetaSceneView _view;
        private SceneModel _scene;
        /// <summary>
        /// Derived in Create: the key "Zone_1" loses its underscore and becomes "zone1", giving
        /// "metazone1" and, for audio, "metazone1audio".
        /// </summary>
        private string _zoneBundle;
        private string _zoneAudioBundle;

        /// <summary>
        /// One map serves every kind of object and anchor, so a key already made by one request
        /// returns that same instance to any other request method.
        /// </summary>
        private Dictionary<string, GameObject> _assets = new Dictionary<string, GameObject>();
        /// <summary>
        /// Holds only camera anchors, alongside their entry in _assets, so
        /// RequestCameraAnchorGoInstance can look them up by key.
        /// </summary>
        private Dictionary<string, GameObject> _cameraAnchors = new Dictionary<string, GameObject>();

        public static DecoratorMetaSceneAssetFactory Create(DecoratorMetaSceneView view)
        {
            DecoratorMetaSceneAssetFactory factory = ObjectUtil.CreateObjectWithComponent<DecoratorMetaSceneAssetFactory>("AssetFactory", view.transform);
            factory._view = view;
            factory._scene = view.Scene;
            factory._zoneBundle = "meta" + view.Scene.Key.Replace("_", string.Empty).ToLower();
            factory._zoneAudioBundle = factory._zoneBundle + "audio";
            return factory;
        }

        public void Dispose()
        {
            // Clears only the maps; instances already made stay in the hierarchy, and a later
            // request for a key makes a new one.
            _assets.Clear();
            _cameraAnchors.Clear();
        }

        /// <summary>
        /// The instance already made for the key (object or anchor), or null.
        /// </summary>
        public GameObject RequestAsset(string key)
        {
            GameObject asset;
            // A destroyed Unity object compares equal to null, so it reads as missing and
            // RequestObject makes a fresh one.
            if (!string.IsNullOrEmpty(key) && _assets.TryGetValue(key, out asset) && asset != null)
            {
                return asset;
            }
            return null;
        }

        /// <summary>
        /// The sequences' own sound or music ("SFX_" / "MUSIC_" + action key), made on first request
        /// when an audio bundle holds it.
        /// </summary>
        public GameObject RequestAudioObject(string key)
        {
            // Audio objects go under the view's AudioObjectsRoot, with the key serving as both
            // cache key and prefab name.
            return RequestAudioObject(key, null, _view.AudioObjectsRoot.transform, key);
        }

        public GameObject RequestAudioObject(string key, ZoneObjectModel model, Transform parent, string prefabName)
        {
            // With no folder, the prefab is looked up by its bare name, first in the zone audio
            // bundle, then the zone bundle, then meta.
            return RequestObject(key, model, parent, string.Empty, prefabName, _zoneAudioBundle, _zoneBundle, META_BUNDLE);
        }

        public GameObject RequestLightObject(string key, ZoneObjectModel model, Transform parent, string prefabName)
        {
            return RequestObject(key, model, parent, _scene.LightObjectsAssetFolder, prefabName, _zoneBundle, META_BUNDLE);
        }

        public GameObject RequestMiscObject(string key, ZoneObjectModel model, Transform parent, string prefabName)
        {
            return RequestObject(key, model, parent, _scene.MiscObjectsAssetFolder, prefabName, _zoneBundle, META_BUNDLE);
        }

        public GameObject RequestZoneObject(string key, ZoneObjectModel model, Transform parent, string prefabName)
        {
            return RequestObject(key, model, parent, _scene.ZoneObjectsAssetFolder, prefabName, _zoneBundle, META_BUNDLE);
        }

        public GameObject RequestCharacterObject(string key, ZoneObjectModel model, Transform parent, string prefabName)
        {
            return RequestObject(key, model, parent, _scene.CharacterObjectsAssetFolder, prefabName, _zoneBundle, META_BUNDLE);
        }

        public GameObject RequestDynamicObject(string key, ZoneObjectModel model, Transform parent, string prefabName)
        {
            return RequestObject(key, model, parent, _scene.ZoneDynamicObjectsAssetFolder, prefabName, _zoneBundle, META_BUNDLE);
        }

        /// <summary>
        /// The camera's CameraController gets one preset per gameplay camera anchor of the scene,
        /// with that anchor as its default checkpoint.
        /// </summary>
        public GameObject RequestCameraObject(string key, ZoneObjectModel model, Transform parent, string prefabName)
        {
            // Checked before RequestObject fills the cache, so presets are added only on the call
            // that made the camera, not on later requests.
            bool isNew = RequestAsset(key) == null;
            GameObject camera = RequestObject(key, model, parent, _scene.CameraObjectsAssetFolder, prefabName, _zoneBundle, META_BUNDLE);

            CameraController control = camera != null ? camera.GetComponent<CameraController>() : null;
            if (isNew && control != null)
            {
                foreach (AnchorModel anchor in _scene.CameraAnchors)
                {
                    CameraAnchorModel cameraAnchor = anchor as CameraAnchorModel;
                    // Only gameplay camera anchors become presets; every other anchor model in the
                    // list is skipped.
                    if (cameraAnchor != null && cameraAnchor.GameplayPreset)
                    {
                        CameraController.CameraPreset preset = new CameraController.CameraPreset();
                        preset.TaskValue = cameraAnchor.TaskValue;
                        preset.SubTaskValue = cameraAnchor.SubTaskValue;
                        // Null unless RequestCameraAnchor has already made this anchor key.
                        preset.DefaultCameraCheckpoint = RequestCameraAnchorGoInstance(cameraAnchor.Key);
                        control.Presets.Add(preset);
                    }
                }
            }
            return camera;
        }

        public GameObject RequestCameraAnchor(string key, Transform parent, string prefabName)
        {
            GameObject anchor = RequestObject(key, null, parent, _scene.CameraAnchorsAssetFolder, prefabName, _zoneBundle, META_BUNDLE);
            if (anchor != null)
            {
                // Kept apart from _assets so camera presets can find anchors by key without
                // matching other kinds of object.
                _cameraAnchors[key] = anchor;
            }
            return anchor;
        }

        public GameObject RequestCameraAnchorGoInstance(string key)
        {
            GameObject anchor;
            if (!string.IsNullOrEmpty(key) && _cameraAnchors.TryGetValue(key, out anchor) && anchor != null)
            {
                return anchor;
            }
            return null;
        }

        /// <summary>
        /// A movement anchor is a checkpoint: it carries the trigger that tells a NavMesh action its
        /// character has arrived.
        /// </summary>
        public GameObject RequestCheckpointAnchor(string key, Transform parent, string prefabName)
        {
            // Only a newly made anchor has its handler set up, so a cached anchor is not
            // initialised again.
            bool isNew = RequestAsset(key) == null;
            GameObject anchor = RequestObject(key, null, parent, _scene.MovementAnchorsAssetFolder, prefabName, _zoneBundle, META_BUNDLE);
            if (isNew && anchor != null)
            {
                CheckpointHandler handler = anchor.GetComponent<CheckpointHandler>();
                if (handler == null)
                {
                    // A prefab without a CheckpointHandler gets one added, so every movement
                    // anchor made here carries the trigger.
                    handler = anchor.AddComponent<CheckpointHandler>();
                }
                handler._checkPointType = AnchorModel.CheckpointType.Checkpoint;
                handler.Initialize();
            }
            return anchor;
        }

        public GameObject RequestDynamicObjectAnchor(string key, Transform parent, string prefabName)
        {
            return RequestObject(key, null, parent, _scene.DynamicAnchorsAssetFolder, prefabName, _zoneBundle, META_BUNDLE);
        }

        public AnimatorOverrideController RequestAnimatorOverrideController(string name, string folder)
        {
            // Loaded but neither instantiated nor cached, so each call goes back to the bundles.
            return LoadFromBundles<AnimatorOverrideController>(folder, name, _zoneBundle, META_BUNDLE);
        }

        public AnimationClip RequestAnimationClip(string name, string folder)
        {
            return LoadFromBundles<AnimationClip>(folder, name, _zoneBundle, META_BUNDLE);
        }

        public GameObject RequestAudioControllerPrefab(string name, string folder)
        {
            // Uses the same bundle order as audio objects, but under the caller's folder.
            return LoadFromBundles<GameObject>(folder, name, _zoneAudioBundle, _zoneBundle, META_BUNDLE);
        }

        /// <summary>
        /// Instantiates the prefab under parent, named by its key, and binds its ZoneObjectView to
        /// the model; later requests for the key return the same instance.
        /// </summary>
        private GameObject RequestObject(string key, ZoneObjectModel model, Transform parent, string folder, string prefabName, params string[] bundles)
        {
            GameObject obj = RequestAsset(key);
            // An empty key never creates an object, because there would be no key to cache it
            // under.
            if (obj != null || string.IsNullOrEmpty(key))
            {
                return obj;
            }

            GameObject prefab = LoadFromBundles<GameObject>(folder, prefabName, bundles);
            if (prefab == null)
            {
                return null;
            }

            obj = GameObject.Instantiate(prefab, parent);
            // Named by key instead of the prefab's "(Clone)" name, so the hierarchy shows the
            // sequence's keys.
            obj.name = key;

            ZoneObjectView view = obj.GetComponentInChildren<ZoneObjectView>();
            // Without a model, as for anchors and the sequences' audio, the view is left
            // uninitialised.
            if (view != null && model != null)
            {
                view.Initialize(model);
            }

            _assets[key] = obj;
            return obj;
        }

        private T LoadFromBundles<T>(string folder, string assetName, params string[] bundles) where T : class
        {
            if (string.IsNullOrEmpty(assetName))
            {
                return null;
            }

            // For example, folder "Props" and name "Chair" give "Props/Chair"; an empty folder
            // gives just "Chair".
            string path = string.IsNullOrEmpty(folder) ? assetName : folder + "/" + assetName;
            foreach (string bundle in bundles)
            {
                // Bundles are tried in the given order and the first loaded one holding the path
                // wins; a bundle that isn't loaded is skipped, not loaded here.
                if (AssetManager.Instance.IsBundleLoaded(bundle) && AssetManager.DoesBundleContainAsset(bundle, path))
                {
                    return AssetManager.LoadAsset<T>(bundle, path);
                }
            }
            return null;
        }
    }
}
