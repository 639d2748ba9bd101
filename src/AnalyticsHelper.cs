/*
 * Builds analytics event payloads and hands them to NetworkManager.LogEvent, which buffers them
 * for delivery. PopulateGenericEventData stamps each payload with the platform name, the current
 * UTC time and the player ID. Install and session-start events also call virtual hooks on the
 * singleton instance; in this class those hooks are empty, so subclasses can add to them. Session
 * starts are throttled: one is recorded only when the player's last-logged timestamp is negative
 * or at least 1800 seconds old. Several methods read the current player from PlayerDataManager and
 * return without sending when it is null.
 */
using UnityEngine;
using Mitosis;

public class AnalyticsHelper : BaseManager<AnalyticsHelper>  
{
	/// <summary>
	/// Compared with seconds from GetUNIXTimestampNow in TryLogSessionStart; 1800 seconds is 30
	/// minutes.
	/// </summary>
	const double SECONDS_NEEDED_FOR_NEW_SESSION = 1800; // how long does the user need to be inactive for a session to expire


	#region Base Overrides

	protected override void CustomDispose()
	{

	}

	#endregion

	#region Install Events

	/// <summary>
	/// Unlike the other senders here, this one logs an error when there is no current player, and
	/// it adds device and app details on top of the generic fields.
	/// </summary>
	public static void LogInstallEvent()
	{
		BasePlayerModel currentUser = PlayerDataManager.BasePlayerModel;

		if (currentUser == null)
		{
			Log.Error(Log.ANALYTICS_CHANNEL, "Install - Failed to send! user was null!");
			return;
		}

		InstallEventPayload eventPayload = new InstallEventPayload();
		PopulateGenericEventData(eventPayload, currentUser);
		eventPayload.platform = GetPlatformStringForAnalytics();
		eventPayload.appVersion = Application.version;
		eventPayload.deviceId = SystemInfo.deviceUniqueIdentifier;
		eventPayload.deviceModel = SystemInfo.deviceModel;
		eventPayload.deviceOs = SystemInfo.operatingSystem;
		// The enum name is lower-cased, so SystemLanguage.English is sent as "english".
		eventPayload.language = Application.systemLanguage.ToString().ToLower();

		NetworkManager.LogEvent(eventPayload);

		// The method is static, so a manager instance may not exist. The buffered event above has
		// already been queued either way, and only the hook depends on the instance.
		if (BaseManager<AnalyticsHelper>.Instance != null)
		{
			BaseManager<AnalyticsHelper>.Instance.SF_LogInstallEvent();

		}

	}

	protected virtual void SF_LogInstallEvent()
	{
	}

	#endregion

	/// <summary>
	/// Returns fractional seconds since 1970-01-01, taken from UtcNow, so the value matches the
	/// Unix epoch.
	/// </summary>
	private static double GetUNIXTimestampNow()
	{
		return System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
	}

	#region Session Events

	public static void TryLogSessionStart(BasePlayerModel argPlayerModel, bool wasAnOfflineSession)
	{
		if (argPlayerModel == null)
		{
			Log.Error(Log.ANALYTICS_CHANNEL, "Session - Failed to send! user was null!");
			return;
		}

		bool allowLogSession = false;
		// A negative stored timestamp means no session has been logged yet, so the first call
		// always passes.
		if (argPlayerModel.LastSessionLoggedTimestamp < 0)
		{
			allowLogSession = true;
		}
		else
		{
			// Example: last logged at 1000 and now 2700 gives 1700, which is below 1800, so
			// nothing is logged. At 2800 the difference reaches 1800 and a session is logged.
			double currentTimestamp = GetUNIXTimestampNow();
			double difference = currentTimestamp - argPlayerModel.LastSessionLoggedTimestamp;

			if (difference >= SECONDS_NEEDED_FOR_NEW_SESSION)
			{
				allowLogSession = true;
			}
			else
			{
				allowLogSession = false;
			}
		}
			
		if (allowLogSession)
		{
			// The timestamp is stored even when no instance exists to receive the hook, so the
			// 30-minute window restarts in both cases.
			argPlayerModel.LastSessionLoggedTimestamp = GetUNIXTimestampNow();

			if (BaseManager<AnalyticsHelper>.Instance != null)
			{
				BaseManager<AnalyticsHelper>.Instance.LogSessionStart(argPlayerModel, wasAnOfflineSession);
			}
		}
	}

	protected virtual void LogSessionStart(BasePlayerModel argPlayerModel, bool wasAnOfflineSession)
	{

	}

	#endregion

	#region Generic Event Data

	/// <summary>
	/// A null payload is ignored. A null player leaves uid unset but still fills platform and ts.
	/// </summary>
	public static void PopulateGenericEventData(LogEventPayload argEventToPopulate, BasePlayerModel argPlayerModel)
	{
		if (argEventToPopulate != null)
		{
			argEventToPopulate.platform = AnalyticsHelper.GetPlatformStringForAnalytics();

			argEventToPopulate.ts = System.DateTime.UtcNow;
			
			if (argPlayerModel != null)
			{
				argEventToPopulate.uid = argPlayerModel.PlayerID;
			}
		}
	}

	public static string GetPlatformStringForAnalytics()
	{
		// TESTING NOTE: if you are running the Unity editor, the platform will come back as "OSXEditor" or "WindowsEditor" or StandaloneOSXUniversal or IPhonePlayer!
		// To test on device make sure the editor goes to build, not just play

		string platform = Application.platform.ToString().ToLower();

		// Example: IPhonePlayer becomes "iphoneplayer" and then "ios". Other platform names, such
		// as "android", pass through lower-cased.
		platform = platform.Replace("iphoneplayer", "ios");

		return platform;
	}

	#endregion

	#region Misc Events

