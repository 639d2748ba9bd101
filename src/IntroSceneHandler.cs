/*
 * Runs the intro screen. Start hooks the play button, shows the Facebook connect button only when
 * the user is not logged in, and starts the intro and ambient loops. Pressing play fires the intro
 * funnel event, swaps the audio, unhooks both buttons, and after PlayButtonAudioDelayTime calls
 * AdvanceIntoMeta, which invokes OnPlayAction. A Facebook login shows a connecting dialog and
 * disables both buttons until OnFacebookLogin runs. OnLoadComplete, called from outside, triggers
 * the Show animations.
 */
using UnityEngine;
using UnityEngine.UI;
using Mitosis;

public class IntroSceneHandler : MonoBehaviour
{
    /// <summary>
    /// Trigger names are hashed once and reused by every SetTrigger call.
    /// </summary>
    private static int TRIGGER_SHOW = Animator.StringToHash("Show");
    private static int TRIGGER_HIDE = Animator.StringToHash("Hide");

    public const string AUDIO_KEY_MIDEREL_INTRO_LOOP = "MiderelIntroLoop";
    public const string AUDIO_KEY_META_AMBIENT = "MiderelAmbience";
    public const string AUDIO_KEY_PLAY = "Play";

    public Button PlayButton;
    public Button FBConnectButton;

    public Animator _playAnimator;
    public Animator _facebookAnimator;

    public System.Action OnPlayAction;
    public float PlayButtonAudioDelayTime = 0.33f;

    void Start()
    {
        this.PlayButton.onClick.AddListener(OnClick);

        // Without a FacebookManager, the connect button keeps its scene state and gets no
        // listener.
        if(BaseManager<FacebookManager>.Instance != null)
        {
            bool loggedIn = (bool)BaseManager<FacebookManager>.Instance.IsLoggedIn;
            this.FBConnectButton.gameObject.SetActive(!loggedIn);
            if(!loggedIn)
            {
                this.FBConnectButton.onClick.AddListener(OnFacebookClick);
            }
        }

        AudioController.Play(IntroSceneHandler.AUDIO_KEY_MIDEREL_INTRO_LOOP);
        AudioController.Play(IntroSceneHandler.AUDIO_KEY_META_AMBIENT);
    }

    public void OnClick()
    {
        FunnelAnalyticsManager.FireFunnelEvent(
          FunnelAnalyticsManager.FUNNEL_EVENT_INTRO_CLICK,
          FunnelAnalyticsManager.FUNNEL_PAYLOAD_NAME_OBJECT_CLICKED,
          FunnelAnalyticsManager.FUNNEL_PAYLOAD_VALUE_PLAY_BUTTON);

        AudioController.Stop(IntroSceneHandler.AUDIO_KEY_META_AMBIENT);
        AudioController.Stop(IntroSceneHandler.AUDIO_KEY_MIDEREL_INTRO_LOOP);
        AudioController.Play(IntroSceneHandler.AUDIO_KEY_PLAY);

        // Unhooked so further taps during the delay cannot schedule more advances or repeat the
        // audio swap.
        PlayButton.onClick.RemoveListener(OnClick);

        if(BaseManager<FacebookManager>.Instance != null)
        {
            // Removed only when the manager exists, matching Start, which adds this listener only
            // in that case.
            FBConnectButton.onClick.RemoveListener(OnFacebookClick);
        }

        // The advance waits PlayButtonAudioDelayTime seconds (0.33 by default), so the Play sound
        // starts before OnPlayAction runs.
        Updater.ExecuteDelayed(this.AdvanceIntoMeta, this.PlayButtonAudioDelayTime);
    }

    public void OnFacebookClick()
    {
        if (BaseManager<FacebookManager>.Instance != null)
        {
            // LogIn reports back through OnFacebookLogin, which closes the connecting dialog and
            // restores the buttons disabled below.
            BaseManager<FacebookManager>.Instance.LogIn(OnFacebookLogin);
            UIDialogManager.ShowDialog("ConnectingDialog");

            // disable buttons while we are logging in:
            this.PlayButton.enabled = false;
            this.FBConnectButton.enabled = false;
        }
    }

    public void OnFacebookLogin(bool loggedIn)
    {
        UIDialogManager.CloseDialog("ConnectingDialog");

        // The connected dialog appears only on a successful login for a player who has not yet
        // collected the connect reward.
        if (PlayerDataManager.BasePlayerModel != null && loggedIn && !PlayerDataManager.BasePlayerModel.HasCollectedFBConnectReward)
        {
            UIDialogManager.ShowDialog("ConnectedToFacebookDialog");
        }

        if (loggedIn && this._facebookAnimator != null)
        {
            this._facebookAnimator.SetTrigger(IntroSceneHandler.TRIGGER_HIDE);
        }

        // Hidden after success, shown again after failure so the user can retry.
        this.FBConnectButton.gameObject.SetActive(!loggedIn);

        // re-enable buttons since we are done logging in:
        this.PlayButton.enabled = true;
        this.FBConnectButton.enabled = true;
    }

    /// <summary>
    /// The Facebook Show trigger fires only when a manager exists and the user is not logged in;
    /// the play animator is triggered whenever it is assigned.
    /// </summary>
    public void OnLoadComplete()
    {
        if(this._playAnimator != null)
        {
            this._playAnimator.SetTrigger(IntroSceneHandler.TRIGGER_SHOW);
        }

        if(BaseManager<FacebookManager>.Instance != null)
        {
            bool loggedIn = (bool)BaseManager<FacebookManager>.Instance.IsLoggedIn;
            if(!loggedIn && this._facebookAnimator != null)
            {
                this._facebookAnimator.SetTrigger(IntroSceneHandler.TRIGGER_SHOW);
            }
        }
    }

    public void AdvanceIntoMeta()
    {
        if (OnPlayAction != null)
        {
            OnPlayAction();
        }
    }
}
