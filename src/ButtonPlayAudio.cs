/*
 * Plays the assigned clip once on the shared AudioController's global audio.
 */
using UnityEngine;

public class ButtonPlayAudio : MonoBehaviour 
{
    public AudioClip audioAsset;

    public void PlayAudio()
    {
        SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(audioAsset, false);
    }
}