	/// <summary>
	/// argPlayerModel may be null here. The event is then sent without a uid.
	/// </summary>
	public static void LogSettingsEvent(BasePlayerModel argPlayerModel, string minorName, string value)
	{
		MiscEventPayload outgoingEvent = new MiscEventPayload();
		PopulateGenericEventData(outgoingEvent, argPlayerModel);

		outgoingEvent.nameMajor = "settings";
		outgoingEvent.nameMinor = minorName;
		outgoingEvent.payloadName = "state";
		outgoingEvent.payloadValue = value;
		NetworkManager.LogEvent(outgoingEvent);
	}

	public static void LogNameEntryEvent(BasePlayerModel argPlayerModel, bool changed)
	{
		MiscEventPayload outgoingEvent = new MiscEventPayload();
		PopulateGenericEventData(outgoingEvent, argPlayerModel);

		outgoingEvent.nameMajor = "settings";
		outgoingEvent.nameMinor = "player_name";
		outgoingEvent.payloadName = (changed) ? "name_changed" : "name_set";
		// Requires a non-null player, since PlayerName is read directly.
		outgoingEvent.payloadValue = argPlayerModel.PlayerName;
		NetworkManager.LogEvent(outgoingEvent);
	}

	#endregion

	#region Facebook Events

	/// <summary>
	/// Sends two payloads. One goes through NetworkManager's buffered stream. The other goes
	/// straight to SignalFoxManager's Login_v2 endpoint and carries no uid or ts from
	/// PopulateGenericEventData.
	/// </summary>
	public static void LogFacebookInstallEvent(string fbid, string fullname, string email, string gender, int numFriends)
	{
		BasePlayerModel currentUser = PlayerDataManager.BasePlayerModel;

		if (currentUser == null)
		{
			return;
		}

		FacebookEventPayload eventPayload = new FacebookEventPayload();
		PopulateGenericEventData(eventPayload, currentUser);

		// only the first and last name can be gleamed from the facebook name field (can have 3 items or fewer)
		string firstName = string.Empty;
		string lastName = string.Empty;
		if (!string.IsNullOrEmpty(fullname))
		{
			// Only the first two space-separated pieces are used. "Ana Maria Silva" gives first
			// "Ana" and last "Maria". "Ana  Silva" with a double space gives an empty last name,
			// because Split yields an empty middle entry.
			string[] nameComponents = fullname.Split(' ');
			if (nameComponents.Length > 0)
			{
				firstName = nameComponents[0];
			}

			if (nameComponents.Length > 1)
			{
				lastName = nameComponents[1];
			}
		}

		eventPayload.fbid = fbid;
		eventPayload.firstName = firstName;
		eventPayload.lastName= lastName;
		eventPayload.email = email;
		eventPayload.gender = gender;
		eventPayload.numFriends = numFriends;

		NetworkManager.LogEvent(eventPayload);

		SFFacebookEventPayload sfEventPayload = new SFFacebookEventPayload();
		sfEventPayload.fbid = fbid;
		sfEventPayload.firstName = firstName;
		sfEventPayload.lastName= lastName;
		sfEventPayload.email = email;
		sfEventPayload.gender = gender;
		sfEventPayload.numFriends = numFriends;
		sfEventPayload.appVersion = Application.version;
		sfEventPayload.trigger = string.Empty;

		SignalFoxManager.Instance.LogEvent(sfEventPayload, SignalFoxManager.Endpoint.Login_v2);

	}

	#endregion

	#region Generic

	/// <summary>
	/// This overload leaves payloadName and payloadValue unset on the outgoing event.
	/// </summary>
	public static void LogGenericEvent(string majorName, string minorName)
	{
		BasePlayerModel currentUser = PlayerDataManager.BasePlayerModel;

		if (currentUser == null)
		{
			return;
		}

		MiscEventPayload eventPayload = new MiscEventPayload();
		PopulateGenericEventData(eventPayload, currentUser);

		eventPayload.nameMajor = majorName;
		eventPayload.nameMinor = minorName;

		NetworkManager.LogEvent(eventPayload);
	}
	/// <summary>
	/// Uses "error" as the major name and the code as the minor name. Like the overload it calls,
	/// it sends nothing when there is no current player.
	/// </summary>
	public static void LogGenericErrorCode(string errorCode)
	{
		LogGenericEvent("error", errorCode);
	}
	public static void LogGenericEvent(string majorName, string minorName, string payloadName, string payloadValue)
	{
		BasePlayerModel currentUser = PlayerDataManager.BasePlayerModel;

		if (currentUser == null)
		{
			return;
		}

		MiscEventPayload eventPayload = new MiscEventPayload();
		PopulateGenericEventData(eventPayload, currentUser);

		eventPayload.nameMajor = majorName;
		eventPayload.nameMinor = minorName;
		eventPayload.payloadName = payloadName;
		eventPayload.payloadValue = payloadValue;

		Debug.Log($"MISC EVENT FIRED: {majorName} {minorName} {payloadName} {payloadValue}");

		NetworkManager.LogEvent(eventPayload);

	}
	#endregion

	#region Content

	/// <summary>
	/// The payload is created before the player check, so it is discarded unsent when there is no
	/// current player.
	/// </summary>
	public static void LogBundleDownload(int serverBundleUID)
	{
		BundleDownloadedEventPayload eventPayload = new BundleDownloadedEventPayload();
		BasePlayerModel currentUser = PlayerDataManager.BasePlayerModel;
		if (currentUser == null)
		{
			return;
		}

		PopulateGenericEventData(eventPayload, currentUser);

		eventPayload.appVersion = UnityEngine.Application.version;
		eventPayload.manifestId = serverBundleUID;

		NetworkManager.LogEvent(eventPayload);
	}	

	#endregion
}
