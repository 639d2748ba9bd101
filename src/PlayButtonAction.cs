/*
 * Handles the meta play button by playing a confirm sound and firing a funnel event. It then
 * chooses between two paths: a Watch2Earn ad dialog that is given ShowLevelEntryDialog as its
 * callback, or the level entry dialog at once. The ad path is taken only when the FTUE step dialog
 * is not showing and the ads manager allows a popup ad for this placement.
 */
using Quavinix;
using Mitosis;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayButtonAction : MonoBehaviour
{
    public void OnPlayPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        FunnelAnalyticsManager.FireFunnelEvent("02100_meta_play_button_click");

        var adsManager = BaseManager<AdsManager>.Instance;
        if (!UIDialogManager.IsDialogShowing("FTUEStepDialog") && adsManager.CanShowPopupAd("meta_play_button_pressed"))
        {
            System.Action callback = ShowLevelEntryDialog;

            UIDialogManager.ShowDialog("Watch2EarnDialog", new object[] { "meta_play_button_pressed", null, callback, false });
        }
        else
        {
            ShowLevelEntryDialog();
        }
    }

    /// <summary>
    /// The dialog opens on the index of the player's current active board, found by its GUID, in
    /// the meta context.
    /// </summary>
    private void ShowLevelEntryDialog()
    {
        IBoardDataProvider boardDataProvider = PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();
        int activeBoardIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(boardDataProvider.CurrentActiveBoardGUID);

        UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", new object[] { activeBoardIndex, LevelEntryDialogView.Context.Meta, null });
    }
}
