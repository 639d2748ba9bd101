using TMPro;
using UnityEngine.UI;

public class GenericDialog : OverlayUIDialog
{
  /// <summary>
  /// Both buttons are optional; each removes its own listener when pressed, and each show removes
  /// any listener left from an earlier show before adding its own, so reopening does not stack
  /// handlers.
  /// </summary>
  public Button _closeButton;
  public Button _confirmButton;

  public Image _image;
  public TextMeshProUGUI _title;
  public TextMeshProUGUI _subTitle;
  public TextMeshProUGUI _text;

  public override void Construct()
  {
  }

  protected override void InternalShowDialog()
  {
    if (_closeButton)
    {
      _closeButton.onClick.RemoveListener(OnClosePressed);
      _closeButton.onClick.AddListener(OnClosePressed);
    }

    if (_confirmButton)
    {
      _confirmButton.onClick.RemoveListener(OnConfirmPressed);
      _confirmButton.onClick.AddListener(OnConfirmPressed);
    }
  }

  public void OnClosePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
    if (_closeButton)
    {
      _closeButton.onClick.RemoveListener(OnClosePressed);
    }

    // Closes without any result callback, so close and confirm differ only in sound.
    UIDialogManager.CloseDialog(DialogKey);
  }

  public void OnConfirmPressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
    if (_confirmButton)
    {
      _confirmButton.onClick.RemoveListener(OnConfirmPressed);
    }

    // Confirm only closes the dialog; any action must come from outside this class.
    UIDialogManager.CloseDialog(DialogKey);
  }
}
