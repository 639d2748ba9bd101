/*
 * Plays the audio item found on a factory-supplied object under the SFX category. When the action
 * is blocking it completes after the clip's remaining time; otherwise it completes at once. When
 * there is no object, completion runs on the next frame instead. Completion calls RemoveAudioItem
 * on the object's BundledAudioItem.
 */
using UnityEngine;
using Mitosis;
using Mitosis.DecoratorMetaGame;

public class SFXAction : BaseAction
{
    public const string SFX_PREFIX = "SFX_";
    public const string MUSIC_PREFIX = "MUSIC_";
    
    private GameObject _sfxObject;

    public SFXAction(DecoratorMetaSceneSequenceSFXActionModel data)
    {
        _data = data;
        _sfxObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey);
    }

    public override void Internal_PlayAction()
    {
        GetToggle().SetValue(false);

        if (_sfxObject == null)
        {
            // Completion is deferred to the next frame rather than run inside this call.
            Updater.ExecuteNextFrame(OnActionComplete);
            return;
        }

        BundledAudioItem audioItem = _sfxObject.GetComponent<BundledAudioItem>();
        audioItem.CategoryName = "SFX";
        audioItem.AddToCategory();
        AudioObject audioObject = AudioController.Play(audioItem.AudioItem.Name);
        // When Play returns no AudioObject there is no length to wait on, so even a blocking
        // action completes immediately.
        if (_data.isBlocking && audioObject != null)
        {
            Updater.ExecuteDelayed(OnActionComplete, audioObject.timeUntilEnd);
        }
        else
        {
            OnActionComplete();
        }
    }

    public override void OnActionComplete()
    {
        if(_sfxObject != null)
        {
            BundledAudioItem audioItem = _sfxObject.GetComponent<BundledAudioItem>();
            if(audioItem != null)
            {
                audioItem.RemoveAudioItem();
            }
        }
        base.OnActionComplete();
    }
}
