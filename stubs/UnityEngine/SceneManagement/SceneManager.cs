// Stand-in for Unity's SceneManager: engine scenes are not written, so a loaded scene is an empty
// scene of that name; loading raises sceneLoaded and completes its AsyncOperation.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal class SceneData
    {
        internal string Name;
        internal int Handle;
        internal readonly List<GameObject> Roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData Data;
        internal Scene(SceneData data) { Data = data; }
        public string name { get { return Data?.Name; } }
        /// <summary>
        /// Always the Assets/Scenes folder plus the scene name, whatever file the scene came from,
        /// while Unity gives the scene asset's own path.
        /// </summary>
        public string path { get { return Data == null ? string.Empty : "Assets/Scenes/" + Data.Name + ".unity"; } }
        public int handle { get { return Data?.Handle ?? 0; } }
        public bool isLoaded { get { return Data != null && SceneManager.AllScenes().Contains(Data); } }
        public bool IsValid() { return Data != null; }
        public GameObject[] GetRootGameObjects() { return Data?.Roots.ToArray() ?? new GameObject[0]; }
        public override bool Equals(object o) { return o is Scene s && s.Data == Data; }
        public override int GetHashCode() { return handle; }
    }

    public static partial class SceneManager
    {
        static readonly List<SceneData> _scenes = new List<SceneData>();
        static SceneData _active;
        static int _nextHandle;
        internal static SceneData DontDestroyScene = new SceneData { Name = "DontDestroyOnLoad", Handle = -1 };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { ResetScenes("Bootstrap"); }

        internal static void ResetScenes(string first)
        {
            _scenes.Clear();
            DontDestroyScene.Roots.Clear();
            _active = NewScene(first);
        }

        static SceneData NewScene(string name)
        {
            var s = new SceneData { Name = name, Handle = ++_nextHandle };
            _scenes.Add(s);
            return s;
        }

        internal static IEnumerable<SceneData> AllScenes() { return _scenes.Concat(new[] { DontDestroyScene }); }

        public static int sceneCount { get { return _scenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(_active); }
        public static Scene GetSceneAt(int index) { return new Scene(_scenes[index]); }
        public static Scene GetSceneByName(string name) { return new Scene(_scenes.FirstOrDefault(s => s.Name == name)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// The scene loads at once, under any name, and sceneLoaded fires before this returns,
        /// unlike Unity, which loads only scenes in the build and finishes the load on the next
        /// frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in _scenes.ToArray()) Unload(s);
            SceneData loaded = NewScene(sceneName);
            if (mode == LoadSceneMode.Single) _active = loaded;
            sceneLoaded?.Invoke(new Scene(loaded), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            LoadScene(sceneName, mode);
            op.Complete();
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) return null;
            Unload(scene.Data);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static void Unload(SceneData s)
        {
            foreach (GameObject root in s.Roots.ToArray()) root.DestroyNow();
            _scenes.Remove(s);
            // Unity refuses to unload the last loaded scene; here it goes anyway and an empty
            // scene named Untitled becomes active.
            if (_active == s) _active = _scenes.FirstOrDefault() ?? NewScene("Untitled");
        }
    }
}
