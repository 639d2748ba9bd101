/*
 * Adapts the network manager to this game by routing raw server data keys to payload handlers and
 * sending the user-create, user-update and session requests. RegisterPayloadHandlers has to run
 * before data arrives, so that data under keys such as auth.user or match.giftList reaches its
 * handler. Request bodies are built from Unity's SystemInfo, the cached advertising id and the
 * player's base model, then serialized with Json.NET. The inherited POST and PUT helpers send them
 * with an endpoint, a token type and a retry count. With no connection, a session request starts
 * an offline session and never touches the network.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Mitosis
{
public class MiderelNetworkManager : NetworkManager
{
    /// <summary>
    /// The manager keeps each handler in a field, and RegisterPayloadHandlers registers each one
    /// under a single data key.
    /// </summary>
    private MiderelSessionEndpointModel.PayloadHandler SessionPayloadHandler;
    private UserEndpoint.PayloadHandler UserPayloadHandler;
    private UserDataEndpoint.UserDataPayloadHandler UserDataPayloadHandler;
    private GiftsEndpointModel.GiftPayloadHandler GiftListPayloadHandler;
    private GiftsEndpointModel.RequestPayloadHandler RequestsPayloadHandler;
    private FriendsEndpointModel.PayloadHandler FriendsPayloadHandler;
    private PurchaseEndpoint.PayloadHandler PurchasePayloadHandler;


    protected override void RegisterPayloadHandlers()
    {
        SessionPayloadHandler = new MiderelSessionEndpointModel.PayloadHandler();
        UserPayloadHandler = new UserEndpoint.PayloadHandler(PlayerDataManager.Instance);
        UserDataPayloadHandler = new UserDataEndpoint.UserDataPayloadHandler(PlayerDataManager.Instance);
        GiftListPayloadHandler = new GiftsEndpointModel.GiftPayloadHandler();
        RequestsPayloadHandler = new GiftsEndpointModel.RequestPayloadHandler();
        FriendsPayloadHandler = new FriendsEndpointModel.PayloadHandler();
        PurchasePayloadHandler = new PurchaseEndpoint.PayloadHandler();

        // Each handler is created above because registration takes the instance. Data arriving
        // under any key not listed here is not routed to these handlers.
        DataManager.RegisterRawDataHandler("auth.user", UserPayloadHandler);
        DataManager.RegisterRawDataHandler("auth.session", SessionPayloadHandler);
        DataManager.RegisterRawDataHandler("match.player_data", UserDataPayloadHandler);
        DataManager.RegisterRawDataHandler("match.giftList", GiftListPayloadHandler);
        DataManager.RegisterRawDataHandler("match.requestList", RequestsPayloadHandler);
        DataManager.RegisterRawDataHandler("match.friendList", FriendsPayloadHandler);
        DataManager.RegisterRawDataHandler("match.purchaseData", PurchasePayloadHandler);
        base.RegisterPayloadHandlers();
    }

    public override void CreateUser(int argNumReattempts,
        Action<ITask> onComplete)
    {
        // The request goes out without a user token and with an empty JSON object as its body.
        // argNumReattempts is passed through as the retry count.
        POST<UserEndpoint.Response>(NetworkEndpoints.Users(), APITokenType.No_Token_Required, "{}",
            argNumReattempts, onComplete);
    }

    public override void UpdateUser(Action<ITask> onComplete)
    {
        UserEndpoint.Request request = CreateUserRequest();
        // Only the UserData part is serialized, so the wrapper request object never appears in the
        // body. The PUT uses the user token and zero reattempts.
        string json = JsonConvert.SerializeObject(request.UserData);
        PUT<UserEndpoint.Response>(NetworkEndpoints.UsersMe(), APITokenType.User_Token,
            json, 0, onComplete);
    }

    private UserEndpoint.Request CreateUserRequest()
    {
        UserEndpoint.Request request = new UserEndpoint.Request();

        UserData userData = new UserData();

        // device data
        DeviceData deviceData = new DeviceData();
        deviceData.platform = AnalyticsHelper.GetPlatformStringForAnalytics();
        deviceData.adId = cachedAdvertisingId;
        deviceData.id = SystemInfo.deviceUniqueIdentifier;
        deviceData.model = SystemInfo.deviceModel;
        deviceData.os = SystemInfo.operatingSystem;
        // Unity's SystemLanguage enum name is lowercased, so SystemLanguage.English becomes
        // english.
        deviceData.language = Application.systemLanguage.ToString().ToLower();

        // populate user data

        userData.name = PlayerDataManager.Instance.GetBasePlayerModel().FacebookName;
        userData.email = PlayerDataManager.Instance.GetBasePlayerModel().email;
        userData.facebookId = PlayerDataManager.Instance.GetBasePlayerModel().FacebookID;
        // Only the current device is sent, as a one-element array.
        userData.devices = new DeviceData[] { deviceData };
        request.UserData = userData;

        return request;
    }

    public override void RequestSession(int argNumReattempts, Action<ITask> onComplete)
    {
        if (InternetConnected)
        {
            SessionEndpointModel.Request request = new SessionEndpointModel.Request();
            request.device.platform = AnalyticsHelper.GetPlatformStringForAnalytics();
            request.device.id = SystemInfo.deviceUniqueIdentifier;
            request.device.adId = cachedAdvertisingId;
            request.device.model = SystemInfo.deviceModel;
            request.device.os = SystemInfo.operatingSystem;
            // Country code and time zone are sent as empty strings.
            request.device.country_code = string.Empty;
            request.device.time_zone = string.Empty;
            // Only the device object is serialized as the body, not the whole request.
            string json = JsonConvert.SerializeObject(request.device);
            POST<MiderelSessionEndpointModel.MiderelResponse>(NetworkEndpoints.Session(), APITokenType.User_Token, json,
                argNumReattempts, onComplete);
        }
        else
        {
            // On the offline path callers get onComplete with a null task, so any callback must
            // handle null before reading a result.
            StartOfflineSession();
            onComplete?.Invoke(null);
        }
    }
}
}
