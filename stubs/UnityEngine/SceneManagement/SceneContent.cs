// Part of the Unity stand-in for SceneManager: a scene's content. Engine scenes are not written; a
// scene whose objects a job needs ships as a plain description, Assets/Scenes/<scene name>.scene.json:
// a JSON array of its root objects, each in the prefab description's form (PrefabDescription.cs).
// Loading a scene of that name builds its roots into it, awake, before the game hears sceneLoaded;
// with no description the scene stays empty.
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        [ModuleInitializer]
        internal static void BuildSceneContentOnLoad()
        {
            sceneLoaded += (scene, mode) =>
            {
                string file = Path.Combine(Application.dataPath ?? string.Empty, "Scenes", scene.name + ".scene.json");
                if (!File.Exists(file)) return;
                foreach (JToken root in JArray.Parse(File.ReadAllText(file)))
                {
                    GameObject go = PrefabDescription.Build(root.ToString(), scene.name);
                    bool active = go.activeSelf;
                    go.SetActiveSilently(false);
                    go.MoveToScene(scene.Data);
                    go.SetActiveSilently(active);
                    StandInPlayer.Activate(go);
                }
            };
        }
    }
}
