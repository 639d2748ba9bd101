/*
 * Defines the gift endpoint's request and response shapes, plus two handlers that pass received
 * gift lists to GiftingManager. GiftPayloadHandler forwards the items as gifts, and
 * RequestPayloadHandler forwards items of the same response type as requests.
 */
using Mitosis;

// Serialized payload for GiftsEndpoint end point of service
    public class GiftsEndpointModel
    {
        // REQUEST PAYLOADS
        public class Request
        {
            public int recipient;
            public int quantity = 0;
            public string item = string.Empty;
            public string message = string.Empty;
        }

        // RESPONSE PAYLOADS
        public class GiftResponseModel : GenericResponse
        {
            /// <summary>
            /// The recipient and sender share the GiftSenderModel shape of id, name and icon.
            /// </summary>
            public GiftSenderModel recipient;
            public int quantity;
            public GiftSenderModel sender;
            /// <summary>
            /// Kept as the raw string the service sends.
            /// </summary>
            public string created = string.Empty;
            public string item = string.Empty;
            public string message = string.Empty;
        }

        public class GiftSenderModel
        {
            public int id;
            public string name = string.Empty;
            public string icon = string.Empty;
        }

        public class GiftListResponse : GenericResponse
        {
            public string created = string.Empty;
            public bool deleted = false;
            public int totalCount;
            public GiftResponseModel[] items;

            /// <summary>
            /// Appends created, updated, deleted and totalCount to the base text; updated is not
            /// declared here, so it comes from the base type.
            /// </summary>
            public override string ToString()
            {
                string updateString = base.ToString();
                return string.Format("{0}, created: {1}, updated: {2}, deleted: {3}, totalCount: {4}", updateString, created, updated, deleted, totalCount);
            }
        }

        // PAYLOAD HANDLERS
        /// <summary>
        /// Handles query for all gifts in players "inbox"  response payoad
        /// </summary>
        public class GiftPayloadHandler : IEndpointPayloadHandler
        {
            public void HandlePayload(IResponseData payload)
            {
                // The payload must be a GiftListResponse, because the as cast gives null for any
                // other type.
                GiftListResponse giftModel = payload as GiftListResponse;
                GiftingManager.Instance.UpdateGifts(giftModel.items);
            }
        }

        /// <summary>
        /// Handles query for send gift request response payoad
        /// </summary>
        public class RequestPayloadHandler : IEndpointPayloadHandler
        {
            public void HandlePayload(IResponseData payload)
            {
                // Reads the same GiftListResponse shape as GiftPayloadHandler but sends the items
                // to UpdateRequests.
                GiftListResponse giftModel = payload as GiftListResponse;
                GiftingManager.Instance.UpdateRequests(giftModel.items);
            }
        }
    }
