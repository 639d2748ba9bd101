/*
 * Shows a notice with a close button. Its listener is added each time the dialog is shown, and the
 * close handler plays a sound, removes the listener and closes the dialog by its registered name.
 */
using Mitosis;
using UnityEngine;
using UnityEngine.UI;


public class NoInternetDialog : OverlayUIDialog
{
    public Button _closeButton;

    public override void Construct()
    {
    }
    protected override void InternalShowDialog()
    {
        if (_closeButton)
        {
            _closeButton.onClick.AddListener(OnClosePressed);
        }
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        // Removing the listener before closing means the next show, which adds it again, leaves
        // one handler attached.
        if (_closeButton)
        {
            _closeButton.onClick.RemoveListener(OnClosePressed);
        }
        UIDialogManager.CloseDialog("NoInternetDialog");
    }
}
