// The Unity stand-in's engine control: the frame loop and the messages Unity's player sends.
// host/ and the tests drive it; the game's code never calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandInPlayer
    {
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();

        /// <summary>Fixed step of one frame, in seconds.</summary>
        public static float FrameTime = 1f / 60f;
        public static bool QuitRequested { get; internal set; }

        public static void SetPaths(string dataPath, string persistentDataPath)
        {
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            Application.streamingAssetsPath = dataPath + "/StreamingAssets";
            Application.temporaryCachePath = persistentDataPath + "/Temp";
            System.IO.Directory.CreateDirectory(persistentDataPath);
            PlayerPrefs.Load();
        }

        /// <summary>Destroys every object and starts a new empty scene, so one process can run several sessions.</summary>
        public static void Reset(string sceneName = "Bootstrap")
        {
            foreach (GameObject root in AllRoots().ToArray()) root.DestroyNow();
            _behaviours.Clear(); _destroyQueue.Clear();
            SceneManager.ResetScenes(sceneName);
            Time.ResetClock();
            Input.Clear();
            QuitRequested = false;
        }

        /// <summary>
        /// Unlike Unity's player loop, a frame runs no FixedUpdate or physics step, and time always
        /// moves by the fixed FrameTime.
        /// </summary>
        public static void Frame()
        {
            Time.Advance(FrameTime);
            Networking.UnityWebRequest.PollAll();
            _behaviours.RemoveAll(b => b._destroyed);
            var live = _behaviours.Where(b => b.isActiveAndEnabled).ToArray();
            foreach (MonoBehaviour b in live)
                if (!b.Started && b.isActiveAndEnabled) { b.Started = true; Messages.Send(b, "Start"); }
            foreach (MonoBehaviour b in live) if (b.isActiveAndEnabled) Messages.Send(b, "Update");
            EngineComponents.Step();
            StepCoroutines(Coroutine.Phase.Update);
            foreach (MonoBehaviour b in live) if (b.isActiveAndEnabled) Messages.Send(b, "LateUpdate");
            StepCoroutines(Coroutine.Phase.EndOfFrame);
            foreach (var entry in _destroyQueue.Where(e => e.Value <= Time.time).ToArray())
            {
                _destroyQueue.Remove(entry);
                if (entry.Key) entry.Key.DestroyNow();
            }
        }

        /// <summary>Runs up to <paramref name="frames"/> frames, stopping early once the game quits; returns the frames run.</summary>
        public static int RunFrames(int frames)
        {
            int i = 0;
            while (i < frames && !QuitRequested) { Frame(); i++; }
            return i;
        }

        /// <summary>Runs frames until the condition holds (true) or the frame budget is spent (false).</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Waits (wall time) until every web request in flight has its response; the next frame completes them.</summary>
        public static bool WaitForNetwork(int millisecondsTimeout = 10000) { return Networking.UnityWebRequest.WaitAll(millisecondsTimeout); }

        /// <summary>The player closing: OnApplicationQuit to every live behaviour.</summary>
        public static void Quit()
        {
            // Unity destroys every object after OnApplicationQuit, sending OnDisable and
            // OnDestroy; here only the message goes out and all objects stay alive.
            QuitRequested = true;
            Broadcast("OnApplicationQuit");
        }
        public static void SetFocus(bool focus) { Broadcast("OnApplicationFocus", focus); }

        /// <summary>The phone going to the background (true) and back: focus lost then paused; unpaused then focus.</summary>
        public static void SetPaused(bool paused)
        {
            if (paused) SetFocus(false);
            Broadcast("OnApplicationPause", paused);
            if (!paused) SetFocus(true);
        }

        static void Broadcast(string message, object arg = null)
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
                if (!b._destroyed && b.isActiveAndEnabled) Messages.Send(b, message, arg);
        }

        static void StepCoroutines(Coroutine.Phase phase)
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
            {
                if (b._destroyed || b.Coroutines.Count == 0) continue;
                foreach (Coroutine co in b.Coroutines.ToArray()) co.Step(phase);
            }
        }

        internal static void QueueDestroy(Object obj, float delay) { _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        internal static IEnumerable<GameObject> AllRoots() { return SceneManager.AllScenes().SelectMany(s => s.Roots.ToArray()); }
        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (GameObject root in AllRoots())
                foreach (GameObject go in Walk(root)) yield return go;
        }
        static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.Children.ToArray())
                foreach (GameObject g in Walk(child.gameObject)) yield return g;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) { Register(mb); Wake(mb); }
        }

        static void Register(MonoBehaviour mb) { if (!_behaviours.Contains(mb)) _behaviours.Add(mb); }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.Awoken) { mb.Awoken = true; Messages.Send(mb, "Awake"); }
            if (mb.enabled && !mb.EnableSent && !mb._destroyed && mb.gameObject.activeInHierarchy) { mb.EnableSent = true; Messages.Send(mb, "OnEnable"); }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (mb.EnableSent) { mb.EnableSent = false; Messages.Send(mb, "OnDisable"); }
        }

        /// <summary>After Instantiate: wakes a new object tree that is active in a scene.</summary>
        internal static void Activate(GameObject go)
        {
            if (go != null && go.activeInHierarchy) HierarchyActiveChanged(go, true);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (GameObject g in Walk(go))
            {
                if (g.activeInHierarchy != active) continue;
                foreach (Component c in g.ComponentList.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb._destroyed) continue;
                    if (active) { Register(mb); Wake(mb); }
                    else { Sleep(mb); mb.StopAllCoroutines(); }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (enabled) Wake(mb); else Sleep(mb);
        }

        internal static void ComponentDestroyed(Component c, bool wasActive)
        {
            if (!(c is MonoBehaviour mb)) return;
            Sleep(mb);
            mb.StopAllCoroutines();
            if (mb.Awoken) Messages.Send(mb, "OnDestroy");
        }
    }

    /// <summary>Finds and calls the message methods (Awake, Update, ...) a behaviour declares, public or not.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (_cache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethod);
            _cache[(type, name)] = m;
            return m;
        }

        internal static void Send(MonoBehaviour target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return;
            Call(target, m, arg);
        }

        static void Call(MonoBehaviour target, MethodInfo m, object arg)
        {
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Any message method that returns an IEnumerator is started as a coroutine here,
                // while Unity allows this only for Start and some event messages, not for Awake or
                // Update.
                if (result is System.Collections.IEnumerator routine && target.gameObject.activeInHierarchy) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
