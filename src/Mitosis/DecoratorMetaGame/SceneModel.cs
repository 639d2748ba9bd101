/*
 * Serializable description of one scene. It holds prefab keys, three anchor lists, scene objects,
 * action and sequence lists, text, dialogue characters and conversations. It also holds spawn
 * keys, navigation, lighting and music names, and asset paths and folder names. Every field starts
 * non-null: each string is empty and each list is a new empty list. The only method merges the
 * anchor keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class SceneModel
    {
        public string Key = string.Empty;
        public string DisplayName = string.Empty;

        public string ScenePrefabKey = string.Empty;
        public string CameraPrefabKey = string.Empty;
        public string CameraCollisionPrefabKey = string.Empty;
        /// <summary>
        /// Entries are typed as the base AnchorModel, so only the type, key and prefab name are
        /// reachable without a cast.
        /// </summary>
        public List<AnchorModel> CameraAnchors = new List<AnchorModel>();
        public List<AnchorModel> MovementAnchors = new List<AnchorModel>();
        public List<AnchorModel> DynamicAnchors = new List<AnchorModel>();

        public List<ZoneObjectModel> SceneObjects = new List<ZoneObjectModel>();

        public List<DecoratorMetaSceneSequenceBaseActionModel> Actions = new List<DecoratorMetaSceneSequenceBaseActionModel>();
        public List<DecoratorMetaSceneSequenceActionModel> Sequences = new List<DecoratorMetaSceneSequenceActionModel>();
        public List<string> SequenceKeys = new List<string>();

        public List<TextDataModel> Text = new List<TextDataModel>();
        public List<DialogueCharacterModel> DialogueCharacters = new List<DialogueCharacterModel>();

        public List<string> ConversationKeys = new List<string>();
        public List<ConversationModel> Conversations = new List<ConversationModel>();

        public string CameraSpawnKey = string.Empty;
        public string PlayerSpawnKey = string.Empty;
        public string PlayerPrefabKey = string.Empty;

        public string NavMeshAssetName = string.Empty;
        public string LightingDataAssetName = string.Empty;
        public string BackgroundMusicKey = string.Empty;
        public string BackgroundMusicName = string.Empty;




        public string RootAssetPath = string.Empty;

        public string TextAssetPath = string.Empty;
        public string SpriteAssetPath = string.Empty;
        public string AnimationClipAssetPath = string.Empty;
        public string AnimatorOverrideControllerPath = string.Empty;
        public string CameraAnchorsAssetFolder = string.Empty;
        public string MovementAnchorsAssetFolder = string.Empty;
        public string DynamicAnchorsAssetFolder = string.Empty;

        public string ZoneObjectsAssetFolder = string.Empty;
        public string CameraObjectsAssetFolder = string.Empty;
        public string LightObjectsAssetFolder = string.Empty;
        public string ZoneDynamicObjectsAssetFolder = string.Empty;
        public string MiscObjectsAssetFolder = string.Empty;
        public string CharacterObjectsAssetFolder = string.Empty;



        /// <summary>
        /// Collects the keys of the camera, movement and dynamic anchors into one new list and
        /// sorts it with the default string comparer, so the result is ordered by key no matter
        /// which list a key came from. Duplicate keys are kept, and the anchor lists themselves are
        /// not changed.
        /// </summary>
        public List<string> GetAllAnchorNamesSorted()
        {
            List<string> allNames = new List<string>();
            allNames.AddRange(CameraAnchors.Select(model => model.Key));
            allNames.AddRange(MovementAnchors.Select(model => model.Key));
            allNames.AddRange(DynamicAnchors.Select(model => model.Key));
            allNames.Sort();

            return allNames;
        }
    }
}
