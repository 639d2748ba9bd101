using Mitosis.DecoratorMetaGame;
using UnityEngine;

public class DialogBubbleAction : BaseAction
{
    private GameObject _bubble;

    public DialogBubbleAction(DecoratorMetaSceneSequenceDialogBubbleActionModel data)
    {
        _data = data;
        _bubble = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey);
    }

    public override void Internal_PlayAction()
    {
        GetToggle().SetValue(false);
        // The action completes only when no bubble asset was found; otherwise it stays pending
        // until something else completes it.
        if (_bubble == null)
        {
            OnActionComplete();
        }

    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }
}
