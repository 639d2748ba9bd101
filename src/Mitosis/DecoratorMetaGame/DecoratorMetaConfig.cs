/*
 * Serializable holder for file paths, directory names and scene and asset names, with no
 * initializers or logic of its own.
 */
using UnityEngine;

namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaConfig
    {
        public string GlobalFilePath;
        public string LocalPlayerDataPath;
        public string TasksFilePath;
        public string QuestsFilePath;
        public string ScenesDirectory;
        public string TasksDirectory;
        public string UIDirectory;

        public string EditorScene;
        public string ResourceBasePath;

        public string MissingAssetName;
    }
}
