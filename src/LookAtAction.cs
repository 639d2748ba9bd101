/*
 * Turns a character's CharacterLookAt toward a target object, or stops it, then completes
 * immediately.
 */
using Mitosis.DecoratorMetaGame;
using UnityEngine;

public class LookAtAction : BaseAction
{
    private GameObject _character;
    private GameObject _lookAt;

    public LookAtAction(DecoratorMetaSceneSequenceLookAtActionModel data)
    {
        _data = data;
        // Both objects are looked up when the action is built; the character must exist then,
        // since play calls GetComponentInChildren on it.
        _character = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.CharacterName);
        _lookAt = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.LookAtObjectName);
    }

    public override void Internal_PlayAction()
    {
        var lookatData = (_data as DecoratorMetaSceneSequenceLookAtActionModel);

        CharacterLookAt cla = _character.GetComponentInChildren<CharacterLookAt>();
        // A character without CharacterLookAt is left as is, but the action still completes.
        if(cla != null)
        {
            if(lookatData.LookAt)
            {
                cla.LookAt(_lookAt);
            }
            else
            {
                cla.StopLookAt();
            }
        }

        base.OnActionComplete();
    }
}
