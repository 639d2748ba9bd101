/*
 * Builds and tears down a decorator meta scene from a SceneModel through a
 * DecoratorMetaSceneAssetFactory, placing spawned objects under ten named root objects parented to
 * the factory. Initialize stores the scene and state, creates the factory, builds the static parts
 * (roots, anchors, lights and misc objects, camera, audio) and subscribes to phase changes.
 * LoadScene then adds the player, dynamic objects and the other characters from a player model.
 * ResetDynamicObjects repeats those three steps with reset set, so the views found call Reset
 * instead of Setup. Dispose, which OnDestroy also runs, disposes the factory and destroys the
 * children of each root.
 */
using System;
using UnityEngine;
using Quavinix;

namespace Mitosis.DecoratorMetaGame
{
    public class DecoratorMetaSceneView : MonoBehaviour
    {
        /// <summary>
        /// Replaced with a new toggle that starts false and is then set true each time the phase
        /// changes to GameStart.
        /// </summary>
        private BoolToggle _startupComplete;

        public DecoratorMetaSceneView Parent { get; private set; }
        public DecoratorMetaSceneState State { get; private set; }

        public SceneModel Scene { get; private set; }
        public Camera GameCamera { get; private set; }
        public DecoratorMetaSceneAssetFactory Factory { get; private set; }

        public GameObject CameraAnchorsRoot { get; private set; }
        public GameObject MovementAnchorsRoot { get; private set; }
        public GameObject DynamicAnchorsRoot { get; private set; }
        public GameObject CharacterObjectsRoot { get; private set; }
        public GameObject ZoneObjectsRoot { get; private set; }
        public GameObject DynamicObjectsRoot { get; private set; }
        public GameObject LightObjectsRoot { get; private set; }
        public GameObject CameraObjectsRoot { get; private set; }
        public GameObject AudioObjectsRoot { get; private set; }
        public GameObject MiscObjectsRoot { get; private set; }

        public static DecoratorMetaSceneView Create(Transform parent)
        {
            return ObjectUtil.CreateObjectWithComponent<DecoratorMetaSceneView>("GameView", parent);
        }

        public void Initialize(SceneModel scene, DecoratorMetaSceneState state)
        {
            Scene = scene;
            State = state;
            // The factory must exist before BuildScene, because every root that the build steps
            // parent objects under is created beneath Factory.transform.
            Factory = DecoratorMetaSceneAssetFactory.Create(this);
            BuildScene();

            // The handler is subscribed after the build, so any phase change that reaches this
            // view finds its static scene objects already created.
            State.Phase.ChangedEvent += Phase_ChangedEvent;
        }

        /// <summary>
        /// Runs after Initialize: the player is placed first, then dynamic objects, then the other
        /// characters, all using roots and movement anchors created by BuildScene.
        /// </summary>
        public void LoadScene(MiderelPlayerModel setupInfo)
        {
            BuildPlayerData(setupInfo);
            BuildDynamicObjectData(setupInfo);
            BuildCharacterObjectData(setupInfo);
        }
        public void ResetDynamicObjects(MiderelPlayerModel setupInfo)
        {
            BuildPlayerData(setupInfo, true);
            BuildDynamicObjectData(setupInfo, true);
            BuildCharacterObjectData(setupInfo, true);

            // GameCamera stays null if no camera entry matched the scene's camera key and nothing
            // threw, so the controller lookup is guarded.
            CameraController control = GameCamera != null ? GameCamera.GetComponent<CameraController>() : null;
            if (control != null)
            {
                control.UpdatePreset();
            }
                    
        }

        /// <summary>
        /// BuildRootAnchors must come before the later steps, which all parent under its roots.
        /// Anchors are built before the camera so that the fallback camera can find Camera_CP_Main.
        /// Zone-type objects are not built here.
        /// </summary>
        public void BuildScene()
        {
            BuildLightingData();
            BuildRootAnchors();
            BuildAnchorData();
            BuildZoneData();
            BuildCameraData();
            BuildAudioObjectData();
        }

        private void BuildLightingData()
        {
        }

