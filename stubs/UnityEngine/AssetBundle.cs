// Stand-in for Unity's AssetBundle: a bundle is a folder (Assets/Bundles/<bundleId>/ for the bundles
// shipped with the app, or a downloaded copy). An asset is a file named by the asset: TextAssets are
// text files, GameObjects are built from prefab descriptions (<asset>.prefab.json), other assets
// are blank placeholders. Scenes are empty (SceneManager).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        readonly string _folder;
        readonly List<Object> _loaded = new List<Object>();

        AssetBundle(string folder, string bundleName)
        {
            _folder = folder;
            name = bundleName;
        }

        /// <summary>
        /// A folder is the bundle; a path under streamingAssetsPath names a shipped bundle, read from
        /// Assets/Bundles. A download cache's "__data" folder takes its bundle's name. Null when absent.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string folder = Path.GetFullPath(path);
            string streaming = Path.GetFullPath(Application.streamingAssetsPath);
            if (!Directory.Exists(folder) && folder.StartsWith(streaming + Path.DirectorySeparatorChar))
                folder = Path.Combine(Application.dataPath, "Bundles", folder.Substring(streaming.Length + 1));
            if (!Directory.Exists(folder))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var dir = new DirectoryInfo(folder);
            string bundleName = dir.Name == "__data" && dir.Parent?.Parent != null ? dir.Parent.Parent.Name : dir.Name;
            return new AssetBundle(folder, bundleName);
        }

        string FindFile(string assetName)
        {
            if (_destroyed || string.IsNullOrEmpty(assetName)) return null;
            string wanted = Path.GetFileName(assetName);
            return Directory.EnumerateFiles(_folder)
                .Where(f => string.Equals(AssetNameOf(f), wanted, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f.EndsWith(".prefab.json") ? 1 : 0)
                .FirstOrDefault();
        }

        static string AssetNameOf(string file)
        {
            string fileName = Path.GetFileName(file);
            if (fileName.EndsWith(".prefab.json")) return fileName.Substring(0, fileName.Length - ".prefab.json".Length);
            return Path.GetFileNameWithoutExtension(fileName);
        }

        public bool Contains(string name) { return FindFile(name) != null; }

        public Object LoadAsset(string name)
        {
            string file = FindFile(name);
            if (file == null) return null;
            string assetName = AssetNameOf(file);
            Type type = file.EndsWith(".prefab.json") ? typeof(GameObject) : AssetFiles.FindText(_folder, assetName) == file ? typeof(TextAsset) : typeof(Placeholder);
            Object asset = AssetFiles.Load(_folder, assetName, type);
            if (asset != null) _loaded.Add(asset);
            return asset;
        }

        /// <summary>With true, the objects loaded from the bundle are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in _loaded) DestroyImmediate(o);
            _loaded.Clear();
            DestroyNow();
        }

        // The blank asset an untyped load gives for art that is not shipped as text or a prefab.
        sealed class Placeholder : Object { }
    }
}
