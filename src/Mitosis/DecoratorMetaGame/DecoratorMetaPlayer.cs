/*
 * Singleton MonoBehaviour that owns the decorator meta game for a scene. Create builds it under an
 * anchor. Initialize then wires the ActionHandler, TaskManager, dialog bundles, scene state and
 * view in that order, since the TaskManager needs the handler and the view needs the state.
 * StartGame and LoadGame drive the state, tasks, music and view, and DestroyPlayer tears
 * everything down through Dispose.
 */
using UnityEngine;
using Quavinix;

namespace Mitosis.DecoratorMetaGame
{
    public class DecoratorMetaPlayer : MonoBehaviour
    {
        public static DecoratorMetaPlayer Instance { get; private set; }

        public SceneModel Scene { get; private set; }
        public DecoratorMetaSceneView View { get; private set; }
        public DecoratorMetaSceneState State { get; private set; }

        public ActionHandler SequenceHandler { get; private set; }

        public TaskManager TaskManager { get; private set; }

        public static DecoratorMetaPlayer Create(SceneModel scene, Transform anchor)
        {
            // Instance is set before Initialize runs, so code reached during initialization
            // already sees it, though View is assigned only at its end.
            Instance = ObjectUtil.CreateObjectWithComponent<DecoratorMetaPlayer>("Player", anchor.transform);

            Instance.Initialize(scene);

            // Applied to the root, which DontDestroyOnLoad requires, so the whole anchor hierarchy
            // survives scene loads.
            GameObject.DontDestroyOnLoad(Instance.transform.root.gameObject);

            return Instance;
        }

        public static void DestroyPlayer()
        {
            if (Instance == null)
            {
                return;
            }

            // These destroys take effect later in the frame; Dispose still reads Instance, so
            // Instance is cleared only after it.
            GameObject.DestroyObject(Instance.transform.root.gameObject);
            GameObject.DestroyObject(Instance.gameObject);

            Instance.Dispose();
            Instance = null;
        }

        public void Initialize(SceneModel scene)
        {
            SequenceHandler = gameObject.AddComponent<ActionHandler>();
            SequenceHandler.Initialize(scene);

            TaskManager = gameObject.AddComponent<TaskManager>();

            PlayerDataManager pm = BaseManager<PlayerDataManager>.Instance;

            TaskManager.Initialize(gameObject, GlobalGameDataManager.MetaTasksModel, SequenceHandler);

            // Swaps preloaded dialogs: those listed by M3GlobalData are unloaded and the meta
            // game's dialog models are loaded.
            UIDialogManager.UnloadBundlePreLoad(GlobalGameDataManager.M3GlobalData.GetDialogModels());
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.MetaGlobalData.DialogModels);

            Scene = scene;
            State = new DecoratorMetaSceneState(scene, DecoratorMetaSceneState.SimulationType.NormalGame);

            View = DecoratorMetaSceneView.Create(transform);
            View.Initialize(scene, State);
        }

        protected void Dispose()
        {
            View.Dispose();

            // Stopping the current action drops its callbacks before the handler component is
            // destroyed.
            SequenceHandler.StopCurrentAction();

            GameObject.DestroyImmediate(SequenceHandler);
            GameObject.DestroyImmediate(TaskManager);
            GameObject.DestroyImmediate(Instance.gameObject);
        }

        /// <summary>
        /// Needs Initialize first; the state moves to GameStart before the task manager starts and
        /// music plays.
        /// </summary>
        public void StartGame()
        {
            FunnelAnalyticsManager.FireFunnelEvent("00700_meta_init");

            State.StartGame();

            TaskManager.OnStartGame();

            AudioController.PlayMusic(Scene.BackgroundMusicName);
        }

        public void LoadGame(MiderelPlayerModel setupInfo)
        {
            View.LoadScene(setupInfo);

            if (BaseManager<GiftingManager>.Instance != null)
            {
                BaseManager<GiftingManager>.Instance.Refresh();
            }
        }
    }
}
