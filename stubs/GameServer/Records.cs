// Stand-in for the game's backend server (not the real one): the records it keeps in memory.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class UserRecord
    {
        public int Id;
        public string Token;
        public DateTime Created;
        public DateTime Updated;
        public string Name = string.Empty;
        public string Email = string.Empty;
        public string FacebookId = string.Empty;
        public JArray Devices = new JArray();
        // The "data" object of the last UserData PUT (a MiderelPlayerModel as the client serialized it).
        public JToken PlayerData;
    }

    public class SessionRecord
    {
        public string Token;
        public int UserId;
        public DateTime Created;
        public DateTime Expires;
        public JObject Device;
    }

    // A gift (GiftsEndpoint) or a request for one (RequestsEndpoint); it stays until its recipient deletes it.
    public class GiftRecord
    {
        public int Id;
        public bool IsRequest;
        public int SenderId;
        public int RecipientId;
        public string Item = string.Empty;
        public int Quantity;
        public string Message = string.Empty;
        public DateTime Created;
    }

    public class PurchaseRecord
    {
        public int UserId;
        public string Receipt;
        public string TransactionId;
        public string ProductId;
        public string OrderId;
        public DateTime Received;
    }

    public class EventRecord
    {
        public int UserId;
        public string Name;
        public string Timestamp;
        public JToken Data;
    }

    public class SignalFoxRecord
    {
        public string Table;
        public string Authorization;
        public JToken Data;
    }

    // One entry of the session's "manifests" (SessionEndpointModel.SessionManifestModel).
    public class ManifestEntry
    {
        public int id;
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
}
