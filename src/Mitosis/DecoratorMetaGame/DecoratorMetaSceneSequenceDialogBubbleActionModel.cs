/*
 * Holds the data for a dialog bubble action: the scene object that shows it and the text. The
 * three constructors build an empty action, convert a base action while keeping its shared base
 * fields but clearing the bubble fields, or copy another bubble action field by field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaSceneSequenceDialogBubbleActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Target Object - Key must be on current scene
        /// </summary>
        public string TargetObjectKey;

        /// <summary>
        /// Text to display
        /// </summary>
        public string TextInfo;

        public DecoratorMetaSceneSequenceDialogBubbleActionModel()
        {
            ActionType = ActionTypes.DialogBubble;
            TargetObjectKey = string.Empty;
            TextInfo = string.Empty;
        }

        /// <summary>
        /// Only the base fields survive this conversion; target and text always start empty.
        /// </summary>
        public DecoratorMetaSceneSequenceDialogBubbleActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.DialogBubble;
            TextInfo = string.Empty;
            TargetObjectKey = string.Empty;
        }

        public DecoratorMetaSceneSequenceDialogBubbleActionModel(DecoratorMetaSceneSequenceDialogBubbleActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            TextInfo = root.TextInfo;
            TargetObjectKey = root.TargetObjectKey;

        }
    }
}
