/*
 * Runs app startup networking as a small state machine: reach the server, make sure a user exists,
 * then obtain a session, falling back to offline play where it can. SetState changes _state and
 * synchronously calls the handler for the new state. Handlers therefore advance by calling
 * SetState again, either directly or from NetworkManager callbacks and dialog close events.
 * Connection failures loop back to Connecting until a connection succeeds or a stored player ID
 * lets the user continue offline. The task finishes in OnSessionCreated, and fails if user
 * creation fails or the API is deprecated.
 */
using UnityEngine.SceneManagement;

//////////////////////////////////////////////
// public class StartSessionTask : Task
//////////////////////////////////////////////

// 
// This task wraps up the Network Manager calls to setup all network
// operations. 
//
namespace Mitosis
{
    public class StartSessionTask : Task
    {
        /// <summary>
        /// None is only the starting value and SetState never dispatches it; CustomExecute and the
        /// ConnectionFailed handler are the only places that set Connecting.
        /// </summary>
        private enum SessionStartState
        {
            None = 0,
            Connecting,
            Connected,
            ConnectionFailed,
            UserCreated,
            SessionCreated,
        }

        private SessionStartState _state;
        /// <summary>
        /// Time.time when OnConnected began the user step. It stays -1 on the offline path through
        /// OnConnectionFailed, and OnSessionTaskComplete still uses it for its elapsed-time report.
        /// </summary>
        float UserCreationStartedTimestamp = -1;

        // CONSTRUCTORS / INITIALIZATION --

        public StartSessionTask(string name) : base(name)
        {
        }

        // OPERATIONS --

        //
        // Advances the state of the startup process.
        //
        private void SetState(SessionStartState state)
        {
            // Setting the current state again does nothing; a retry from ConnectionFailed to
            // Connecting still runs because the two states differ.
            if(state != _state)
            {
                _state = state;

                Log.Show(Log.SESSION_TASK_CHANNEL, "SetState: " + state.ToString());

                switch (_state)
                {
                    case SessionStartState.Connecting:
                        OnConnecting();
                        break;

                    case SessionStartState.Connected:
                        OnConnected();
                        break;

                    case SessionStartState.ConnectionFailed:
                        OnConnectionFailed();
                        break;

                    case SessionStartState.UserCreated:
                        OnUserCreated();
                        break;

                    case SessionStartState.SessionCreated:
                        OnSessionCreated();
                        break;
                }
            }
        }

        protected override void CustomExecute()
        {
            if (NetworkManager.Instance != null)
            {
                SetState(SessionStartState.Connecting);
                
            }
            else
                Fail("NetworkManager doesn't exist");
        }


        // STATE CHANGES --
        
        private void OnConnecting()
        {
            // Skip reaching the server if we detect internet blocking.
            if (NetworkManager.InternetConnected == true)
            {
                // An existing connection flag skips EstablishConnection, whose result would
                // otherwise come back through OnConnectionTaskComplete.
                SetState(SessionStartState.Connected);
            }
            else
            {
                // Try connecting.
                NetworkManager.Instance.EstablishConnection(OnConnectionTaskComplete, 1);
            }
        }

        private void OnConnected()
        {
            BasePlayerModel playerModel = PlayerDataManager.BasePlayerModel;

            // If we have an ID and a token then flag the user as valid for now.
            NetworkManager.InternetConnected.SetValue(true);

            // A stored player ID and a server token together count as a valid user, so a returning
            // player skips CreateUser.
            if (playerModel != null && string.IsNullOrEmpty(playerModel.PlayerID) == false && string.IsNullOrEmpty(playerModel.GetAppropriateUserTokenForMitosisServerCalls()) == false)
            {
                NetworkManager.ValidUser.SetValue(true);
            }
            else
            {
                NetworkManager.ValidUser.SetValue(false);
            }

            // Recorded before either branch so the session-created funnel can report the time from
            // app load to this point.
            UserCreationStartedTimestamp = UnityEngine.Time.time; //record time of userCreation request

            if (NetworkManager.ValidUser == true)
            {
                SetState(SessionStartState.UserCreated);
            }
            else
            {
                // User Creation will give us cached data if it can't reach the server.
                NetworkManager.Instance.CreateUser(3, OnUserTaskComplete);

            }
        }


        private void OnConnectionFailed()
        {
            // Flag no Internet connection.
            NetworkManager.InternetConnected.SetValue(false);

            BasePlayerModel playerModel = PlayerDataManager.BasePlayerModel;

            // Offline, a stored player ID alone is enough to continue; unlike OnConnected, no
            // token is checked here.
            if (playerModel != null && string.IsNullOrEmpty(playerModel.PlayerID) == false)
            {
                NetworkManager.ValidUser.SetValue(true);
                SetState(SessionStartState.UserCreated);
            }
            else
            {
                // Show the no internet dialog.
                OverlayUIDialog noInternetDialog = UIDialogManager.ShowDialog("NoInternetDialog");

                // Wait for the dialog to close and then run another internet connection attempt.
                if (noInternetDialog != null)
                {
                    // Closing the dialog restarts from Connecting, so the no-internet dialog can
                    // appear again after each failed attempt.
                    noInternetDialog.OnDialogClosed += delegate ()
                    {
                        SetState(SessionStartState.Connecting);
                    };
                }
                else
                {
                    // No dialog? Lets delay for 5 seconds then try again.
                    Updater.ExecuteDelayed(delegate ()
                        {
                            SetState(SessionStartState.Connecting);
                        }
                        , 5.0f);
                }
            }
        }
        
