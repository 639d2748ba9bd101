/*
 * Central network singleton. It sends REST requests as RESTTask objects with API-key, content-type
 * and bearer headers, tracks connection, user and session state in static toggles, and owns the
 * EventSender that buffers analytics events. CustomInitialize registers raw-data handlers, creates
 * the sender and loads endpoints from the app config. It also starts two cyclic actions: a session
 * refresh every 1740 seconds and an offline reconnect check every 2.5 seconds. Server error
 * payloads drive state changes: an expired token clears the session, an invalid token resets
 * credentials, and a deprecated API key forces an update dialog. RequestSession, CreateUser and
 * UpdateUser are empty virtuals in this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

//for request
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

using Newtonsoft.Json;


#region Responses
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
#endregion

namespace Mitosis
{
	public class NetworkManager : BaseManager<NetworkManager>
	{
        #region Types

		public enum APITokenType
		{
			No_Token_Required,
			User_Token,
			Session_Token,
		}

		public enum SessionType
		{
			None,
			Online,
			Offline,
		}

		#endregion

		#region Constants
		/// <summary>
		/// Used here only to backdate LastExpiredSessionRefreshTimestamp.
		/// </summary>
		private const float SESSION_EXPIRATION_TIMER_SECONDS = 1800; //30 Minutes
        /// <summary>
        /// The refresh interval of 1740 s is 60 s shorter than the 1800 s expiration figure, so
        /// each refresh comes due before that span ends.
        /// </summary>
        private const float SESSION_REFRESH_TIMER_SECONDS = 1740; //29 Minutes

		#endregion

		#region Fields

		/// <summary>
		/// The API key header always goes out; the Authorization header is added per request by
		/// UpdateAPIAuthToken.
		/// </summary>
		private static string _apiKeyName = "X-API-KEY";
		private static string _authTokenKeyName = "Authorization";
		private static string _bearerString = "Bearer ";

		private static string _contentTypeKey = "Content-Type";
		private static string _contentType = "application/json";

		/// <summary>
		/// Set once a deprecated-key error arrives and never cleared in this class.
		/// </summary>
		public bool DeprecatedAPI;

        #endregion

        #region Toggles

		public static BoolToggle InternetConnected = new BoolToggle(false);
		public static BoolToggle ValidUser = new BoolToggle(false);
		public static BoolToggle SessionValid = new BoolToggle(false);

		/// <summary>
		/// Combines connectivity and session validity into one toggle.
		/// </summary>
		public static AndToggle Online = new AndToggle(InternetConnected, SessionValid);

        #endregion

		#region Constants

		/// <summary>
		/// Codes are matched with Contains, and the expired code is tested before the invalid one.
		/// </summary>
		private const string INVALID_TOKEN_CODE = "INVALID_TOKEN";
		private const string EXPIRED_TOKEN_CODE = "EXPIRED_TOKEN";
		private const string DEPRECATED_API_CODE ="DEPRECATED_API_KEY";

		#endregion

        #region Sessions

		/// <summary>
		/// Serves both as the period of CheckAndReattemptSession and as the period of the
		/// reconnection cycle.
		/// </summary>
		private float ReconnectDelaySeconds = 2.5f;
		[HideInInspector]
		public static SessionType Session = SessionType.None;

		#endregion

		#region Cyclical Updates

		private Mitosis.UpdateableAction _reconnectAction;

		[HideInInspector]
		public static NetworkEndpointsModel NetworkEndpoints;
		private Mitosis.UpdateableAction SessionRefreshCyclicAction = null;
		private Mitosis.UpdateableAction SessionReattemptCyclicAction = null;


		#endregion

		#region Authentication

		/// <summary>
		/// While this is empty, CreateRestTask refuses Session_Token requests and marks the session
		/// invalid.
		/// </summary>
		private string SessionToken = string.Empty;

		/// <summary>
		/// Starts 1800 s in the past so the first expired-token error passes the 10-second guard at
		/// once.
		/// </summary>
		private DateTime LastExpiredSessionRefreshTimestamp = DateTime.UtcNow - TimeSpan.FromSeconds(SESSION_EXPIRATION_TIMER_SECONDS);

		#endregion

		#region Continuous Logging and Event Sending

		private EventSender _eventSender;
        public ServerTimeEstimator ServerTimeEstimator;

        #endregion

		#region Base Overrides

		/// <summary>
		/// Instance must already exist; all setup happens in the overridable CustomInitialize.
		/// </summary>
		public static void Initialize()
		{
			Instance.CustomInitialize();
		}

		protected virtual void CustomInitialize()
		{
			DataManager.RegisterRawDataHandler("facebook", FacebookPayloadHandler);

			_eventSender = new EventSender();
			_eventSender.Initialize();

            ServerTimeEstimator = new ServerTimeEstimator();

			NetworkEndpoints = new NetworkEndpointsModel();
			NetworkEndpoints.EndpointMap = DataManager.AppConfigModel.DefaultEndpointMapping;

			RegisterPayloadHandlers();

			// Both actions run until removed; their handles are kept in fields.
			SessionRefreshCyclicAction = Updater.ExecuteCyclicUntilRemoved(RefreshSessionToken, SESSION_REFRESH_TIMER_SECONDS);
			SessionReattemptCyclicAction = Updater.ExecuteCyclicUntilRemoved(CheckAndReattemptSession, ReconnectDelaySeconds);

			// cache ad id for later, calls after REST/login endpoints will have this value available
			Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) =>
			{
				Debug.Log("advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
				cachedAdvertisingId = advertisingId;
			});
		}

		protected virtual void RegisterPayloadHandlers()
		{
			DataManager.RegisterRawDataHandler("error", ErrorPayloadHandler);
		}

		/// <summary>
		/// The auth header is not included here. CreateRestTask adds it afterwards through
		/// UpdateAPIAuthToken.
		/// </summary>
		List<RESTRequestHeader> BuildBaseRequestHeader()
		{
			return new List<RESTRequestHeader>()
			{
				new RESTRequestHeader(_apiKeyName, DataManager.AuthorizationToken),
				new RESTRequestHeader(_contentTypeKey, _contentType)
			};
		}

		void FacebookPayloadHandler(IResponseData payload)
		{
		}

		/// <summary>
		/// Disposing the event sender trims and writes its pending back buffer to disk.
		/// </summary>
		protected override void CustomDispose()
		{
			if (_eventSender != null)
			{
				_eventSender.Dispose();
			}
		}

		/// <summary>
		/// pauseStatus is ignored, so a flush is attempted both when the app is paused and when it
		/// resumes.
		/// </summary>
		private void OnApplicationPause(bool pauseStatus)
		{
			if (_eventSender != null)
			{
				_eventSender.PostLogEventStream();
			}
		}

        #endregion

		#region Connection Validation

		private void TestInternetConnection()
		{
            EstablishConnection(OnConnectionEstablished);
		}

		/// <summary>
		/// Hits the status endpoint without a token, so it works before any login or session.
		/// </summary>
		public void EstablishConnection(Action<ITask> onComplete, int retryAttempts = 0)
		{
			NetworkManager.GET<GenericResponse>(NetworkManager.NetworkEndpoints.Status(), APITokenType.No_Token_Required, retryAttempts, onComplete: onComplete);
		}

        public virtual void CreateUser(int argNumReattempts, Action<ITask> onComplete)
        {
            
        }

        public virtual void UpdateUser(Action<ITask> onComplete)
        {
            
        }

        public virtual void SendErrorLog(string logString)
        {
            // The raw string is posted to the events endpoint with no retries and no callback.
            POST<GenericResponse>(NetworkEndpoints.Events(), APITokenType.Session_Token, logString, 0);
        }

		

        #endregion

		#region Session Logic

		public virtual void RequestSession(int argNumReattempts, Action<ITask> onComplete)
		{
            
		}

		/// <summary>
		/// Acts only for a valid user in an offline session without a connection. The callback
		/// re-checks InternetConnected because another response may already have set it.
		/// </summary>
		public void CheckAndReattemptSession()
		{
            if (ValidUser && Session == SessionType.Offline && !InternetConnected)
            {
                GET<GenericResponse>(NetworkEndpoints.Status(), APITokenType.No_Token_Required, 0, (task) =>
                {
                    if (task.FinishingState == TaskUtil.FinishingState.Successful && !InternetConnected)
                    {
                        InternetConnected.SetValue(true);
                        RequestSession(0, null);
                    }
                });
            }
		}

		/// <summary>
		/// Player data is loaded before the session type switches to Offline and the offline hook
		/// runs.
		/// </summary>
		public void StartOfflineSession()
		{
			PlayerDataManager.Instance.Load();

			Session = SessionType.Offline;
			LogOfflineSession();
		}

		protected virtual void LogOfflineSession()
		{
		}
        
		/// <summary>
		/// Starts a session task whenever the session toggle reads invalid.
		/// </summary>
		private void OnSessionChanged(Toggle toggle)
		{
			if (!SessionValid)
			{
				StartSessionTask startSession = new StartSessionTask("SessionTask");
				startSession.Start();
			}
		}

		private void StartReconnectionCycle()
		{
			// The handle is kept in _reconnectAction.
			_reconnectAction = Updater.ExecuteCyclicUntilRemoved(TestInternetConnection, ReconnectDelaySeconds);
		}

		#endregion

		#region Sessions
		//Attempts to ve able to reinit if the session token expired. This assumes that you have a previous valid login that returns a new session token

		private void RefreshSessionToken()
		{
			// Runs every 1740 s but does nothing unless the user is valid.
			if (ValidUser)
			{
                RequestSession(0, OnSessionRefresh);
			}
		}

		/// <summary>
		/// The task's finishing state is not checked, so buffered events are pushed after every
		/// refresh attempt. EventSender still waits for a valid session itself.
		/// </summary>
		private void OnSessionRefresh(ITask task)
		{

            if (_eventSender != null)
            {
                _eventSender.PostLogEventStream();
            }
            
        }

        protected void OnSessionStarted(BaseSessionModel session)
        {
			if (_eventSender != null)
			{
				_eventSender.PostLogEventStream();
			}
		}
        #endregion

        #region Coroutines

        //This is callback for when we receive a response from the connection test
		private void OnConnectionEstablished(ITask task)
		{
            if (task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                InternetConnected.SetValue(true);
            }
            else
            {
                Log.Show(Log.NETWORK_MANAGER_CHANNEL, "Connection Timeout");
            }
		}

        #endregion

        #region Network Endpoints
        public void UpdateNetworkEndpoints(Dictionary<string, string> argNewEndpoints)
        {
            
        }

		#endregion

		#region Session

		public void FireSessionStarted(BaseSessionModel argSessionModel)
		{
            OnSessionStarted(argSessionModel);
		}

		#endregion

		#region Auth Token

		/// <summary>
		/// Overwrites the first Authorization header found, or appends one. A token "abc" becomes
		/// "Bearer abc", and an empty token still yields "Bearer ".
		/// </summary>
		public void UpdateAPIAuthToken(string argNewToken, List<RESTRequestHeader> argRequestHeaders)
		{
			bool tokenIsUpdated = false;
			foreach (RESTRequestHeader header in argRequestHeaders)
			{
				if (header.Name == _authTokenKeyName)
				{
					header.Value = (_bearerString + argNewToken);
					tokenIsUpdated = true;
					break;
				}
			}

			if (!tokenIsUpdated)
				argRequestHeaders.Add(new RESTRequestHeader(_authTokenKeyName, (_bearerString + argNewToken)));
		}

		#endregion

		#region Error Handling

		/// <summary>
		/// The payload is assumed to be a ResponseError; the code and message are logged before any
		/// branch is taken.
		/// </summary>
		void ErrorPayloadHandler(IResponseData payload)
		{
			ResponseError responseError = (payload as ResponseError);

            Debug.LogError(string.Format("{0}: {1}", responseError.code, responseError.message));

			if (responseError.code.Contains(EXPIRED_TOKEN_CODE))
			{
				SessionToken = string.Empty;
				SessionValid.SetValue(false);

				// Example: a refresh requested 5 s ago blocks a new one, while 12 s ago allows it
				// and resets the timestamp.
				TimeSpan span = (DateTime.UtcNow - LastExpiredSessionRefreshTimestamp);
				if (span.TotalSeconds > 10.0)
				{
					LastExpiredSessionRefreshTimestamp = DateTime.UtcNow;
                    RequestSession(0, OnSessionRefresh);
				}
			}
			else if (responseError.code.Contains(INVALID_TOKEN_CODE))
			{
                // Tried in order: drop an active session, then log out an active FacebookManager
                // login, and otherwise delete the player's stored user token.
                if (SessionValid)
                {
                    //If for some reason we have a session, then reset it
                    SessionToken = string.Empty;
					SessionValid.SetValue(false);
                }
				else if (FacebookManager.Instance && FacebookManager.Instance.IsLoggedIn)
                {
                	//Facebook manager deals with token management issue
                    FacebookManager.Instance.LogOut();
                }
                else
                {
				    BasePlayerModel basePlayer = PlayerDataManager.BasePlayerModel;
                    basePlayer.DeleteCurrentUserTokenForMitosisServerCalls();
                }
			}
			else if (responseError.code.Contains(DEPRECATED_API_CODE))
			{
				DeprecatedAPI = true;
                // The dialog is loaded before it is shown.
                BaseManager<UIDialogManager>.Instance.LoadDialog ("ClientUpdateDialog");
				UIDialogManager.ShowDialog("ClientUpdateDialog", ClientUpdateDialog.DialogType.ForceUpdate, responseError.message, 1000);
			}
		}

		#endregion

		#region REST
		/// <summary>
		/// These static wrappers all route to Instance.CreateRestTask. GET and DELETE send no body.
		/// </summary>
		public static void GET<T>(string endpoint, APITokenType argToken, int numReattmpets, Action<ITask> onComplete = null) where T : GenericResponse
		{
			Instance.CreateRestTask<T>(argToken, RESTRequestType.GET, endpoint, null, numReattmpets, onComplete);
		}

		public static void POST<T>(string endpoint, APITokenType argToken, string dataBlob, int numReattmpets, Action<ITask> onComplete = null) where T : GenericResponse
		{
			Instance.CreateRestTask<T>(argToken, RESTRequestType.POST, endpoint, dataBlob, numReattmpets, onComplete);
		}

		public static void PUT<T>(string endpoint, APITokenType argToken, string dataBlob, int numReattmpets, Action<ITask> onComplete = null)  where T : GenericResponse
		{
			Instance.CreateRestTask<T>(argToken, RESTRequestType.PUT, endpoint, dataBlob, numReattmpets, onComplete);
		}

		public static void DELETE<T>(string endpoint, APITokenType argToken, int numReattmpets, Action<ITask> onComplete = null) where T : GenericResponse
		{
			Instance.CreateRestTask<T>(argToken, RESTRequestType.DELETE, endpoint, null, numReattmpets, onComplete);
		}

		/// <summary>
		/// Builds the base headers and adds a bearer header from the token chosen by type. The
		/// request is then sent or refused.
		/// </summary>
		private void CreateRestTask<T>(APITokenType argTokenType, RESTRequestType type, string endpoint, string dataBlob, int argReattempts, Action<ITask> onComplete) where T : GenericResponse
		{
			List<RESTRequestHeader> requestHeader = BuildBaseRequestHeader();
			string tokenString = GetAPITokenByType(argTokenType);
			UpdateAPIAuthToken(tokenString, requestHeader);
            		
        	//To combat unauthed calls
			if (!string.IsNullOrEmpty (tokenString) || argTokenType == APITokenType.No_Token_Required) {
				// Only header names are logged, so the key and token values stay out of the log.
				string flattenedHeader = JsonConvert.SerializeObject (requestHeader.ConvertAll (x => x.Name));

				Debug.Log (type.ToString () + " REQUEST: " + endpoint + ": " + dataBlob + " HEADER: " + flattenedHeader);

				RESTTask<T> request = new RESTTask<T>("NetworkManager " + type.ToString(), type, endpoint, requestHeader, dataBlob, argReattempts);
				// onComplete is subscribed before Start so the request's finish reaches the
				// caller.
				request.FinishedEvent += onComplete;
				request.Start();
			} else {
				
				//Gather which one to completely reset
				if (argTokenType == APITokenType.Session_Token) {
					NetworkManager.SessionValid.SetValue (false);
				} else if (argTokenType == APITokenType.User_Token) {
					NetworkManager.ValidUser.SetValue (false);
				}

				//Give it a valid non-retry and valid cancel finish state
				Task cancelTask = new Task ("RESTFailed", true, 1f);
				cancelTask.FinishedEvent += onComplete;
				cancelTask.Cancel ();


				Debug.LogError ("Attempted to make a REST request without a required api token: " + endpoint + " expected token type: "+ argTokenType.ToString());
			}
		}
		#endregion

		#region Token Helpers

		/// <summary>
		/// User_Token comes from the player model and Session_Token from the stored field.
		/// No_Token_Required returns an empty string.
		/// </summary>
		private string GetAPITokenByType(APITokenType argType)
		{
			string tokenToUse = string.Empty;

			if (argType == APITokenType.User_Token)
			{
				BasePlayerModel basePlayerModel = PlayerDataManager.BasePlayerModel;
				tokenToUse = basePlayerModel.GetAppropriateUserTokenForMitosisServerCalls();
			}
			else if (argType == APITokenType.Session_Token)
			{
				tokenToUse = SessionToken;
			}

			return tokenToUse;
		}

		public void SetSessionToken(string argSessionToken)
		{
			SessionToken = argSessionToken;
		}

		#endregion

		#region Even Delivery

		/// <summary>
		/// When there is no instance, the event is dropped without notice.
		/// </summary>
		public static void LogEvent<T>(T record) where T:LogEventPayload, IGenericEventStreamDeliverable
		{
			if (Instance != null)
			{
				Instance._eventSender.LogEvent(record);
			}
		}

		public static void LogEvent(string deliveryStream, Dictionary<string, object> eventData)
		{
			if (Instance != null)
			{
				Instance._eventSender.LogEvent(deliveryStream, eventData);
			}
		}

		#endregion

		#region Ad ID

		private const string KEY_AD_ID_CACE = "ad_id_cached";

		/// <summary>
		/// Each set writes to PlayerPrefs and saves at once; a get returns empty when nothing is
		/// stored.
		/// </summary>
		public static string cachedAdvertisingId
		{
            get { return PlayerPrefs.GetString(KEY_AD_ID_CACE, string.Empty); }
            set { PlayerPrefs.SetString(KEY_AD_ID_CACE, value); PlayerPrefs.Save(); }
		}

		#endregion
	}

	#region Helper Classes
	/// <summary>
	/// Plain field containers for server-sent store data, with no logic of their own.
	/// </summary>
	public class PiggyBankServerData
	{
		public bool forceEnabled;
		public DateTime startDate;
		public DateTime endDate;
		public float multiplier;
		public int maxCoinCount;
	}

	public class AdsData
	{
		public bool enabled;
		public int watchResetInterval;
		public int dismissResetInterval;
		public List<Reward> rewards;
		public bool debug;

		public struct Reward
		{
			public string key;
			public ulong amount;
			public int weight;
		}

	}

	public class WeekendPromoServerData
	{
		public bool forceEnabled;

		public DateTime startDate;
		public DateTime endDate;

		public bool harshFailure;

		public List<List<RewardEntryModel>> milestoneRewards;

		public float cooldownSeconds;
	}



	/// <summary>
	/// Groups store contexts, sales and the piggy-bank and weekend-promo settings in one response
	/// type.
	/// </summary>
	public class StoreServerData : GenericResponse
	{
		public List<Context> contexts;
		public List<Context> sales;

		public PiggyBankServerData piggyBank;

		public WeekendPromoServerData weekendPromo;
		
		public struct Context
		{
			public string key;
			public List<Product> products;
			public string associatedCampaignId;
			public DateTime startDate;
			public DateTime endDate;
			public bool forceEnable;
		}

		public struct Product
		{
			public string id;
			public double percentDiscount;
			public string replacementId;
			public double payoutIncreasePercent;
			public UInt64 vipCoins;
			public UInt64 vipPoints;
		}

	}

	public class RewardEntryModel
	{
		public string key;
		public int amount;
	}

	public class GameDataResponse : GenericResponse
	{
		public AdsData ads;
		public StoreServerData store;
		/// <summary>
		/// Starts as an empty dictionary rather than null.
		/// </summary>
		public Dictionary<string, RewardEntryModel> rewards = new Dictionary<string, RewardEntryModel>();
	}
		#endregion
}
