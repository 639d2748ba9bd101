/*
 * Banner dialog, not fullscreen, that shows one meta task's name and icon, looked up from the task
 * key passed to Construct.
 */
using Mitosis.DecoratorMetaGame;
using TMPro;

namespace MiderelGameCore
{
    public class TaskBannerDialog : OverlayUIDialog
    {
        public TextMeshProUGUI taskName;
        public UnityEngine.UI.Image taskIcon;

        /// <summary>
        /// data[0] must be the task key model. The icon is loaded from the "meta" assets only when
        /// both the image directory and the asset name are non-empty; otherwise the prefab's sprite
        /// stays.
        /// </summary>
        public override void Construct(params object[] data)
        {
            _isFullscreen = false;
            DecoratorMetaTaskKeyModel taskRef = (DecoratorMetaTaskKeyModel)data[0];
            DecoratorMetaTaskModel decoratorMetaTaskModel = GlobalGameDataManager.MetaTasksModel.FindTask(taskRef.Key);
            if(decoratorMetaTaskModel.TaskImageDirectory != string.Empty && decoratorMetaTaskModel.TaskImageAssetName != string.Empty)
            {
                taskIcon.sprite = Mitosis.AssetManager.LoadAsset<UnityEngine.Sprite>("meta", decoratorMetaTaskModel.TaskImageAssetName);
            }
            taskName.text = decoratorMetaTaskModel.TaskName;
        }

        protected override void InternalShowDialog()
        {
        }

        protected override void InternalCloseDialog()
        {
        }
    }
}
