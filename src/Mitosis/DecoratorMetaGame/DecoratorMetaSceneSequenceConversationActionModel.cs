using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis.DecoratorMetaGame
{
    /// <summary>
    /// Starts a conversation that is loaded by name from a conversation file.
    /// </summary>
    [System.Serializable]
    public class DecoratorMetaSceneSequenceConversationActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Name of the conversation json file to load and parse
        /// </summary>
        public string ConversationName;

        /// <summary>
        /// If true, this action will wait for the player to press next to advance the conversation, if false, this action will resolve when the converstion ends
        /// </summary>
        public bool ManualAdvance;

        /// <summary>
        /// ManualAdvance defaults to false, so by default the action resolves when the conversation
        /// ends.
        /// </summary>
        public DecoratorMetaSceneSequenceConversationActionModel()
        {
            ActionType = ActionTypes.Conversation;
            ConversationName = string.Empty;
            ManualAdvance = false;
        }

        /// <summary>
        /// Converts a base model. Base fields are kept and the conversation fields reset.
        /// </summary>
        public DecoratorMetaSceneSequenceConversationActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.Conversation;
            ConversationName = string.Empty;
            ManualAdvance = false;
        }

        /// <summary>
        /// Copies the conversation name and advance mode from another conversation action.
        /// </summary>
        public DecoratorMetaSceneSequenceConversationActionModel(DecoratorMetaSceneSequenceConversationActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            ConversationName = root.ConversationName;
            ManualAdvance = root.ManualAdvance;
        }
    }
}