        private void OnUserCreated()
        {
            NetworkManager.ValidUser.SetValue(true);

            // An already valid session finishes at once; in that case OnSessionTaskComplete and
            // its funnel events are not reached.
            if (NetworkManager.SessionValid == true)
            {
                SetState(SessionStartState.SessionCreated);
            }
            else
            {
                // Subscribed before the request so that a conflict reported while the session
                // request runs is captured for OnSessionTaskReturned.
                SessionEndpointModel.OnDataConflictDetected += HandleOnDataConflictDetected;
                NetworkManager.Instance.RequestSession(3, OnSessionTaskReturned);
            }
        }

        private void OnSessionCreated()
        {
            NetworkManager.SessionValid.SetValue(true);
            MarkAsFinished();
        }


        // HANDLERS --

        //
        // Response to our connection attempt.
        //
        void OnConnectionTaskComplete(ITask task)
        {
            if(task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                SetState(SessionStartState.Connected);
            }
            else
            {
                Log.Show(Log.SESSION_TASK_CHANNEL, "Connection Timeout");

                SetState(SessionStartState.ConnectionFailed);
            }
        }

        void OnRetrieveUserTaskComplete(ITask task)
        {
            if (task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                SetState(SessionStartState.UserCreated);             
            }
            else
            {
                Fail("Failed to retrieve user");
            }
        }

        //
        // Response to our request to create a new user. Even if there's no internet we'll get back something with cached data.
        //
        void OnUserTaskComplete(ITask task)
        {
            if (task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                // The install event is logged on every successful creation; only the user-created
                // funnel event is guarded.
                AnalyticsHelper.LogInstallEvent();
                 
                // We don't want to fire the user created event more than once
                bool userCreatedFunnelHit = true;
                // Without a manager or a player model the flag stays true, so the funnel event is
                // not fired.
                if (BaseManager<PlayerDataManager>.Instance != null && BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel() != null)
                {
                    userCreatedFunnelHit = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().FunnelAnalyticsSeen.ContainsKey("00200_user_created");
                }
                if (!userCreatedFunnelHit)
                    FunnelAnalyticsManager.FireFunnelEvent("00200_user_created");

                SetState(SessionStartState.UserCreated);
            }
            else
            {
                Fail("Failed to create user");
            }
        }

        private bool wasDataConflictDetectedOnSessionStart = false;
        private BasePlayerModel serverPlayerModel;
        private BasePlayerModel clientPlayerModel;
        private ITask sessionTaskReturned;
        private OverlayUIDialog saveGameConflictDialog;

        private void HandleOnDataConflictDetected(BasePlayerModel argClientModel, BasePlayerModel argServerModel)
        {
            wasDataConflictDetectedOnSessionStart = true;
            serverPlayerModel = argServerModel;
            clientPlayerModel = argClientModel;
        }

        void OnSessionTaskReturned(ITask task)
        {
            // Kept in a field because, when there is a conflict, the result is only used once the
            // dialog closes.
            sessionTaskReturned = task;
            // Display the SaveGameDialog if we detect data conflicts.
            if (wasDataConflictDetectedOnSessionStart)
            {
                // Only a conflict reported before this callback runs shows the dialog; without a
                // dialog instance the result is processed at once.
                saveGameConflictDialog = UIDialogManager.ShowDialog("SaveGameConflictDialog", clientPlayerModel, serverPlayerModel);
                if (saveGameConflictDialog != null)
                {
                    saveGameConflictDialog.OnDialogClosed += HandleOnSaveGameConflictResolved;
                }
                else
                {
                    OnSessionTaskComplete(sessionTaskReturned);
                }

            }
            else
            {
                OnSessionTaskComplete(sessionTaskReturned);
            }
        }

        void HandleOnSaveGameConflictResolved()
        {
            saveGameConflictDialog.OnDialogClosed -= HandleOnSaveGameConflictResolved;
            OnSessionTaskComplete(sessionTaskReturned);
        }

        /// <summary>
        /// Called with the stored session task, either directly or after the conflict dialog
        /// closes; a null task is treated as failure.
        /// </summary>
        void OnSessionTaskComplete(ITask task)
        {
            // Move on no matter what. It just failed to create a session.
            if (task != null && task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                // Reaching SessionCreated calls MarkAsFinished synchronously, so the task is
                // already finished when the funnel events below fire.
                SetState(SessionStartState.SessionCreated);
            }
            else
            {
                // A deprecated API fails the task and returns, skipping the funnel events; any
                // other failure continues as an offline session.
                if (NetworkManager.Instance.DeprecatedAPI == true)
                {
                    Log.Show(Log.SESSION_TASK_CHANNEL, "Online session creation failed.  Client out of date.");
                    Fail("Client out of date");
                    return;
                }
                else
                {
                    Log.Show(Log.SESSION_TASK_CHANNEL, "Online session creation failed.  Starting an offline session.");

                    NetworkManager.Instance.StartOfflineSession();
                    SetState(SessionStartState.SessionCreated);
                }
            }
            float timeOfOriginalAppLoad = FunnelAnalyticsManager.GetTimestampForTimedFunnelEvent("00100_app_load");
            // Measured up to the start of user creation, not to session creation. For example, app
            // load at 2.0 and the timestamp at 7.5 give 5.5; on the offline path the timestamp is
            // -1, giving -3.0.
            float timeElapsed = UserCreationStartedTimestamp - timeOfOriginalAppLoad;
            FunnelAnalyticsManager.FireFunnelEvent("00100_app_load", "time_elapsed", timeElapsed.ToString()); //appending additional data point, event should've fired already.
            FunnelAnalyticsManager.FireFunnelEvent("00300_session_created");
        }
    }
}