        /// <summary>
        /// All ten roots are children of the factory's transform, so destroying the factory object
        /// also takes the roots with it.
        /// </summary>
        private void BuildRootAnchors()
        {
            CameraAnchorsRoot = ObjectUtil.CreateEmptyObject("Camera_Anchor_Root", Factory.transform);
            MovementAnchorsRoot = ObjectUtil.CreateEmptyObject("Movement_Anchor_Root", Factory.transform);
            DynamicAnchorsRoot = ObjectUtil.CreateEmptyObject("Dynamic_Anchor_Root", Factory.transform);
            CameraObjectsRoot = ObjectUtil.CreateEmptyObject("Camera_Objects_Root", Factory.transform);
            AudioObjectsRoot = ObjectUtil.CreateEmptyObject("Audio_Objects_Root", Factory.transform);

            ZoneObjectsRoot = ObjectUtil.CreateEmptyObject("Zone_Objects_Root", Factory.transform);
            DynamicObjectsRoot = ObjectUtil.CreateEmptyObject("Dynamic_Objects_Root", Factory.transform);
            LightObjectsRoot = ObjectUtil.CreateEmptyObject("Light_Objects_Root", Factory.transform);
            CharacterObjectsRoot = ObjectUtil.CreateEmptyObject("Character_Objects_Root", Factory.transform);
            MiscObjectsRoot = ObjectUtil.CreateEmptyObject("Misc_Objects_Root", Factory.transform);
        }

        /// <summary>
        /// Spawns only Light and Misc scene objects, each under its matching root; entries of every
        /// other type are skipped in this pass.
        /// </summary>
        private void BuildZoneData()
        {
            foreach (ZoneObjectModel data in Scene.SceneObjects)
            {
                switch (data.Type)
                {
                    case ZoneObjectModel.ObjectType.Light:
                        Factory.RequestLightObject(data.Key, data, LightObjectsRoot.transform, data.PrefabName);
                        break;
                    case ZoneObjectModel.ObjectType.Misc:
                        Factory.RequestMiscObject(data.Key, data, MiscObjectsRoot.transform, data.PrefabName);
                        break;
                }
            }
        }

        /// <summary>
        /// Zone-type scene objects are spawned only by this method, which needs ZoneObjectsRoot and
        /// Factory from Initialize.
        /// </summary>
        public void BuildZoneObjectData()
        {
            foreach (ZoneObjectModel data in Scene.SceneObjects)
            {
                switch (data.Type)
                {
                    case ZoneObjectModel.ObjectType.Zone:
                        Factory.RequestZoneObject(data.Key, data, ZoneObjectsRoot.transform, data.PrefabName);
                        break;
                }
            }
        }
        /// <summary>
        /// Creates camera, movement and dynamic anchors from the scene's three anchor lists; later
        /// steps ask for movement and dynamic anchors again through the same factory methods by
        /// key.
        /// </summary>
        private void BuildAnchorData()
        {
            foreach (AnchorModel data in Scene.CameraAnchors)
            {
                Factory.RequestCameraAnchor(data.Key, CameraAnchorsRoot.transform, data.PrefabName);
            }
            foreach (AnchorModel data in Scene.MovementAnchors)
            {
                Factory.RequestCheckpointAnchor(data.Key, MovementAnchorsRoot.transform, data.PrefabName);
            }
            foreach (AnchorModel data in Scene.DynamicAnchors)
            {
                Factory.RequestDynamicObjectAnchor(data.Key, DynamicAnchorsRoot.transform, data.PrefabName);
            }
        }

        /// <summary>
        /// Only camera entries whose key equals the main camera key or the collision camera key are
        /// spawned; the main one becomes GameCamera and has its preset applied.
        /// </summary>
        private void BuildCameraData()
        {
            // Any exception here, for example reading the transform of a null object returned by
            // the factory, is handled by building a bare fallback camera, so the rest of
            // BuildScene still runs.
            try
            {
                foreach (ZoneObjectModel data in Scene.SceneObjects)
                {
                    if (data.Type == ZoneObjectModel.ObjectType.Camera)
                    {
                        if (data.Key == Scene.CameraPrefabKey)
                        {
                            GameObject cam = Factory.RequestCameraObject(Scene.CameraPrefabKey, data, CameraObjectsRoot.transform, Scene.CameraPrefabKey);
                            GameCamera = cam.GetComponent<Camera>();
                            CameraController control = cam.GetComponent<CameraController>();
                            if (control != null)
                            {
                                control.UpdatePreset();
                            }
                        }
                        else if (data.Key == Scene.CameraCollisionPrefabKey)
                        {
                            Factory.RequestCameraObject(Scene.CameraCollisionPrefabKey, data, CameraObjectsRoot.transform,
                                Scene.CameraCollisionPrefabKey);
                        }
                    }

                }

            } catch(Exception) {

                // The fallback camera has a CameraController with movement turned off, so it stays
                // fixed at the anchor it is attached to.
                GameObject fallbackCameraObject = new GameObject("FallbackCamera");
                GameCamera = fallbackCameraObject.AddComponent<Camera>();
                CameraController cameraControl = fallbackCameraObject.AddComponent<CameraController>();
                cameraControl.isMovementEnabled = false;

                if (CameraObjectsRoot != null)
                {
                    Transform fallbackAnchor = CameraObjectsRoot.transform;
                    
                    // The fallback anchor is Camera_CP_Main if it exists, otherwise the first
                    // camera anchor, otherwise CameraObjectsRoot itself; when CameraObjectsRoot is
                    // null the camera is not parented at all.
                    if (CameraAnchorsRoot != null && CameraAnchorsRoot.transform.childCount > 0)
                    {
                        fallbackAnchor = CameraAnchorsRoot.transform.GetChild(0);
                        
                        for (int i = 0; i < CameraAnchorsRoot.transform.childCount; i++)
                        {
                            if (CameraAnchorsRoot.transform.GetChild(i).name.Equals("Camera_CP_Main"))
                            {
                                fallbackAnchor = CameraAnchorsRoot.transform.GetChild(i);
                                break;
                            }
                        }
                    }
                    
                    // Zeroing the local position and rotation puts the camera exactly at the
                    // chosen anchor's pose.
                    fallbackCameraObject.transform.SetParent(fallbackAnchor);
                    fallbackCameraObject.transform.localPosition = Vector3.zero;
                    fallbackCameraObject.transform.localRotation = Quaternion.identity;
                }

                // The failure is reported to analytics once, after the fallback camera is in
                // place.
                AnalyticsHelper.LogGenericErrorCode("build_camera_failed");
            }
        }

