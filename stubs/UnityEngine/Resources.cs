// Stand-in for Unity's Resources: a TextAsset is Assets/Resources/<path>.json (or .txt/.bytes); a
// GameObject is built from <path>.prefab.json where there is one; any other asset is a blank placeholder.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            return AssetFiles.Load(Root, path, type);
        }

        /// <summary>
        /// Unlike Unity, which unloads unused assets over the following frames, this returns an
        /// operation that is already complete and frees nothing.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    /// <summary>Reads assets from a folder: text files become TextAssets, prefab descriptions GameObjects, the rest blank placeholders.</summary>
    internal static class AssetFiles
    {
        static readonly string[] TextEndings = { ".json", ".txt", ".bytes", ".csv", "" };

        internal static string FindText(string root, string path)
        {
            return TextEndings.Select(e => Path.Combine(root, path + e)).FirstOrDefault(File.Exists);
        }

        internal static Object Load(string root, string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(GameObject) || type.IsSubclassOf(typeof(Component)))
            {
                string prefab = Path.Combine(root, path + ".prefab.json");
                GameObject go = File.Exists(prefab) ? PrefabDescription.Build(File.ReadAllText(prefab), name) : null;
                if (go == null) return null;
                return type == typeof(GameObject) ? go : go.GetComponent(type);
            }
            string text = FindText(root, path);
            if (text != null && (type == typeof(Object) || type == typeof(TextAsset)))
                return new TextAsset(File.ReadAllBytes(text)) { name = name };
            if (type == typeof(Object) || type.IsAbstract || type == typeof(TextAsset)) return null;
            // A missing asset of any other concrete type gives a blank placeholder named after the
            // path, whereas Unity's Resources.Load returns null when nothing exists there.
            var placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = name;
            return placeholder;
        }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }

    public partial class ScriptableObject : Object
    {
    }
}
