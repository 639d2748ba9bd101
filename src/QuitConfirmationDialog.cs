/*
 * Asks the player to confirm leaving a match-three level and runs a quit callback supplied at
 * construction. When the weekend promotion is active and the level was not beaten before, it also
 * shows the promo cake dialog on open. In that case cancelling declines the pending loss, and
 * quitting defers to that dialog's ConfirmLoss.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Quavinix;
using Mitosis;
using Mitosis.MatchThreeGame;

public class QuitConfirmationDialog : OverlayUIDialog
{
    public Button       ConfirmButton   = null;

    public Button       QuitButton      = null;
    public Button       CloseButton     = null;

    Action              _confirmQuit    = null;

    //--------------------------------------------------------------------------
    public override void Construct(object[] data)
    {
        // An as-cast, so data that is not an Action leaves the callback null, and quitting then
        // only closes the dialog.
        _confirmQuit = data[0] as Action;
    }

    //--------------------------------------------------------------------------
    protected override void InternalShowDialog()
    {
        if(ConfirmButton)
        {
            ConfirmButton.onClick.AddListener(OnQuitPressed);
        }

        if(QuitButton)
        {
            // Both QuitButton and CloseButton are wired to cancel, not to quit; only ConfirmButton
            // quits.
            QuitButton.onClick.AddListener(OnCloseDialog);
        }

        if(CloseButton)
        {
            CloseButton.onClick.AddListener(OnCloseDialog);
        }

        // Adding this here in case you can quit the game via the pause menu.
        if (BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive() && !Match3Player.Instance.State.PreviouslyBeaten)
        {
            // Registers the loss as pending and shows the promo dialog next to this one;
            // cancelling later declines the loss.
            BaseManager<WeekendPromoManager>.Instance.RegisterPendingLoss();
            UIDialogManager.ShowDialog("WeekendPromoCakeDialog", new object[] { true });
        }
    }

    //--------------------------------------------------------------------------
    protected override void InternalCloseDialog()
    {
        if (_confirmQuit != null)
        {
            // Because the callback is cleared on close, ConfirmQuit has to invoke it before
            // closing.
            _confirmQuit = null;
        }

        if (ConfirmButton)
        {
            ConfirmButton.onClick.RemoveListener(OnQuitPressed);
        }

        if (QuitButton)
        {
            QuitButton.onClick.RemoveListener(OnCloseDialog);
        }

        if (CloseButton)
        {
            CloseButton.onClick.RemoveListener(OnCloseDialog);
        }
    }

    //--------------------------------------------------------------------------
    private void OnCloseDialog()
    {
        if (BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive() && !Match3Player.Instance.State.PreviouslyBeaten)
        {
            BaseManager<WeekendPromoManager>.Instance.DeclineLoss();
            UIDialogManager.CloseDialog("WeekendPromoCakeDialog");
        }

        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog(DialogKey);
    }

    //--------------------------------------------------------------------------
    private void OnQuitPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        
        // A small message before the you quit to announce we win the weekend promo its a free button gotcha.
        if (BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive() && !Match3Player.Instance.State.PreviouslyBeaten)
        {
            // Looks up the promo dialog opened on show and passes ConfirmQuit to its ConfirmLoss,
            // leaving the quit to that dialog.
            WeekendPromoCakeDialog dialog = UIDialogManager.GetLoadedDialog<WeekendPromoCakeDialog>("WeekendPromoCakeDialog");
            dialog.ConfirmLoss(ConfirmQuit);
        }
        else
        {
            ConfirmQuit();
        }
        
    }

    private void ConfirmQuit()
    {
        // Actually Quit
        if (_confirmQuit != null)
        {
            // Runs before CloseDialog, because closing clears _confirmQuit.
            _confirmQuit();
        }

        UIDialogManager.CloseDialog(DialogKey);
    }
}
