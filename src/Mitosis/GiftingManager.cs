using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mitosis
{
    /// <summary>
    /// The player's gifts, requests and friends, kept from the Gifts, Requests and Friends
    /// endpoints. The list responses reach UpdateGifts, UpdateRequests and UpdateFriends through
    /// the payload handlers the network manager registers; the session start hands over its gifts
    /// and requests through Refresh(gifts, requests).
    /// </summary>
    public class GiftingManager : BaseManager<GiftingManager>
    {
        public ObservableValue<int> GiftCount = new ObservableValue<int>(0);
        public ObservableValue<int> RequestCount = new ObservableValue<int>(0);

        /// <summary>
        /// Friends by their numeric user id.
        /// </summary>
        public Dictionary<int, FriendModel> Friends = new Dictionary<int, FriendModel>();

        /// <summary>
        /// The inbox: gifts (GiftType.Object) and requests (GiftType.Request) waiting to be accepted.
        /// </summary>
        public List<GiftModel> Gifts = new List<GiftModel>();

        /// <summary>
        /// Fires once per SendGift or SendRequest with the item and the recipient; the item is empty
        /// when the send failed.
        /// </summary>
        public event Action<string, int> SendGiftCallback;

        protected override void CustomDispose()
        {
        }

        public void SendGift(string item, int id)
        {
            Send(NetworkManager.NetworkEndpoints.Gifts(), item, id);
        }

        public void SendRequest(string item, int id)
        {
            Send(NetworkManager.NetworkEndpoints.Requests(), item, id);
        }

        private void Send(string endpoint, string item, int id)
        {
            GiftsEndpointModel.Request request = new GiftsEndpointModel.Request();
            request.recipient = id;
            request.quantity = 1;
            request.item = item;

            NetworkManager.POST<GiftsEndpointModel.GiftResponseModel>(endpoint, NetworkManager.APITokenType.Session_Token,
                JsonConvert.SerializeObject(request), 0, (task) =>
                {
                    bool sent = task.FinishingState == TaskUtil.FinishingState.Successful;
                    if (SendGiftCallback != null)
                    {
                        SendGiftCallback(sent ? item : string.Empty, id);
                    }
                });
        }

        /// <summary>
        /// Asks the server for the inbox and the friend list. Needs an online session.
        /// </summary>
        public void Refresh()
        {
            if (!NetworkManager.Online)
            {
                return;
            }

            NetworkManager.GET<GiftsEndpointModel.GiftListResponse>(NetworkManager.NetworkEndpoints.Gifts(), NetworkManager.APITokenType.Session_Token, 0);
            NetworkManager.GET<GiftsEndpointModel.GiftListResponse>(NetworkManager.NetworkEndpoints.Requests(), NetworkManager.APITokenType.Session_Token, 0);
            NetworkManager.GET<FriendsEndpointModel.FriendsListResponseModel>(NetworkManager.NetworkEndpoints.Friends(), NetworkManager.APITokenType.Session_Token, 0);
        }

        public void Refresh(GiftsEndpointModel.GiftResponseModel[] gifts, GiftsEndpointModel.GiftResponseModel[] requests)
        {
            UpdateGifts(gifts);
            UpdateRequests(requests);
        }

        public void UpdateGifts(GiftsEndpointModel.GiftResponseModel[] items)
        {
            ReplaceInbox(GiftModel.GiftType.Object, items);
            GiftCount.Value = Gifts.FindAll(g => g.Type == GiftModel.GiftType.Object).Count;
        }

        public void UpdateRequests(GiftsEndpointModel.GiftResponseModel[] items)
        {
            ReplaceInbox(GiftModel.GiftType.Request, items);
            RequestCount.Value = Gifts.FindAll(g => g.Type == GiftModel.GiftType.Request).Count;
        }

        private void ReplaceInbox(GiftModel.GiftType type, GiftsEndpointModel.GiftResponseModel[] items)
        {
            Gifts.RemoveAll(g => g.Type == type);
            if (items != null)
            {
                foreach (GiftsEndpointModel.GiftResponseModel item in items)
                {
                    Gifts.Add(new GiftModel(type, item));
                }
            }
        }

        public void UpdateFriends(FriendsEndpointModel.FriendResponseModel[] items)
        {
            Friends.Clear();
            if (items != null)
            {
                foreach (FriendsEndpointModel.FriendResponseModel item in items)
                {
                    Friends[item.id] = new FriendModel(item);
                }
            }
        }

        /// <summary>
        /// Accepts one inbox entry: the game processes it (ProcessGiftAccept), it leaves the inbox
        /// and the server deletes it. Refused (the entry stays) without an online session, which the
        /// delete needs, or for a gift whose item has no accepts left (GetGiftAcceptCount).
        /// </summary>
        public bool AcceptGift(GiftModel gift)
        {
            if (!NetworkManager.Online || gift.Type == GiftModel.GiftType.Object && GetGiftAcceptCount(gift.Data.item) <= 0)
            {
                return false;
            }

            ProcessGiftAccept(gift);

            Gifts.Remove(gift);
            string endpoint;
            if (gift.Type == GiftModel.GiftType.Object)
            {
                GiftCount.Value = GiftCount - 1;
                endpoint = NetworkManager.NetworkEndpoints.Gifts();
            }
            else
            {
                RequestCount.Value = RequestCount - 1;
                endpoint = NetworkManager.NetworkEndpoints.Requests();
            }

            NetworkManager.DELETE<GiftsEndpointModel.GiftListResponse>(endpoint + "/" + gift.Data.id, NetworkManager.APITokenType.Session_Token, 0);
            return true;
        }

        /// <summary>
        /// How many more gifts of the item may be accepted now. No limit here.
        /// </summary>
        protected virtual int GetGiftAcceptCount(string itemName)
        {
            return int.MaxValue;
        }

        /// <summary>
        /// What accepting does for the game (e.g. adding the item to the inventory). Nothing here.
        /// </summary>
        protected virtual void ProcessGiftAccept(GiftModel gift)
        {
        }
    }
}
