/// <summary>
/// Handles two buttons, each playing its own sound first: play finds the index of the player's
/// current active board, opens the level entry dialog in meta context with that index, then closes
/// itself; close just closes.
/// </summary>
public class CrystalsDialog : OverlayUIDialog
{
  public void OnPlayPressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

    var dataManager = Mitosis.PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();
    var boardIndex  = GlobalGameDataManager.M3GlobalData.FindBoardIndex(dataManager.CurrentActiveBoardGUID);

    UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog",
      new object[] {boardIndex, LevelEntryDialogView.Context.Meta, null});

    UIDialogManager.CloseDialog(DialogKey);
  }

  public void OnClosePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
    UIDialogManager.CloseDialog(DialogKey);
  }
}
