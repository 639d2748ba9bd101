/*
 * Shows a dialog with optional close and confirm buttons and lets the caller react through
 * OnConfirm or OnClose. Each show removes and then re-adds its own listeners, so reopening does
 * not stack handlers. Each press removes its own listener, closes the dialog and only then runs
 * the caller's action.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FTUEDialog : OverlayUIDialog
{
  public Button CloseButton;
  public Button ConfirmButton;

  public System.Action OnConfirm;
  public System.Action OnClose;

  public override void Construct()
  {
  }

  protected override void InternalShowDialog()
  {
    if (CloseButton)
    {
      CloseButton.onClick.RemoveListener(OnClosePressed);
      CloseButton.onClick.AddListener(OnClosePressed);
    }

    if (ConfirmButton)
    {
      ConfirmButton.onClick.RemoveListener(OnConfirmPressed);
      ConfirmButton.onClick.AddListener(OnConfirmPressed);
    }
  }

  public void OnClosePressed()
  {
    if (CloseButton)
    {
      CloseButton.onClick.RemoveListener(OnClosePressed);
    }

    UIDialogManager.CloseDialog(DialogKey);

    if (OnClose != null)
    {
      OnClose();
    }
  }

  public void OnConfirmPressed()
  {
    if (ConfirmButton)
    {
      ConfirmButton.onClick.RemoveListener(OnConfirmPressed);
    }

    UIDialogManager.CloseDialog(DialogKey);

    if (OnConfirm != null)
    {
      OnConfirm();
    }
  }
}
