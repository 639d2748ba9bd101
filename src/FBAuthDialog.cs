/*
 * Shows a dialog whose optional close button gets its listener on each show and loses it when
 * pressed, and which closes by its fixed key.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FBAuthDialog : OverlayUIDialog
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
    if (_closeButton)
    {
      _closeButton.onClick.RemoveListener(OnClosePressed);
    }

    UIDialogManager.CloseDialog("FBAuthDialog");
  }
}
