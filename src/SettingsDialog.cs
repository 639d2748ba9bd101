/*
 * Runs the settings screen: player id, name and version labels, plus toggles for music, sound
 * effects, notifications and Facebook login. Construct finds every SettingsButton child and
 * initializes it; the public Init methods take a button GameObject, the same argument InitEvent
 * carries. Each toggle handler flips the setting in PlayerDataManager, reads the stored value
 * back, redraws the button, applies the change and logs it as on or off.
 */
using Mitosis;
using TMPro;
using UnityEngine;

public class SettingsDialog : OverlayUIDialog
{
	private SettingsButton[] _buttons;

	public TextMeshProUGUI userId;

	public TextMeshProUGUI fbId;

	public TextMeshProUGUI appVersion;

	private SettingsButton _faceBookButton;

	private const string SEQUENCE_STAT_NAME = "sequence_toggle";

	private const string MUSIC_STAT_NAME = "music_toggle";

	private const string SFX_STAT_NAME = "sfx_toggle";

	private const string NOTIF_STAT_NAME = "notifications_toggle";

	private const string VALUE_ON = "on";

	private const string VALUE_OFF = "off";

	public override void Construct()
	{
		// Inactive children are included so hidden buttons still get their sprites cached and
		// their InitEvent raised.
		_buttons = GetComponentsInChildren<SettingsButton>(includeInactive: true);
		foreach (SettingsButton settingsButton in _buttons)
		{
			settingsButton.Init();
			// Raised after Init so handlers can rely on the cached sprites when they call
			// SetEnabled.
			settingsButton.InitEvent.Invoke(settingsButton.gameObject);
		}
		if (userId != null)
		{
			string playerID = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().PlayerID;
			userId.text = $"User Id: {playerID}";
		}
		if (fbId != null)
		{
			string playerName = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().PlayerName;
			fbId.text = $"User Name: {playerName}";
		}
		if (appVersion != null)
		{
			int major = 0;
			int minor = 0;
			int build = 0;
			// Without a DataManager the version reads 0.0.0.
			if (BaseManager<DataManager>.Instance != null)
			{
				major = DataManager.CodeMajorVersion;
				minor = DataManager.CodeMinorVersion;
				build = DataManager.CodeBuildNumber;
			}
			appVersion.text = $"Version: {major}.{minor}.{build}";
		}
	}

	public void InitFacebookConnectButton(GameObject button)
	{
		button.SetActive(value: false);
	}

	public void InitFacebookButton(GameObject button)
	{
		button.SetActive(value: true);
		// Shows as disconnected when no FacebookManager exists.
		bool enabled = false;
		if (BaseManager<FacebookManager>.Instance != null)
		{
			enabled = (bool)BaseManager<FacebookManager>.Instance.IsLoggedIn;
		}
		button.GetComponent<SettingsButton>().SetButtonText("CONNECTED", "DISCONNECTED");
		button.GetComponent<SettingsButton>().SetEnabled(enabled);
	}

	public void InitNotificationsButton(GameObject button)
	{
		button.GetComponent<SettingsButton>().SetButtonText("NOTIFICATIONS ON", "NOTIFICATIONS OFF");
		// Notifications, music and sound effects start from the values stored in the base player
		// model.
		button.GetComponent<SettingsButton>().SetEnabled(BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().NotifsEnabled);
	}

	public void InitCinematicButton(GameObject button)
	{
		button.GetComponent<SettingsButton>().gameObject.SetActive(value: false);
	}

	public void InitMusicButton(GameObject button)
	{
		button.GetComponent<SettingsButton>().SetEnabled(BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().MusicEnabled);
	}

	public void InitSFXButton(GameObject button)
	{
		button.GetComponent<SettingsButton>().SetEnabled(BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().SFXEnabled);
	}

