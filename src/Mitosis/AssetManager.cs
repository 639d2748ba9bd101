/*
 * Loads and reference-counts bundle stacks, where one manifest ID maps to several asset bundles.
 * Each bundle comes from the remote cache in memory, the remote cache on disk, or StreamingAssets.
 * LoadBundle and UnloadBundle adjust a per-stack count, building the stack on first load and
 * freeing its bundles at zero. Asset lookups go to the stack by ID: sprites fall back from texture
 * conversion to an atlas named after the bundle, and JSON text assets are deserialized with
 * Newtonsoft. Scenes load and unload by name through SceneManager coroutines. Initialize stores
 * the cache root and then loads campaign data, which loads commondata.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using Object = UnityEngine.Object;

namespace Mitosis
{
    public class AssetManager : BaseManager<AssetManager>
    {
        /// <summary>
        /// Auto writes and reads type names only where the runtime type differs from the declared
        /// one, so JSON data can carry subclasses.
        /// </summary>
        protected static JsonSerializerSettings JSON_AUTO = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>
        /// One loaded stack: the bundles listed for a manifest ID, a count of outstanding
        /// LoadBundle calls, and atlases cached by asset ID. Entries in AssetBundles can be null
        /// when a file failed to load, so each scan checks for null.
        /// </summary>
        public class LoadedBundleStack
        {
            public int ReferenceCount;
            public InternalManifest.BundleStack Stack;
            public List<AssetBundle> AssetBundles = new List<AssetBundle>();
            public Dictionary<string, SpriteAtlas> CachedSpriteAtlases = new Dictionary<string, SpriteAtlas>();

            public LoadedBundleStack(InternalManifest.BundleStack stack)
            {
                Stack = stack;
                // Created by the first LoadBundle, so the count starts at one.
                ReferenceCount = 1;
            }

            /// <summary>
            /// True when the ID is the stack's own ID or the name of one of its loaded bundles.
            /// </summary>
            public bool HasAssetBundle(string fullBundleId)
            {
                bool result = Stack.BundleID.Equals(fullBundleId);

                for (int i = 0; i < AssetBundles.Count; i++)
                {
                    if (AssetBundles[i] != null && AssetBundles[i].name == fullBundleId)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }

            /// <summary>
            /// Atlases go through the cache. Any other type loads by name without a type, so T only
            /// selects the path and the caller does the cast.
            /// </summary>
            public Object LoadAsset<T>(string assetID) where T : class
            {
                if (typeof(T) == typeof(SpriteAtlas))
                {
                    return LoadSpriteAtlas(assetID);
                }

                return LoadAssetInternal<T>(assetID);
            }

            public bool ContainsAsset(string bundleID, string assetID)
            {

                if(AssetBundles != null)
                {
                    foreach (AssetBundle bundle in AssetBundles)
                    {
                        if (bundle != null && bundle.Contains(assetID))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Bundles are searched in stack order, and the first one containing the asset wins.
            /// </summary>
            private Object LoadAssetInternal<T>(string assetID) where T : class
            {
                foreach (AssetBundle bundle in AssetBundles)
                {
                    if (bundle != null && bundle.Contains(assetID))
                    {
                        return bundle.LoadAsset(assetID);
                    }
                }

                //Failed to find asset in this bundle stack, it may exist in other stacks (this stack may have been only loaded for internal dependencies)
                return null;
            }

            /// <summary>
            /// Only successful loads are cached, so a missing atlas is searched for again on every
            /// request.
            /// </summary>
            private SpriteAtlas LoadSpriteAtlas(string assetID)
            {
                SpriteAtlas requestedAtlas = null;

                if(CachedSpriteAtlases.ContainsKey(assetID))
                {
                    requestedAtlas = CachedSpriteAtlases[assetID];
                }
                else
                {
                    //Try to load the atlas from this stack somewhere
                    requestedAtlas = LoadAssetInternal<SpriteAtlas>(assetID) as SpriteAtlas;
                    if(requestedAtlas != null)
                    {
                        CachedSpriteAtlases.Add(assetID, requestedAtlas);
                    }
                }

                return requestedAtlas;
            }
        }

        /// <summary>
        /// Keyed by stack ID; an entry exists only while its reference count is above zero.
        /// </summary>
        private Dictionary<string, LoadedBundleStack> LoadedStacks = new Dictionary<string, LoadedBundleStack>();
        static string RemoteAssetBundleCacheRoot;


        public static InternalManifest Manifest { get { return ManifestManager.Manifest; } }

        /// <summary>
        /// The cache root must be set before any bundle loads, so it is stored before campaign data
        /// triggers the commondata load.
        /// </summary>
        public static void Initialize(string argRemoteAssetBundleCacheRootFolder)
        {
            RemoteAssetBundleCacheRoot = argRemoteAssetBundleCacheRootFolder;

            Instance.CustomInitialize();
            CampaignManager.LoadCampaignData();
        }

        protected virtual void CustomInitialize()
        {
        }

        protected override void CustomDispose()
        {
        }

        /// <summary>
        /// bundleID is not used; the scene is loaded by name through SceneManager, not from a
        /// specific bundle.
        /// </summary>
        public static void LoadSceneAsync(string bundleID, string assetID, LoadSceneMode mode, Action completionCallback = null)
        {
            Instance.StartCoroutine(LoadInternalScene(assetID, mode, completionCallback));
        }

        /// <summary>
        /// Resolves a partial name to the first loaded scene whose name or path contains it. For
        /// example, "Shop" matches a loaded "ShopMain", which is then unloaded; with no match, the
        /// text is used as given. A null or empty name does nothing, and the callback is not
        /// called.
        /// </summary>
        public static void UnloadSceneAsync(string sceneName, Action completionCallback = null)
        {
            if (!string.IsNullOrEmpty(sceneName))
            {
                string scenePath = sceneName;
                for (int i = 0; i < SceneManager.sceneCount; ++i)
                {
                    var currentScene = SceneManager.GetSceneAt(i);
                    if (currentScene.name.Contains(sceneName) || currentScene.path.Contains(sceneName))
                    {
                        scenePath = currentScene.name;
                        break;
                    }
                }

                Instance.StartCoroutine(UnloadInternalScene(scenePath, completionCallback));
            }
        }

        /// <summary>
        /// Polls once per frame until the load finishes, then calls the callback.
        /// </summary>
        static IEnumerator LoadInternalScene(string url, LoadSceneMode mode, Action completionCallback = null)
        {
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(url, mode);

            while (!asyncLoad.isDone)
            {
                yield return null;
            }

            if (completionCallback != null)
            {
                completionCallback();
            }
        }

        static IEnumerator UnloadInternalScene(string sceneName, Action completionCallback = null)
        {
            // A scene that is not loaded still gets its callback, immediately, so callers waiting
            // on completion are not left hanging.
            if (!SceneManager.GetSceneByName(sceneName).isLoaded || !SceneManager.GetSceneByName(sceneName).IsValid())
            {
                if (completionCallback != null)
                {
                    completionCallback();
                }

                yield break;
            }

            AsyncOperation asyncLoad = SceneManager.UnloadSceneAsync(sceneName);

            while (!asyncLoad.isDone)
            {
                yield return null;
            }

            if (completionCallback != null)
            {
                completionCallback();
            }
        }

        /// <summary>
        /// Repeat loads of an already loaded stack only raise its count, and each must be matched
        /// by an UnloadBundle. Expired bundles are refused without changing any count.
        /// </summary>
        public static void LoadBundle(string bundleID)
        {
            if (CampaignManager.CampaignData.IsBundleExpired(bundleID))
            {
                return; //Do not try to load any bundles that are not the current running campaign
            }

            if (Instance.LoadedStacks.ContainsKey(bundleID))
            {
                Instance.LoadedStacks[bundleID].ReferenceCount++;
            }
            else
            {
                Instance.LoadBundleStack(bundleID);
            }
        }

        /// <summary>
        /// At zero, the atlas cache is cleared and each bundle is unloaded with false. This frees
        /// the bundle data but keeps assets already loaded from it alive. Unloading an ID that is
        /// not loaded only logs a warning.
        /// </summary>
        public static void UnloadBundle(string bundleID)
        {
            LoadedBundleStack stack = null;

            if (Instance.LoadedStacks.TryGetValue(bundleID, out stack))
            {
                stack.ReferenceCount--;
                if (stack.ReferenceCount == 0)
                {
                    if (stack.Stack != null)
                    {
                        UnloadDependencies(stack.Stack.Dependencies);
                    }

                    stack.Stack = null;

                    stack.CachedSpriteAtlases.Clear();
                    foreach (AssetBundle bundle in stack.AssetBundles)
                    {
                        if (bundle != null)
                        {
                            bundle.Unload(false);
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarning("Attempted to unload a null AssetBundle for bundle id: " + bundleID);
                        }
                    }

                    Instance.LoadedStacks.Remove(bundleID);
                }
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("[AssetManager] Cannot unload bundle {0}. It is not currently loaded.", bundleID);
            }
        }

        static void LoadDependencies(List<string> bundleIDs)
        {
        }

        static void UnloadDependencies(List<string> bundleIDs)
        {
        }

        /// <summary>
        /// An ID missing from the manifest adds nothing, so later lookups by that ID fail.
        /// </summary>
        void LoadBundleStack(string bundleID)
        {
            InternalManifest.BundleStack bundleStack = Manifest.TryGetBundle(bundleID);
            if (bundleStack != null)
            {
                LoadDependencies(bundleStack.Dependencies);

                LoadedBundleStack loadedStack = new LoadedBundleStack(bundleStack);

                foreach (InternalManifest.BundleEntry bundle in bundleStack.Stack)
                {
                    // Expired entries are left out of the stack entirely.
                    if (!CampaignManager.CampaignData.IsBundleExpired(bundle.FullBundleID))
                    {
                        AssetBundle assetBundle = null;

                        //Attempt to see if this asset bundle entry is loaded and cached
                        if (RemoteAssetBundleCache.HasBundle(bundle.FullBundleID))
                        {
                            assetBundle = RemoteAssetBundleCache.TryGetBundle(bundle.FullBundleID);
                        }
                        else
                        {
                            if (!bundle.IsInternal)
                            {
                                //See if we have a cache version.
                                assetBundle = AssetBundle.LoadFromFile(RemoteAssetBundleCacheRoot + "/" + bundle.FullBundleID + "/" + bundle.Hash + "/__data");
                            }
                        }

                        if (assetBundle == null)
                        {
                            assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, bundle.FullBundleID));
                        }

                        loadedStack.AssetBundles.Add(assetBundle);
                    }
                }

                // Stored under the manifest's BundleID.
                Instance.LoadedStacks.Add(bundleStack.BundleID, loadedStack);

                Debug.Log("BUNDLE LOADED >>> " + bundleID);
            }
        }

        /// <summary>
        /// Only the bundle ID part of the split full ID picks the stack; the full ID is then
        /// matched against that stack.
        /// </summary>
        public bool IsBundleLoaded(string fullBundleId)
        {
            bool isLoaded = false;

            string bundleID = null;
            string sheetName = null;
            DeviceManifestModel.BundleEntry.GetIdsForBundleEntry(fullBundleId, out bundleID, out sheetName);

            if (LoadedStacks.ContainsKey(bundleID))
            {
                isLoaded = LoadedStacks[bundleID].HasAssetBundle(fullBundleId);
            }

            return isLoaded;
        }

        /// <summary>
        /// Indexes the table directly, so the stack must be loaded or a KeyNotFoundException is
        /// thrown.
        /// </summary>
        public static bool DoesBundleContainAsset(string bundleID, string assetID)
        {
            return Instance.LoadedStacks[bundleID].ContainsAsset(bundleID, assetID);
        }

        public static GameObject LoadAsset(string bundleID, string assetID)
        {
            return LoadAsset<GameObject>(bundleID, assetID);
        }

        /// <summary>
        /// Same precondition as above. For Sprite, a found asset is converted into a sprite. If
        /// nothing is found, the sprite is looked up by name in an atlas named after the bundle, so
        /// bundle "ui" uses atlas "ui_atlas" from the same stack.
        /// </summary>
        public static T LoadAsset<T>(string bundleID, string assetID) where T : class
        {
            Object asset = null;

            // Retrieve the asset from the currently loaded asset bundles. Asset can be null at the end of this call if we're looking for an asset in an atlas.
            asset = Instance.LoadedStacks[bundleID].LoadAsset<T>(assetID);

            // If we were looking for a Sprite asset and didn't find it in the currently loaded asset bundles, look for it in an atlas.
            if (typeof(T) == typeof(Sprite))
            {
                if (asset == null)
                {
                    asset = LoadSpriteFromAtlas(bundleID, string.Format("{0}_atlas", bundleID), assetID);
                }
                else
                {
                    // The asset was a texture2d, convert it into a sprite and return it.
                    return ConvertTexture2DToSprite(asset) as T;
                }
            }

            T castedAsset = asset as T;
            return castedAsset;
        }

        public static Sprite LoadSpriteFromAtlas(string bundleID, string atlasID, string assetID)
        {
            Sprite requestedSprite = null;

            SpriteAtlas atlas = LoadAsset<SpriteAtlas>(bundleID, atlasID);

            if (atlas != null)
            {
                requestedSprite = atlas.GetSprite(assetID);
            }
            return requestedSprite;
        }

        /// <summary>
        /// Uses the whole texture with a centered pivot. An asset that is not a texture falls back
        /// to the white texture instead of failing.
        /// </summary>
        static Sprite ConvertTexture2DToSprite(Object asset)
        {
            Texture2D tex = asset as Texture2D;
            if (tex == null)
            {
                tex = Texture2D.whiteTexture;
            }
            return Sprite.Create(tex,
                new Rect(0.0f, 0.0f, tex.width, tex.height),
                new Vector2(0.5f, 0.5f));
        }

        public static T LoadJson<T>(string bundleID, string assetID) where T : class
        {
            TextAsset asset = LoadAsset<TextAsset>(bundleID, assetID);
            T json = JsonConvert.DeserializeObject<T>(asset.text, JSON_AUTO);
            return json;
        }

        /// <summary>
        /// The instance is named after the asset ID unless a name is given, replacing Unity's
        /// default clone name.
        /// </summary>
        public static GameObject CreateInstanceFromPrefab(string bundleID, string assetID, string instanceName = null)
        {
            GameObject prefab = LoadAsset<GameObject>(bundleID, assetID);

            GameObject instance = (GameObject)GameObject.Instantiate(prefab.gameObject);
            instance.name = (instanceName == null) ? assetID : instanceName;

            return instance;
        }

        /// <summary>
        /// GetComponent returns null when the prefab root lacks T; the instance is still created
        /// either way.
        /// </summary>
        public static T CreateInstanceFromPrefabWithComponent<T>(string bundleID, string assetID, string instanceName = null) where T : class
        {
            GameObject instance = CreateInstanceFromPrefab(bundleID, assetID, instanceName);

            T component = instance.GetComponent<T>();

            return component;
        }

        /// <summary>
        /// Loads the companion asset named with an _AUG suffix, so "Hero" loads "Hero_AUG" from the
        /// same stack.
        /// </summary>
        public static T LoadAssetAugmentation<T>(string bundleID, string assetID) where T : class
        {
            T augmentAsset = AssetManager.LoadAsset<T>(bundleID, assetID + "_AUG");

            return augmentAsset;
        }
    }
}
