/*
 * Wraps the Facebook SDK for login, logout, friend lists and app requests, keeping its own
 * IsLoggedIn and IsAuthenticating toggles alongside the SDK's state. Login runs as a chain of
 * callbacks: LogInWithReadPermissions, LoginCallback, UpdateMitosisUserWithFacebookData, a user
 * update on NetworkManager, then RefreshSession, which requests a new session and ends in
 * OnSessionStartReturned, where the pending _onLoginComplete is invoked and cleared.
 * IsAuthenticating stays true through that chain, so no new SDK login or logout starts meanwhile.
 * Friend pictures are fetched one after another through an index field, and app request deletions
 * are limited to one pending at a time.
 */
namespace Mitosis
{
	using System.Collections.Generic;
	using Facebook.Unity;
	using UnityEngine;


	public class FacebookManager : BaseManager<FacebookManager>
    {
		/// <summary>
		/// _requestData holds the data string sent with the request (the giftID in
		/// GenerateAppRequest) and is handed back when the request is accepted.
		/// </summary>
		public struct AppRequestData
		{
			public string	_requestID;
			public string   _friendID;
			public string	_messageString;
			public string   _requestData;
		}

		public struct FriendData
		{
			public string _userID;
			public string _name;
			public Sprite _picture;
		}

		private List<string>	 _permissions;
		private System.Action<bool>	 _onLoginComplete;
		private System.Action<string> _onAppRequestDeleted;
		/// <summary>
		/// Index into AppRequests of the request whose DELETE is pending; -1 means none, and
		/// AcceptGift refuses to start another while it is set.
		/// </summary>
		private int _requestToDeleteIndex = -1;

		public FriendData[] UserFriends { get; private set; }
		public List<AppRequestData> AppRequests { get; private set; }
		public string AccessToken;
		/// <summary>
		/// Both toggles are used directly in boolean conditions; IsLoggedIn's ChangedEvent is wired
		/// to LoginChanged in the constructor.
		/// </summary>
		public BoolToggle IsLoggedIn = new BoolToggle(false);
		public BoolToggle IsAuthenticating = new BoolToggle(false);

		private int _pictureLoadIndex;

		public FacebookManager()
        {
			AppRequests = new List<AppRequestData>();
			_permissions = new List<string>() { "public_profile", "email", "user_friends" };
			this.IsLoggedIn.ChangedEvent += this.LoginChanged;
        }

        protected override void CustomDispose()
        {
        }

		private void Activate()
		{
			FB.ActivateApp();
			// A change of IsLoggedIn to true runs OnLoggedIn through LoginChanged, which copies
			// the SDK's current token.
			this.IsLoggedIn.SetValue(FB.IsLoggedIn);
		}

		/// <summary>
		/// Skipped while another flow holds IsAuthenticating; on success the refresh continues into
		/// RefreshSession, whose session callback clears the flag.
		/// </summary>
		public void RefreshAccessToken()
		{
			if (FB.IsInitialized && !this.IsAuthenticating)
			{
				this.IsAuthenticating.SetValue(true);
				FB.Mobile.RefreshCurrentAccessToken(this.RefreshCallback);
			}
		}

		private void RefreshCallback(IAccessTokenRefreshResult result)
		{
			if (FB.IsLoggedIn)
			{
				AccessToken accessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
				this.AccessToken = accessToken.TokenString;
				this.RefreshSession();
			}
			else
			{
				// unable to refresh
				this.IsAuthenticating.SetValue(false);
				this.LogOut();
			}
		}

		private void LoginChanged( Toggle loggedIn )
		{
			if (loggedIn.Value)
			{
				this.OnLoggedIn();
			}
		}

		public void Initialize()
		{
			if (!FB.IsInitialized)
			{
				// Initialize the Facebook SDK
				FB.Init(this.InitCallback);
			}
			else
			{
				// Already initialized, signal an app activation App Event
				this.Activate();
			}
		}

		private void InitCallback()
		{
			if (FB.IsInitialized)
			{
				// Signal an app activation App Event
				this.Activate();
			}
			else
			{
				Debug.Log("Failed to initialize Facebook SDK");
			}
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			if (!pauseStatus)
			{
				// Check the pauseStatus to see if we are in the foreground
				// or background
				this.Initialize();
			}
		}

