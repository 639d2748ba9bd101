/*
 * Marks a player-name action that adds no fields of its own. Each constructor only fixes or copies
 * the action type, and the base-model constructor also keeps the shared base fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaSceneSequencePlayerNameActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        public DecoratorMetaSceneSequencePlayerNameActionModel()
        {
            ActionType = ActionTypes.PlayerName;
        }

        public DecoratorMetaSceneSequencePlayerNameActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.PlayerName;
        }

        public DecoratorMetaSceneSequencePlayerNameActionModel(DecoratorMetaSceneSequencePlayerNameActionModel root) : base(root)
        {
            ActionType = root.ActionType;
        }
    }
}
