/*
 * Shows a speech bubble object from the scene factory with the model's text and completes without
 * waiting for the player.
 */
using Mitosis.DecoratorMetaGame;
using UnityEngine;

public class DialogBubbleAction : BaseAction
{
    private GameObject _bubble;

    public DialogBubbleAction(DecoratorMetaSceneSequenceDialogBubbleActionModel data)
    {
        _data = data;
        // The bubble is looked up when the action is built, not when it plays.
        _bubble = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey);
    }

    public override void Internal_PlayAction()
    {
        GetToggle().SetValue(false);
        // A found bubble shows the action's text; the action completes either way.
        if (_bubble != null)
        {
            _bubble.SetActive(true);
            // The bubble is activated first because GetComponentInChildren skips inactive objects
            // by default.
            TMPro.TMP_Text label = _bubble.GetComponentInChildren<TMPro.TMP_Text>();
            if (label != null)
            {
                label.text = (_data as DecoratorMetaSceneSequenceDialogBubbleActionModel).TextInfo;
            }
        }
        OnActionComplete();

    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }
}