		/// <summary>
		/// While initialized there are three outcomes: start a login when idle; attach the callback
		/// to a running flow, removing it first so the same delegate is not added twice; or report
		/// true at once when already logged in.
		/// </summary>
		public void LogIn(System.Action<bool> onLoginCallback)
		{
			if (FB.IsInitialized)
			{
				if (!this.IsLoggedIn && !this.IsAuthenticating)
				{
					this._onLoginComplete = onLoginCallback;
					this.IsAuthenticating.SetValue(true);
					AnalyticsHelper.LogGenericEvent("facebook", "login_attempt");
					FB.LogInWithReadPermissions(this._permissions, this.LoginCallback);
				}
				else if (this.IsAuthenticating)
				{
					Debug.Log("User is authenticating");
					this._onLoginComplete -= onLoginCallback;
					this._onLoginComplete += onLoginCallback;
				}
				else
				{
					Debug.Log("User is already logged in");
					if (onLoginCallback != null)
					{
						onLoginCallback(true);
					}
				}
			}
			else
			{
				Debug.Log("Cannot log in if Facebook SDK is not initialized!");
				onLoginCallback(false);
			}
		}

		private void LoginCallback(ILoginResult result)
		{
			// The toggle is set from the SDK before branching, so on success OnLoggedIn runs
			// through LoginChanged before the user update starts.
			this.IsLoggedIn.SetValue(FB.IsLoggedIn);

			if (this.IsLoggedIn)
			{
				AnalyticsHelper.LogGenericEvent("facebook", "login_success");
				AccessToken accessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
				this.UpdateMitosisUserWithFacebookData(accessToken.TokenString, accessToken.UserId);
			}
			else
			{
				this.IsAuthenticating.SetValue(false);
				AnalyticsHelper.LogGenericEvent("facebook", "login_failed");
				Debug.Log("Login cancelled");
				this._onLoginComplete(false);
				this._onLoginComplete = null;
			}
		}

		/// <summary>
		/// Saves the Facebook ID locally and starts the profile fetch, which runs alongside the
		/// rest. It then updates the user on the server and rebuilds the session once that task
		/// finishes, whatever its outcome.
		/// </summary>
		private void UpdateMitosisUserWithFacebookData(string facebookAccessToken, string facebookId)
		{
			BasePlayerModel player = PlayerDataManager.Instance.GetBasePlayerModel();
			player.FacebookID = facebookId;
			PlayerDataManager.Instance.SaveToLocal();

			this.PopulateUserData();
			this.LogInstallEvent();
			this.AccessToken = facebookAccessToken;
			NetworkManager.Instance.UpdateUser((ITask task) =>
			{
				this.RefreshSession();
			});
		}

		private void RefreshSession()
		{
			// The current session is marked invalid and its token cleared before a new one is
			// requested with the token stored here; the conflict handler is subscribed only for
			// this request and removed in OnSessionStartReturned.
			BasePlayerModel.SetFacebookAccessToken(this.AccessToken);
			NetworkManager.SessionValid.SetValue(false);
			NetworkManager.Instance.SetSessionToken(string.Empty);
			SessionEndpointModel.OnDataConflictDetected += this.HandleOnDataConflictDetected;
			NetworkManager.Instance.RequestSession(0, this.OnSessionStartReturned);
		}
	
		/// <summary>
		/// Set by the conflict event during a session request and consumed in
		/// OnSessionStartReturned, which shows the save conflict dialog with both models.
		/// </summary>
		private bool didDetectDataConflictWithFacebook;
		private BasePlayerModel serverPlayerModel;
		private BasePlayerModel clientPlayerModel;
		private void HandleOnDataConflictDetected(BasePlayerModel argClientModel, BasePlayerModel argServerModel)
		{
			didDetectDataConflictWithFacebook = true;
			clientPlayerModel = argClientModel;
			serverPlayerModel = argServerModel;
		}
		
		
		private void OnSessionStartReturned(ITask task)
		{
			this.IsAuthenticating.SetValue(false);
			SessionEndpointModel.OnDataConflictDetected -= this.HandleOnDataConflictDetected;
			// A null task counts as failure. IsAuthenticating is already cleared above, so the
			// LogOut call on the failure path is not blocked.
			if (task != null && task.FinishingState == TaskUtil.FinishingState.Successful)
			{
				Log.Show(Log.NETWORK_MANAGER_CHANNEL, "Session recreated after facebook login");

				if (didDetectDataConflictWithFacebook)
				{
					didDetectDataConflictWithFacebook = false;
					UIDialogManager.ShowDialog("SaveGameConflictDialog",clientPlayerModel,serverPlayerModel);
				}

				if (this._onLoginComplete != null)
				{
					// Reports IsLoggedIn rather than true: after a session refresh started by
					// LogOut it is false, so LogOut's callback receives false.
					this._onLoginComplete(this.IsLoggedIn.Value);
					this._onLoginComplete = null;
				}
			}
			else
			{
				Log.Show(Log.NETWORK_MANAGER_CHANNEL, "Session FAILED to recreated after facebook login");

				if(this._onLoginComplete != null)
				{
					this._onLoginComplete(false);
					this._onLoginComplete = null;
				}
				this.LogOut();
			}
		}

