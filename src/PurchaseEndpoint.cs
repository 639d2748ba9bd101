/*
 * Defines payload shapes for a purchase endpoint. The request carries one receipt string, and the
 * response lists purchased items with quantities, bundle ids and store order, transaction and
 * product ids.
 */
using Mitosis;

/// <summary>
/// Serialized payload for PurchaseEndpoint end point of service
/// </summary>
public class PurchaseEndpoint
{
    // REQUEST PAYLOADS
    public class Request
    {
        public string receipt = string.Empty;
    }

    // RESPONSE PAYLOADS
    public class PurchaseResponseItemData
    {
        public int quantity;
        public string bundleId = string.Empty;
        public string orderId = string.Empty;
        public string transactionId = string.Empty;
        public string productId = string.Empty;
    }

    public class Response : GenericResponse
    {
        public int totalCount;
        public PurchaseResponseItemData[] items;

        public override string ToString()
        {
            string updateString = base.ToString();
            // The items array is formatted through its default ToString, which prints the array
            // type name rather than the entries it holds.
            return string.Format("{0}, {1}, {2}", updateString, totalCount, items);
        }
    }

    // PAYLOAD HANDLERS
    public class PayloadHandler : IEndpointPayloadHandler
    {
        NetworkManager _networkManager;
        PlayerDataManager _playerDataManager;

        public void HandlePayload(IResponseData payload)
        {
            Response response = payload as Response;
        }
    }
}
