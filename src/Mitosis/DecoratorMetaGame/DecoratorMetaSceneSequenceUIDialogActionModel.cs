/*
 * Names the dialog to show for a UI dialog action. The empty and base-converting constructors
 * start with an empty name, and the base-converting one keeps the base fields. The copy
 * constructor carries over the source's name and type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaSceneSequenceUIDialogActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Dialog gameobject name - Prefab in Anim Dialog config
        /// </summary>
        public string DialogName;

        public DecoratorMetaSceneSequenceUIDialogActionModel()
        {
            ActionType = ActionTypes.UIDialog;
            DialogName = string.Empty;
        }

        /// <summary>
        /// Only the shared base fields survive this conversion.
        /// </summary>
        public DecoratorMetaSceneSequenceUIDialogActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.UIDialog;
            DialogName = string.Empty;
        }

        public DecoratorMetaSceneSequenceUIDialogActionModel(DecoratorMetaSceneSequenceUIDialogActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            DialogName = root.DialogName;
        }
    }
}