		private void OnLoggedIn()
		{
			AccessToken accessToken = Facebook.Unity.AccessToken.CurrentAccessToken;

			// Get access token from plugin
			if (accessToken != null)
			{
				this.AccessToken = accessToken.TokenString;
			}
			else
			{
				this.LogOut();
			}
		}

		private void PopulateUserData()
		{
			if (FB.IsLoggedIn)
			{
				FB.API("/me?fields=id,name,email,gender,friends", HttpMethod.GET, this.UserDataCallback);
			}
		}

		private void UserDataCallback(IGraphResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				BasePlayerModel player = PlayerDataManager.Instance.GetBasePlayerModel();
				player.FacebookName = result.ResultDictionary["name"] as string;

				if (result.ResultDictionary.ContainsKey("email"))
				{
					player.email = result.ResultDictionary["email"] as string;
				}

				string gender = string.Empty;
				if (result.ResultDictionary.ContainsKey("gender"))
				{
					gender = result.ResultDictionary["gender"] as string;
				}

				// Stays -1 when friends, summary or total_count is missing or total_count is not
				// boxed as an int.
				int totalFriends = -1;
				if(result.ResultDictionary.ContainsKey("friends"))
				{
					Dictionary<string, object> friendSummary = result.ResultDictionary["friends"] as Dictionary<string, object>;
					if(friendSummary != null && friendSummary.ContainsKey("summary"))
					{
						Dictionary<string, object> summaryDict = friendSummary["summary"] as Dictionary<string, object>;
						if(summaryDict != null && summaryDict.ContainsKey("total_count") && (summaryDict["total_count"] is int))
						{
							totalFriends = (int)summaryDict["total_count"];
						}
					}
				}

				PlayerDataManager.Instance.SaveToLocal();
				AnalyticsHelper.LogFacebookInstallEvent(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, player.FacebookName, player.email, gender, totalFriends);
			}
		}

		/// <summary>
		/// Acts only when logged in and idle. If BasePlayerModel still holds a Facebook token, a
		/// session refresh starts and the callback fires from OnSessionStartReturned; otherwise it
		/// fires here with false.
		/// </summary>
		public void LogOut(System.Action<bool> callback = null)
		{
			if (this.IsLoggedIn && !this.IsAuthenticating)
			{
				this._onLoginComplete = callback;
				this.IsLoggedIn.SetValue(false);
				this.AccessToken = string.Empty;
				if (FB.IsLoggedIn)
				{
					FB.LogOut();
				}

				BasePlayerModel player = PlayerDataManager.Instance.GetBasePlayerModel();
				if (!string.IsNullOrEmpty(player.FacebookID))
				{
					player.FacebookID = string.Empty;
					PlayerDataManager.Instance.SaveToLocal();
				}

				// RefreshSession stores this.AccessToken, emptied above, so the new session is
				// requested without a Facebook token.
				if (BasePlayerModel.GetFacebookAccessToken() != string.Empty)
				{
					this.IsAuthenticating.SetValue(true);
					this.RefreshSession();
				}
				else if(this._onLoginComplete != null)
				{
					this._onLoginComplete(false);
					this._onLoginComplete = null;
				}
			}
			else
			{
				if(callback != null)
				{
					// When skipped, the callback reports the current state: true if logged in but
					// mid-authentication, otherwise false.
					callback(this.IsLoggedIn);
				}
				Debug.Log("Facebook Manager is already logged out or authenticating");
			}
		}

		public void LogInstallEvent()
		{
		}

		public void LogPurchaseEvent(float cost, string currency, Dictionary<string, object> parameters)
		{
		}

		#region Facebook Friends

		public void PopulateFriendList()
		{
			if (this.IsLoggedIn)
			{
				FB.API("/me/friends?field=id,name", HttpMethod.GET, this.FriendListCallback);
			}
		}

