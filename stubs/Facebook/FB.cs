// Stand-in for the Facebook SDK for Unity (sign-in, Graph API, app requests): no Facebook service
// here. Init completes at once; no user is signed in, so a login attempt ends logged out, answered on
// the next frame as the SDK answers after its sign-in screen; the Graph API and app requests answer
// with an error.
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
                Callback?.Invoke(new StandInResult());
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            new UnityEngine.GameObject("~FBLogin").AddComponent<LoginAnswer>().Callback = callback;
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
        {
            callback?.Invoke(new StandInResult { Error = NoService });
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
