/*
 * Looks up the already loaded conversation dialog by its key and tells it to swap to its next
 * text.
 */
using UnityEngine;

public class ConversationDialogHelper : MonoBehaviour
{
  public void ShowNextConversationText()
  {
    ConversationDialog conversationDialog = UIDialogManager.GetLoadedDialog<ConversationDialog>("ConversationDialog");
    conversationDialog.SwapText();
  }
}
