/*
 * Defines the session endpoint's request, which carries device data, and its response, which
 * carries the user, token, times, game data, gifts, requests and bundle manifests. Two static
 * events announce a started session and a conflict between client and server player data.
 * ServerTimeEstimator subscribes to the session event and reads created.
 */
using System;
using Mitosis;
using System.Collections.Generic;

/// <summary>
/// Serialized payload for SessionEndpoint end point of service
/// </summary>
public class SessionEndpointModel
{
    public class Request
    {
        public DeviceData device = new DeviceData();
    }

    public class Response : GenericResponse
    {
        public SessionResponseUserModel user;     
        public string token = string.Empty;
        /// <summary>
        /// ServerTimeEstimator passes this to DateTime.Parse, so it must be a parseable date
        /// string.
        /// </summary>
        public string created = string.Empty;
        public string expires = string.Empty;
        public Dictionary<string, object> device = new Dictionary<string, object>();

        public GameDataResponse gameData;
        /// <summary>
        /// Gifts and requests reuse the item shape from GiftsEndpointModel.
        /// </summary>
        public GiftsEndpointModel.GiftResponseModel[] gifts;
        public GiftsEndpointModel.GiftResponseModel[] requests;
        public SessionManifestModel[] manifests;
    }

    public class SessionResponseUserModel
    {
        public bool enabled;
        public int id = -1;
        public string created = string.Empty;
        public string updated = string.Empty;
        public string[] devices = new string[] { };
        public string[] skus = new string[] { };
        public string lastActive = string.Empty;
    }

    public class SessionManifestModel
    {
        public int id = -1;
        public string bundleId = string.Empty;
        public string remotePath = string.Empty;
        public string platform = string.Empty;
        public int stackPriority;
        public bool isRequiredForAppStart;
        public int downloadStage;
        public bool isScene;
        public string hash = string.Empty;
        public string expires = string.Empty;
    }

    public static event Action<Response> OnAnyUserSessionStarted;
    public static event Action<BasePlayerModel, BasePlayerModel> OnDataConflictDetected;

    /// <summary>
    /// Raises the event only when a handler is attached, since invoking a null event would throw;
    /// attached handlers run synchronously in subscription order.
    /// </summary>
    public static void InvokeConflictDetectedAction(BasePlayerModel clientPlayerModel, BasePlayerModel serverPlayerModel)
    {
        if (OnDataConflictDetected != null)
        {
            OnDataConflictDetected.Invoke(clientPlayerModel, serverPlayerModel);
        }
    }

    public static void InvokeSessionStartedAction(Response sessionResponse)
    {
        if (OnAnyUserSessionStarted != null)
        {
            OnAnyUserSessionStarted.Invoke(sessionResponse);
        }
    }
}
