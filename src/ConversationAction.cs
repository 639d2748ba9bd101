/*
 * Shows the shared ConversationDialog and plays a conversation in it, completing when the dialog
 * calls back. The dialog is fetched once at construction.
 */
using Mitosis.DecoratorMetaGame;

public class ConversationAction : BaseAction
{
    private ConversationDialog _dialog;

    public ConversationAction(DecoratorMetaSceneSequenceConversationActionModel data)
    {
        _data = data;
        _dialog = UIDialogManager.GetLoadedDialog<ConversationDialog>("ConversationDialog");

    }

    public override void Internal_PlayAction()
    {
        var conversationData = (_data as DecoratorMetaSceneSequenceConversationActionModel);

        if (!_dialog.IsDialogShowing())
        {
            UIDialogManager.ShowDialog("ConversationDialog");
        }

        // Continues the running conversation only for a manual advance with no conversation name;
        // otherwise this model's conversation is loaded.
        if(conversationData.ManualAdvance && string.IsNullOrEmpty(conversationData.ConversationName))
        {
            _dialog.ContinueConversation(OnActionComplete);
        }
        else
        {
            _dialog.LoadConversationData(conversationData, OnActionComplete);
        }
    }
}