		private void FriendListCallback(IGraphResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				List<object> friendList = result.ResultDictionary["data"] as List<object>;

			    // The array is rebuilt on every successful fetch, dropping pictures already
			    // loaded.
			    UserFriends = new FriendData[friendList.Count];
				for (int i = 0; i < friendList.Count; ++i)
				{
					Dictionary<string, object> e = friendList[i] as Dictionary<string, object>;
					UserFriends[i]._name = (string)e["name"];
					UserFriends[i]._userID = (string)e["id"];
				}

				// Each FriendPictureCallback stores its result at _pictureLoadIndex, advances it
				// and requests the next picture until the index reaches UserFriends.Length; with 3
				// friends, indexes 0, 1 and 2 are fetched and the chain stops at 3.
				this._pictureLoadIndex = 0;
				this.RequestNextFriendPicture();
			}
			else
			{
				Debug.Log("Error retrieving friend list");
			}
		}

		private void FriendPictureCallback(IGraphResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				this.UserFriends[this._pictureLoadIndex]._picture = Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width, result.Texture.height), new Vector2(0.5f, 0.5f));
			}
			else
			{
				Debug.Log("Error retrieving friend picture: " + this.UserFriends[this._pictureLoadIndex]._userID);
			}

			// Advancing on error keeps the chain going past a friend whose picture failed.
			this._pictureLoadIndex++;
			this.RequestNextFriendPicture();
		}

		private void RequestNextFriendPicture()
		{
			if (this._pictureLoadIndex < this.UserFriends.Length)
			{
				string pictureQueryString = string.Format("/{0}/picture", this.UserFriends[this._pictureLoadIndex]._userID);
				FB.API(pictureQueryString, HttpMethod.GET, this.FriendPictureCallback);
			}
		}
		#endregion

		#region Facebook Requests

		public void InviteFriends(List<string> recipientIDs = null)
		{
			if (this.IsLoggedIn)
			{
				string messageString = "You should try out this awesome game!";
				List<object> inviteType = new List<object>() { "app_non_users" };
				FB.AppRequest(message: messageString, filters: inviteType, callback: this.InviteCallback);
			}
		}

		private void InviteCallback(IAppRequestResult result)
		{
		}

		public void GenerateAppRequest(string titleString, string requestString, string giftID, List<string> recipientIDs = null)
		{
			if (this.IsLoggedIn)
			{
				// App friends
				if (recipientIDs == null)
				{
					// With no recipients, the friend selector is limited to app users, at most
					// 100, and giftID is attached as the request data.
					FB.AppRequest(message: requestString, filters: new List<object>() { "app_users" }, maxRecipients: 100, 
						data: giftID, title: titleString, callback: this.SendGiftCallback);
				}
				// Anyone
				else
				{
					FB.AppRequest(requestString, OGActionType.SEND, string.Empty, recipientIDs, giftID, string.Empty, this.SendGiftCallback);
				}
			}
		}

		private void SendGiftCallback(IAppRequestResult result)
		{
		}

		public void PopulateGiftList()
		{
			if (this.IsLoggedIn)
			{
				FB.API("/me/apprequests", HttpMethod.GET, this.GiftListCallback);
			}
		}

		private void GiftListCallback(IGraphResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				// The list is replaced, not merged; a missing data or from field leaves null,
				// while a missing id or message throws KeyNotFoundException.
				this.AppRequests.Clear();
				List<object> inList = result.ResultDictionary["data"] as List<object>;
				foreach (Dictionary<string, object> e in inList)
				{
					AppRequestData data = new AppRequestData();
					data._requestID = (string)e["id"];
					data._messageString = (string)e["message"];
					data._requestData = e.ContainsKey("data") ? (string)e["data"] : null;
					Dictionary<string, object> sender = e.ContainsKey("from") ? (Dictionary<string, object>)e["from"] : null;
					data._friendID = sender != null ? (string)sender["id"] : null;

					this.AppRequests.Add(data);
				}
			}
		}

		private void GiftQueryCallback(IGraphResult result)
		{
		}

		public void AcceptGift(string requestID, System.Action<string> onRequestDeleted)
		{
			// Only one deletion may be pending; calls made while one is pending, or for an unknown
			// requestID, do nothing and never invoke onRequestDeleted.
			if(this.IsLoggedIn && this._requestToDeleteIndex == -1)
			{
				for (int i = 0; i < this.AppRequests.Count; ++i)
				{
					if (this.AppRequests[i]._requestID == requestID)
					{
						string getRequest = string.Format("/{0}", requestID);
						FB.API(getRequest, HttpMethod.DELETE, this.DeleteRequestCallback);
						this._requestToDeleteIndex = i;
						this._onAppRequestDeleted = onRequestDeleted;
					}
				}
			}
		}

		private void DeleteRequestCallback(IGraphResult result)
		{
			if(string.IsNullOrEmpty(result.Error))
			{
				// The stored request data goes to the callback before RemoveAt shifts the list; on
				// error the callback is skipped and the index reset, so a retry can start.
				this._onAppRequestDeleted(this.AppRequests[this._requestToDeleteIndex]._requestData);
				this.AppRequests.RemoveAt(this._requestToDeleteIndex);
				this._requestToDeleteIndex = -1;
			}
			else
			{
				Debug.Log("Error deleting app request: " + result.Error);
				this._requestToDeleteIndex = -1;
			}
		}

		#endregion
	}
}
