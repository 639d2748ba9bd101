/*
 * Describes the cake promotion. Play opens the level entry dialog for the player's active board in
 * meta context, and the dialog closes itself once the weekend promotion ends.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavinix;
using Mitosis;

public class PromoCakeInformationDialog : OverlayUIDialog
{
    #region UI Methods

    //--------------------------------------------------------------------------
    public void OnPlayPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        IBoardDataProvider boardDataProvider = PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();
        // Turns the active board's GUID into the level index the level entry dialog expects.
        int levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(boardDataProvider.CurrentActiveBoardGUID);

        UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", new object[] { levelIndex, LevelEntryDialogView.Context.Meta, null });
        UIDialogManager.CloseDialog(DialogKey);
    }

    //--------------------------------------------------------------------------
    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog(DialogKey);
    }
    #endregion

    //--------------------------------------------------------------------------
    public void Update()
    {
        // Polled each frame; after requesting the close it disables itself so the close is not
        // requested again. With no promo manager instance the dialog stays open.
        if (BaseManager<WeekendPromoManager>.Instance != null && !BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive())
        {
            UIDialogManager.CloseDialog(DialogKey);
            enabled = false;
        }
    }
}
