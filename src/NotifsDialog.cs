/*
 * Asks the player to turn on notifications. Listeners are added when shown: close and cancel both
 * decline, and enable accepts. Declining plays a sound, sets NotifsEnabled false and marks the
 * player as having declined. Accepting registers with the local push provider if needed, enables
 * notifications, schedules the startup notifications and registers the player with the push
 * manager. Both paths then close the dialog by name.
 */
using UnityEngine;
using UnityEngine.UI;
using Mitosis;

public class NotifsDialog : OverlayUIDialog
{
    public Button _closeButton;
    public Button _enableButton;
    public Button _cancelButton;

    public override void Construct()
    {
    }
    protected override void InternalShowDialog()
    {
        if (_closeButton)
        {
            _closeButton.onClick.AddListener(OnClosePressed);
        }
        if (_enableButton)
        {
            _enableButton.onClick.AddListener(OnEnablePressed);
        }
        if (_cancelButton)
        {
            _cancelButton.onClick.AddListener(OnClosePressed);
        }
    }

    /// <summary>
    /// Shared by the close and cancel buttons. It writes both flags on the base player model before
    /// closing.
    /// </summary>
    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        PlayerDataManager.BasePlayerModel.NotifsEnabled = false;
        PlayerDataManager.BasePlayerModel.HasDeclinedNotifications = true;
        if (_closeButton)
        {
            _closeButton.onClick.RemoveListener(OnClosePressed);
        }
        UIDialogManager.CloseDialog("NotifsDialog");
    }

    /// <summary>
    /// Drops the close listener first, then does the provider and scheduling steps before closing.
    /// </summary>
    public void OnEnablePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        if (_closeButton)
        {
            _closeButton.onClick.RemoveListener(OnClosePressed);
        }
        IPushNotificationBridge pNotifProvider = MitosisApp.Instance.localPushNotificationProvider;
        // Registration with the provider is requested only when it is not yet registered, so
        // repeat presses do not ask again.
        if (!pNotifProvider.HasRegisteredForNotifications())
        {
            pNotifProvider.RegisterForNotifications();
        }
        PlayerDataManager.BasePlayerModel.NotifsEnabled = true;
        PushNotificationScheduler.ScheduleStartupNotifications(PlayerDataManager.Instance.GetBasePlayerModel(),
             pNotifProvider,
             GlobalGameDataManager.GlobalCommonData.PushNotificationsToSchedule);
        PushNotificationManager.Instance.Register(PlayerDataManager.Instance.GetBasePlayerModel());
        UIDialogManager.CloseDialog("NotifsDialog");
    }
}
