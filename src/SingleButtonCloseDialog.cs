/*
 * A dialog with one button: Construct hooks it, and pressing it plays the close sound and asks
 * UIDialogManager to close the dialog named by the inspector-set dialogKey field.
 */
using Mitosis;
using UnityEngine;
using UnityEngine.UI;

public class SingleButtonCloseDialog : OverlayUIDialog
{
    public string dialogKey;

    public Button closeButton;

    public override void Construct()
    {
        if(this.closeButton)
        {
            this.closeButton.onClick.AddListener(OnClosePressed);
        }
    }

    public void OnClosePressed()
    {  
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        Debug.Log(BaseManager<UIDialogManager>.numInstances);
        UIDialogManager.CloseDialog(this.dialogKey);
    }
}