	public void OnCloseButtonPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		UIDialogManager.CloseDialog("SettingsDialog");
	}

	public void OnFacebookConnectPressed(GameObject button)
	{
	}

	public void OnFacebookButtonPressed(GameObject button)
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		if (!(BaseManager<FacebookManager>.Instance == null))
		{
			// Kept so that OnFacebookLogin, which runs later as the login or logout callback, can
			// redraw the same button.
			_faceBookButton = button.GetComponent<SettingsButton>();
			if ((bool)BaseManager<FacebookManager>.Instance.IsLoggedIn)
			{
				// Logout and login both call back into OnFacebookLogin, which sets the button from
				// its argument.
				BaseManager<FacebookManager>.Instance.LogOut(OnFacebookLogin);
			}
			else if (NetworkManager.InternetConnected.Value)
			{
				BaseManager<FacebookManager>.Instance.LogIn(OnFacebookLogin);
			}
			else
			{
				// Without an internet connection no login is attempted.
				UIDialogManager.ShowDialog("NoInternetDialog");
			}
		}
	}

	private void OnFacebookLogin(bool loggedIn)
	{
		if ((bool)_faceBookButton)
		{
			_faceBookButton.SetEnabled(loggedIn);
		}
		// Refreshes the id and name labels from the player model, as Construct does.
		if (userId != null)
		{
			string playerID = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().PlayerID;
			userId.text = $"User Id: {playerID}";
		}
		if (fbId != null)
		{
			string playerName = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().PlayerName;
			fbId.text = $"User Name: {playerName}";
		}
	}

	public void OnNotifButtonPressed(GameObject button)
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		// Toggles first and then reads the stored value back, so the button, the analytics and the
		// push setup all follow what was saved.
		BaseManager<PlayerDataManager>.Instance.ToggleNotifsEnabled();
		bool notifsEnabled = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().NotifsEnabled;
		button.GetComponent<SettingsButton>().SetEnabled(notifsEnabled);
		MiderelPlayerModel concretePlayerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		MiderelAnalyticsHelper.LogSettingsEvent(concretePlayerModel, "notifications_toggle", notifsEnabled ? "on" : "off");
		// Turning notifications on registers with the local provider, schedules the startup
		// notifications from global data and registers the player for push. Turning them off
		// cancels every local notification and unregisters the player.
		if (notifsEnabled)
		{
			IPushNotificationBridge localPushNotificationProvider = MitosisApp.Instance.localPushNotificationProvider;
			localPushNotificationProvider.RegisterForNotifications();
			PushNotificationScheduler.ScheduleStartupNotifications(concretePlayerModel, localPushNotificationProvider, GlobalGameDataManager.GlobalCommonData.PushNotificationsToSchedule);
			BaseManager<PushNotificationManager>.Instance.Register(concretePlayerModel);
			return;
		}
		IPushNotificationBridge pushProvider = MitosisApp.Instance.localPushNotificationProvider;
		pushProvider.CancelAllNotifications();
		BaseManager<PushNotificationManager>.Instance.Unregister(concretePlayerModel);
	}

	public void OnRateButtonPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		// Rating needs an internet connection; without one the no-internet dialog shows instead.
		if (NetworkManager.InternetConnected.Value)
		{
			UIDialogManager.ShowDialog("RateUsDialog");
		}
		else
		{
			UIDialogManager.ShowDialog("NoInternetDialog");
		}
	}

	public void OnSupportButtonPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		AnalyticsHelper.LogGenericEvent("settings", "support");
		UIDialogManager.ShowDialog("SupportEmailDialog");
	}

	public void OnChangeNamePressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		Debug.Log("ON CHANGE NAME PRESSED");
		UIDialogManager.ShowDialog("PlayerNameDialog", true);
	}

	public void OnMusicButtonPressed(GameObject button)
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		// Same pattern as notifications: toggle, read back and redraw, then set the Music category
		// volume to full or silent and log the change.
		BaseManager<PlayerDataManager>.Instance.ToggleMusicEnabled();
		bool musicEnabled = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().MusicEnabled;
		button.GetComponent<SettingsButton>().SetEnabled(musicEnabled);
		AudioController.SetCategoryVolume("Music", musicEnabled ? 1 : 0);
		MiderelPlayerModel concretePlayerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		MiderelAnalyticsHelper.LogSettingsEvent(concretePlayerModel, "music_toggle", musicEnabled ? "on" : "off");
	}

	public void OnSFXButtonPressed(GameObject button)
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		BaseManager<PlayerDataManager>.Instance.ToggleSFXEnabled();
		bool sFXEnabled = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().SFXEnabled;
		button.GetComponent<SettingsButton>().SetEnabled(sFXEnabled);
		AudioController.SetCategoryVolume("SFX", sFXEnabled ? 1 : 0);
		MiderelPlayerModel concretePlayerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		MiderelAnalyticsHelper.LogSettingsEvent(concretePlayerModel, "sfx_toggle", sFXEnabled ? "on" : "off");
	}
}
