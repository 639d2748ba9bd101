/*
 * Overlay dialog with two optional buttons: one closes it, the other closes it and opens the level
 * entry dialog for the player's active board. Listeners are added when the dialog is shown and
 * removed when it is closed, so a show followed by a close leaves no listener behind.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloseOrPlayDialog : OverlayUIDialog
{
    public Button ConfirmButton;
    public Button CloseButton;

    protected override void InternalShowDialog()
    {
        if (ConfirmButton)
        {
            ConfirmButton.onClick.AddListener(OnConfirmDialog);
        }

        if (CloseButton)
        {
            CloseButton.onClick.AddListener(OnQuitPressed);
        }
    }

    protected override void InternalCloseDialog()
    {
        if (ConfirmButton)
        {
            ConfirmButton.onClick.RemoveListener(OnConfirmDialog);
        }

        if (CloseButton)
        {
            CloseButton.onClick.RemoveListener(OnQuitPressed);
        }
    }

    private void OnConfirmDialog()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        UIDialogManager.CloseDialog(DialogKey);

        IBoardDataProvider boardProvider = Mitosis.PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();

        // The board index is looked up by the active board GUID and passed with the Meta context
        // as the level entry dialog's construction data.
        int playSceneIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(boardProvider.CurrentActiveBoardGUID);

        UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", new object[] { playSceneIndex,LevelEntryDialogView.Context.Meta });

    }

    void OnQuitPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog(DialogKey);
    }
}
