/*
 * Loads and shows the dialog named in the model and completes when that dialog closes, or at once
 * if showing it returns no dialog.
 */
using Mitosis;
using Mitosis.DecoratorMetaGame;

public class UIDialogAction : BaseAction
{
    private OverlayUIDialog _dialog;

    public UIDialogAction(DecoratorMetaSceneSequenceUIDialogActionModel data)
    {
        _data = data;
    }

    public override void Internal_PlayAction()
    {
        DecoratorMetaSceneSequenceUIDialogActionModel dialogData = _data as DecoratorMetaSceneSequenceUIDialogActionModel;
        BaseManager<UIDialogManager>.Instance.LoadDialog(dialogData.DialogName);
        _dialog = UIDialogManager.ShowDialog(dialogData.DialogName);
        if (_dialog != null)
        {
            _dialog.OnDialogClosed += OnActionComplete;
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
            // Unsubscribing and clearing _dialog stop a later close from completing the action a
            // second time.
            _dialog.OnDialogClosed -= OnActionComplete;
            _dialog = null;
        }

        base.OnActionComplete();
    }
}
