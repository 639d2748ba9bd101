/*
 * Brings up the game's managers for the ads, analytics, gifting and notification tests, and gives
 * them a second player. Start resets the engine with no session and loads data and assets. If
 * given a server, it sets the backend and SignalFox URLs to that server before the common global
 * data loads. It then adds the manager components, initializes them in a fixed order and preloads
 * the dialog models last. Peer creates a user and a session on the server over HTTP, then posts
 * gifts or requests as that user.
 */
using System;
using System.Net.Http;
using System.Text;
using Mitosis;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tests.Ads
{
    // Test helper: the data and asset managers with the common global data as the launch loads them,
    // the service managers as MiderelApp.InitializeManagers adds them, the shipped AppConfig pointed
    // at a GameServer stand-in (none: left as shipped), and a second player on that server.
    public static class Social
    {
        public static void Start(GameServer.Server server)
        {
            Engine.Fresh();
            Engine.NoSession();

            GameObject app = Engine.DataAndAssets();
            if (server != null)
            {
                DataManager.AppConfigModel.DefaultBackendUrl = server.Url;
                DataManager.AppConfigModel.SignalFoxBaseUrl = server.SignalFoxUrl;
            }
            GlobalGameDataManager.LoadCommonGlobalData();

            app.AddComponent<SignalFoxManager>();
            app.AddComponent<MiderelSaveDataMigrationManager>();
            app.AddComponent<MiderelPlayerDataManager>();
            app.AddComponent<MiderelNetworkManager>();
            app.AddComponent<UIDialogManager>();
            app.AddComponent<MiderelHelpshiftManager>();
            app.AddComponent<Quavinix.MiderelGiftingManager>();
            app.AddComponent<AdsManager>();
            app.AddComponent<MiderelAnalyticsHelper>();
            MiderelSaveDataMigrationManager.Initialize();
            PlayerDataManager.Initialize();
            NetworkManager.Initialize();
            AdsManager.Initialize();
            UIDialogManager.Initialize();
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.GlobalCommonData.DialogModels);
        }

        public static MiderelPlayerModel Player { get { return PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>(); } }
        /// <summary>
        /// PlayerID is kept as a string. int.Parse throws if it is not a decimal integer that fits
        /// in an int.
        /// </summary>
        public static int PlayerId { get { return int.Parse(PlayerDataManager.BasePlayerModel.PlayerID); } }
    }

    // Another player on the server, talking to it directly over HTTP.
    public class Peer
    {
        static readonly HttpClient Http = new HttpClient();
        readonly GameServer.Server _server;
        readonly string _session;
        public readonly int Id;

        public Peer(GameServer.Server server)
        {
            _server = server;
            // Creating a user returns its id and a token. That token opens a session, and the
            // session's own token authorizes the peer's later posts.
            JObject user = Call("POST", "/users", null, "{}");
            Id = (int)user["id"];
            _session = (string)Call("POST", "/session", (string)user["token"], "{\"id\":\"peer\"}")["token"];
        }

        public JObject Send(string endpoint, int recipient, string item, int quantity = 1)
        {
            // The body is JSON with recipient, item and quantity. The quantity defaults to 1, so a
            // call without one sends a single item.
            return Call("POST", endpoint, _session, new JObject { ["recipient"] = recipient, ["item"] = item, ["quantity"] = quantity }.ToString());
        }

        JObject Call(string method, string path, string token, string body)
        {
            // Every call carries the server's API key. A bearer token is added only when one is
            // given, which it is not for user creation.
            var request = new HttpRequestMessage(new HttpMethod(method), _server.Url + path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            request.Headers.Add("X-API-KEY", _server.ApiKey);
            if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
            // Sends the request synchronously and returns the data member of the JSON reply. If
            // data is not an object, the cast throws InvalidCastException.
            return (JObject)JObject.Parse(Http.Send(request).Content.ReadAsStringAsync().Result)["data"];
        }
    }
}
