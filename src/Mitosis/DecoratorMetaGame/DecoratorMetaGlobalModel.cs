/*
 * Serializable global settings: asset paths and folder names, world titles and a list of UI dialog
 * models. GetDialogModel scans DialogModels in order and returns the first dialog with a matching
 * key. On a miss it logs the key and returns null, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class DecoratorMetaGlobalModel
    {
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

        public string ConversationDialogAnimPath = string.Empty;
        public string ConversationDialogPrefabPath = string.Empty;
        public string ConversationDialogAnchorPath = string.Empty;

        public List<string> WorldTitles = new List<string>();

        /// <summary>
        /// Unlike the other fields this has no initializer, so it must be set before
        /// GetDialogModel's foreach runs over it.
        /// </summary>
        public List<UIDialogModel> DialogModels;

        public UIDialogModel GetDialogModel(string dialogKey)
        {
            foreach (UIDialogModel dialog in DialogModels)
            {
                if (dialog.Key == dialogKey)
                {
                    return dialog;
                }
            }

            Log.ShowFormat("DecoratorMetaGlobalModel", "Trying to retrieve a dialog that doesn't exist, key:{0}", dialogKey);
            return null;
        }
    }
}
