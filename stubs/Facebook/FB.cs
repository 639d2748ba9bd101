// Stand-in for the Facebook SDK for Unity (sign-in, Graph API, app requests): no Facebook service
// here. Init completes at once. A login is answered on the next frame, as the SDK answers after its
// sign-in screen: with the environment variable FACEBOOK_STAND_IN_USER="<id> <name>" set, that user is
// signed in (access token "fb:<id>", which the GameServer stand-in takes for that Facebook id);
// unset, nobody is. Graph /me answers the user's id and name, /me/friends an empty list; other Graph
// calls and app requests answer with an error.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public enum HttpMethod { GET, POST, DELETE }
    public enum OGActionType { SEND }

    public interface ILoginResult { }
    public interface IAppRequestResult { }
    public interface IAccessTokenRefreshResult { }
    public interface IGraphResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        UnityEngine.Texture2D Texture { get; }
    }

    class StandInResult : ILoginResult, IAppRequestResult, IAccessTokenRefreshResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        public UnityEngine.Texture2D Texture { get { return null; } }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
    }

    public static class FB
    {
        const string NoService = "The Facebook stand-in has no Graph API or app requests.";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        class LoginAnswer : UnityEngine.MonoBehaviour
        {
            public Action<ILoginResult> Callback;

            void Update()
            {
                Destroy(gameObject);
                string[] user = (Environment.GetEnvironmentVariable("FACEBOOK_STAND_IN_USER") ?? "").Split(' ', 2);
                if (user[0].Length > 0) { AccessToken.CurrentAccessToken = new AccessToken { TokenString = "fb:" + user[0], UserId = user[0] }; _name = user[^1]; }
                Callback?.Invoke(new StandInResult());
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            new UnityEngine.GameObject("~FBLogin").AddComponent<LoginAnswer>().Callback = callback;
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        static string _name;

        public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
        {
            StandInResult result = new StandInResult { Error = NoService };
            if (IsLoggedIn && query.StartsWith("/me?")) result = new StandInResult { ResultDictionary = { ["id"] = AccessToken.CurrentAccessToken.UserId, ["name"] = _name } };
            if (IsLoggedIn && query.StartsWith("/me/friends")) result = new StandInResult { ResultDictionary = { ["data"] = new List<object>() } };
            callback?.Invoke(result);
        }

        public static void AppRequest(string message, IEnumerable<object> filters = null, int? maxRecipients = null,
            string data = "", string title = "", Action<IAppRequestResult> callback = null)
        {
            callback?.Invoke(new StandInResult { Error = NoService });
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to,
            string data, string title, Action<IAppRequestResult> callback)
        {
            callback?.Invoke(new StandInResult { Error = NoService });
        }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(Action<IAccessTokenRefreshResult> callback)
            {
                callback?.Invoke(new StandInResult());
            }
        }
    }
}
