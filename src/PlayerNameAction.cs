/*
 * Shows the player-name dialog with its close button hidden and completes when the dialog reports
 * closing, or at once if no dialog is shown.
 */
using Mitosis.DecoratorMetaGame;

public class PlayerNameAction : BaseAction
{
    private PlayerNameDialog _dialog;

    public PlayerNameAction(DecoratorMetaSceneSequencePlayerNameActionModel data)
    {
        _data = data;
    }

    public override void Internal_PlayAction()
    {
        _dialog = UIDialogManager.ShowDialog("PlayerNameDialog", false) as PlayerNameDialog;
        if(_dialog != null)
        {
            _dialog.OnDialogClosed += OnActionComplete;
            _dialog.HideCloseButton();
        }
        else
        {
            OnActionComplete();
        }
    }

    public override void OnActionComplete()
    {
        if (_dialog != null)
        {
            // Unsubscribing and clearing _dialog stops a later close event from completing the
            // action again and makes any repeat call skip this block.
            _dialog.OnDialogClosed -= OnActionComplete;
            _dialog = null;
        }
        
        base.OnActionComplete();
    }
}
