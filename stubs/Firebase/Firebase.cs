// Stand-in for Firebase (app setup and Cloud Messaging): the dependency check answers Available at
// once; messaging keeps the handlers it is given; no token or message arrives.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() { return Task.FromResult(DependencyStatus.Available); }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseNotification { public string Body { get; set; } }
    public class FirebaseMessage
    {
        public string From { get; set; }
        public FirebaseNotification Notification { get; set; }
    }

    public class TokenReceivedEventArgs : EventArgs { public string Token { get; set; } }
    public class MessageReceivedEventArgs : EventArgs { public FirebaseMessage Message { get; set; } }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