        /// <summary>
        /// Handles only the Character entry whose key equals PlayerPrefabKey, and spawns it under
        /// that key as both key and prefab name.
        /// </summary>
        private void BuildPlayerData(MiderelPlayerModel setupInfo, bool reset = false)
        {
            foreach (ZoneObjectModel data in Scene.SceneObjects)
            {
                if (data.Type == ZoneObjectModel.ObjectType.Character && data.Key == Scene.PlayerPrefabKey)
                {
                    GameObject obj = Factory.RequestCharacterObject(Scene.PlayerPrefabKey, data, CharacterObjectsRoot.transform, Scene.PlayerPrefabKey);
                    if (obj)
                    {
                        ZoneObjectView view = obj.GetComponentInChildren<ZoneObjectView>();
                        if (view != null)
                        {
                            if (reset) {
                                view.Reset(setupInfo);
                            }
                            else {
                                view.Setup(setupInfo);
                            }

                            // If the entry's current state names no anchor, the player is placed
                            // at PlayerSpawnKey instead.
                            InitCharacterTransform(data, obj, Scene.PlayerSpawnKey);
                        }
                        // The loop stops at the first matching entry for which the factory returns
                        // an object, even if that object has no ZoneObjectView.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every Character entry other than the player is spawned, using its own Key as both the
        /// request key and the prefab name rather than its PrefabName.
        /// </summary>
        private void BuildCharacterObjectData(MiderelPlayerModel setupInfo, bool reset = false)
        {
            foreach (ZoneObjectModel data in Scene.SceneObjects)
            {
                if (data.Type == ZoneObjectModel.ObjectType.Character && data.Key != Scene.PlayerPrefabKey)
                {
                    GameObject obj = Factory.RequestCharacterObject(data.Key, data, CharacterObjectsRoot.transform, data.Key);
                    if (obj)
                    {
                        ZoneObjectView view = obj.GetComponentInChildren<ZoneObjectView>();
                        if (view != null)
                        {
                            if (reset) {
                                view.Reset(setupInfo);
                            }
                            else {
                                view.Setup(setupInfo);
                            }
                            // Placement happens only for objects that have a ZoneObjectView in
                            // their hierarchy; no fallback anchor is given, so an empty state
                            // anchor name is passed to the factory as is.
                            InitCharacterTransform(data, obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the movement anchor named by the model's current state, or fallbackAnchor when that
        /// name is null or empty, and copies the anchor's world position and rotation to the
        /// character.
        /// </summary>
        private void InitCharacterTransform(ZoneObjectModel model, GameObject character, string fallbackAnchor = "")
        {
            string anchor = model.GetCurrentStateAnchorName();
            if (string.IsNullOrEmpty(anchor))
            {
                anchor = fallbackAnchor;
            }

            GameObject targetAnchor = Factory.RequestCheckpointAnchor(anchor, MovementAnchorsRoot.transform, anchor);
            if (targetAnchor != null)
            {
                character.transform.SetPositionAndRotation(targetAnchor.transform.position, targetAnchor.transform.rotation);
                // The NavMeshAgent is warped as well, so the agent's own position on the NavMesh
                // matches the new transform and is not left at the old spot.
                UnityEngine.AI.NavMeshAgent agent = character.GetComponentInChildren<UnityEngine.AI.NavMeshAgent>();
                if (agent)
                {
                    agent.Warp(targetAnchor.transform.position);
                }
            }
        }

        /// <summary>
        /// The anchor only chooses which transform the Inherit flags copy from; the object itself
        /// is always parented under DynamicObjectsRoot.
        /// </summary>
        private void BuildDynamicObjectData(MiderelPlayerModel setupInfo, bool reset = false)
        {
            foreach (ZoneObjectModel data in Scene.SceneObjects)
            {
                if (data.Type == ZoneObjectModel.ObjectType.Dynamic)
                {
                    Transform parentTransform = DynamicObjectsRoot.transform;
                    // With an empty AnchorKey, or when no anchor object is returned, the copy
                    // source stays DynamicObjectsRoot.
                    if (data.AnchorKey != string.Empty)
                    {
                        GameObject anchorRequest = Factory.RequestDynamicObjectAnchor(data.AnchorKey, DynamicAnchorsRoot.transform, data.AnchorKey);
                        if (anchorRequest)
                        {
                            parentTransform = anchorRequest.transform;
                        }
                    }

                    GameObject obj = Factory.RequestDynamicObject(data.Key, data, DynamicObjectsRoot.transform, data.PrefabName);
                    if (obj)
                    {
                        // Unlike characters, the view must be on the spawned root object itself,
                        // because GetComponent does not search children.
                        ZoneObjectView view = obj.GetComponent<ZoneObjectView>();
                        if (view != null)
                        {   if (reset) {
                                view.Reset(setupInfo);
                            }
                            else {
                                view.Setup(setupInfo);
                            }

                        }

                        // Each flag copies one part on its own: position and rotation are world
                        // values, while scale copies the source's localScale.
                        if (data.InheritParentTransform)
                        {
                            obj.transform.position = parentTransform.position;
                        }

                        if (data.InheritParentRotation)
                        {
                            obj.transform.rotation = parentTransform.rotation;
                        }

                        if (data.InheritParentScale)
                        {
                            obj.transform.localScale = parentTransform.localScale;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Registers each spawned audio item with its category; the spawned object is expected to
        /// carry a BundledAudioItem.
        /// </summary>
        private void BuildAudioObjectData()
        {
            foreach (ZoneObjectModel data in Scene.SceneObjects)
            {
                if (data.Type == ZoneObjectModel.ObjectType.Audio)
                {
                    GameObject obj = Factory.RequestAudioObject(data.Key, data, AudioObjectsRoot.transform, data.PrefabName);
                    if (obj)
                    {
                        BundledAudioItem audioItem = obj.GetComponent<BundledAudioItem>();
                        audioItem.AddToCategory();

                        // BackgroundMusicName on the scene model is set only when the entry with
                        // BackgroundMusicKey spawns an object.
                        if (data.Key == Scene.BackgroundMusicKey)
                        {
                            Scene.BackgroundMusicName = audioItem.AudioItem.Name;
                        }
                    }
                }
            }
        }

        private void OnDestroy()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Factory is set to null after its teardown, so a later call, such as OnDestroy after
            // an explicit Dispose, skips this block.
            if (Factory != null)
            {
                Factory.Dispose();
                ObjectUtil.DestroyAllChildren(Factory.transform);
                GameObject.DestroyObject(Factory.gameObject);
                Factory = null;
            }
            if (CameraAnchorsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(CameraAnchorsRoot.transform);
            }
            if (MovementAnchorsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(MovementAnchorsRoot.transform);
            }
            if (DynamicAnchorsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(DynamicAnchorsRoot.transform);
            }
            if (CharacterObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(CharacterObjectsRoot.transform);
            }
            if (ZoneObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(ZoneObjectsRoot.transform);
            }
            if (DynamicObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(DynamicObjectsRoot.transform);
            }
            if (LightObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(LightObjectsRoot.transform);
            }
            if (CameraObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(CameraObjectsRoot.transform);
            }
            if (AudioObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(AudioObjectsRoot.transform);
            }
            if (MiscObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(MiscObjectsRoot.transform);
            }
        }

        /// <summary>
        /// Only GameStart has an effect, and it does not read oldValue; WaitingToStart and every
        /// other phase do nothing.
        /// </summary>
        private void Phase_ChangedEvent(DecoratorMetaSceneState.PlayPhase newValue, DecoratorMetaSceneState.PlayPhase oldValue)
        {
            switch (newValue)
            {
                case DecoratorMetaSceneState.PlayPhase.WaitingToStart:
                    break;
                case DecoratorMetaSceneState.PlayPhase.GameStart:
                    _startupComplete = new BoolToggle(false);
                    _startupComplete.SetValue(true);
                    break;
            }
        }

        private void StartupComplete(Action callback)
        {
            State.OnGameStartComplete();
            callback();
        }
    }
}
