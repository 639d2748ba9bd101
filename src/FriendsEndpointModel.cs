using Mitosis;

// Serialized payload for FriendsEndpoint end point of service
public class FriendsEndpointModel
{
    // REQUEST PAYLOADS

    public class Request
    {

    }

    // RESPONSE PAYLOADS

    public class FriendsListResponseModel : GenericResponse
    {
        public int totalCount;
        public FriendResponseModel[] items;
    }

    public class FriendResponseModel
    {
        public int id;
        public string name = string.Empty;
        public string icon = string.Empty;
        public bool canSendGift = false;
        public bool canSendRequest = false;
    }

    // PAYLOAD HANDLERS
    /// <summary>
    /// Handles friend list response payoad
    /// </summary>
    public class PayloadHandler : IEndpointPayloadHandler
    {

        public void HandlePayload(IResponseData payload)
        {
			// A payload of another type becomes null here and throws on .items.
			FriendsListResponseModel serverFriendModel = payload as FriendsListResponseModel;
            // Hands the friend items to the gifting manager.
            GiftingManager.Instance.UpdateFriends(serverFriendModel.items);
        }
    }
}
