/*
 * Tests gifting between the local player and a second player on a local game server. The
 * constructor starts the server, brings the services up against it, and requires the session to
 * start successfully. The peer posts gifts and requests straight to the server. The local side
 * sends through GiftingManager and learns of incoming items by refreshing or by requesting a
 * session. Accepting a request answers it with a gift back. Frames run until the asynchronous
 * server replies show up.
 */
using System.Linq;
using Mitosis;
using Quavinix;
using Xunit;
using Item = MiderelInventoryConstants.InventoryItemType;
using Game.Tests.Data;

namespace Game.Tests.Ads
{
    public class GiftingTests : System.IDisposable
    {
        readonly GameServer.Server _server = new GameServer.Server();

        public GiftingTests()
        {
            _server.Start(0);
            Social.Start(_server);
            Assert.Equal(TaskUtil.FinishingState.Successful, Services.StartSession().FinishingState);
        }

        public void Dispose() { Services.Stop(); _server.Stop(); }

        [Fact]
        public void SendGiftReachesTheServerAndASessionsGiftsRaiseGiftCount()
        {
            var peer = new Peer(_server);
            string sentItem = null;
            int sentTo = 0;
            // The callback reports the item name and recipient of a send; a non-null item marks
            // that the reply has come in.
            GiftingManager.Instance.SendGiftCallback += (item, id) => { sentItem = item; sentTo = id; };

            // HEART_GIFT goes out under the item name "Hearts".
            GiftingManager.Instance.SendGift(MiderelGiftingManager.HEART_GIFT, peer.Id);
            Assert.True(Services.RunUntil(() => sentItem != null));

            Assert.Equal(("Hearts", peer.Id), (sentItem, sentTo));
            GameServer.GiftRecord gift = Assert.Single(_server.Gifts);
            // A sent gift is stored with IsRequest false, which sets it apart from a request.
            Assert.Equal((Social.PlayerId, peer.Id, "Hearts", false), (gift.SenderId, gift.RecipientId, gift.Item, gift.IsRequest));

            // The peer's gift and request to this player are counted only once a new session is
            // requested, so the test waits for that request's callback.
            peer.Send("/gifts", Social.PlayerId, "Coins", 50);
            peer.Send("/requests", Social.PlayerId, "Hearts");
            bool done = false;
            NetworkManager.Instance.RequestSession(0, task => done = true);
            Assert.True(Services.RunUntil(() => done));

            Assert.Equal(1, (int)GiftingManager.Instance.GiftCount);
            Assert.Equal(1, (int)GiftingManager.Instance.RequestCount);
        }

        [Fact]
        public void AFailedSendReportsAnEmptyItem()
        {
            string sentItem = null;
            GiftingManager.Instance.SendGiftCallback += (item, id) => sentItem = item;

            // 999 is not the id of any player this test creates, so the send fails.
            GiftingManager.Instance.SendRequest(MiderelGiftingManager.HEART_GIFT, 999);

            Assert.True(Services.RunUntil(() => sentItem != null));
            // On failure the callback gets an empty string rather than staying null, and the
            // server stores nothing.
            Assert.Equal(string.Empty, sentItem);
            Assert.Empty(_server.Gifts);
        }

        [Fact]
        public void AcceptingAGiftAddsItsItemAndAnsweringARequestSendsItBack()
        {
            var peer = new Peer(_server);
            // Only a friendship makes the peer appear in Friends, where sending a gift is allowed.
            _server.MakeFriends(Social.PlayerId, peer.Id);
            peer.Send("/gifts", Social.PlayerId, "Coins", 50);
            peer.Send("/requests", Social.PlayerId, "Hearts");
            GiftingManager gifting = GiftingManager.Instance;

            gifting.Refresh();
            Assert.True(Services.RunUntil(() => gifting.GiftCount == 1 && gifting.RequestCount == 1 && gifting.Friends.Count == 1));
            Assert.True(gifting.Friends[peer.Id].CanSendGift);

            ulong coins = Social.Player.TotalAmount(Item.Coins);
            GiftModel coinGift = gifting.Gifts.Single(g => g.Type == GiftModel.GiftType.Object);
            // Offline the server could not take the gift back, so it is not accepted.
            NetworkManager.InternetConnected.SetValue(false);
            Assert.False(gifting.AcceptGift(coinGift));
            Assert.Equal(coins, Social.Player.TotalAmount(Item.Coins));
            NetworkManager.InternetConnected.SetValue(true);

            Assert.True(gifting.AcceptGift(coinGift));
            Assert.Equal(coins + 50, Social.Player.TotalAmount(Item.Coins));
            Assert.Equal(0, (int)gifting.GiftCount);

            // The only item left is the request. Accepting it clears it and sends Hearts back to
            // the peer as a plain gift.
            Assert.True(gifting.AcceptGift(gifting.Gifts.Single()));
            Assert.Equal(0, (int)gifting.RequestCount);
            // The answer reaches the server asynchronously, so frames run until a single record
            // sent by this player is left.
            Assert.True(Services.RunUntil(() => _server.Gifts.Count == 1 && _server.Gifts[0].SenderId == Social.PlayerId));
            GameServer.GiftRecord answer = Assert.Single(_server.Gifts);
            Assert.Equal((Social.PlayerId, peer.Id, "Hearts", false), (answer.SenderId, answer.RecipientId, answer.Item, answer.IsRequest));
        }

        [Fact]
        public void HeartGiftsAreAcceptedOnlyUpToFiveHearts()
        {
            var peer = new Peer(_server);
            peer.Send("/gifts", Social.PlayerId, "Hearts");
            peer.Send("/gifts", Social.PlayerId, "Hearts");
            GiftingManager gifting = GiftingManager.Instance;
            gifting.Refresh();
            Assert.True(Services.RunUntil(() => gifting.GiftCount == 2));

            // The player starts at five lives, the cap, so a heart gift is refused and both gifts
            // stay pending.
            Assert.Equal(5ul, Social.Player.TotalAmount(Item.Lives));
            Assert.False(gifting.AcceptGift(gifting.Gifts[0]));
            Assert.Equal(2, (int)gifting.GiftCount);

            // With one life spent, one heart brings the total back to five and the next is refused
            // again. The server then ends with a single gift record.
            Social.Player.DecreaseAmount(Item.Lives, 1);
            Assert.True(gifting.AcceptGift(gifting.Gifts[0]));
            Assert.Equal(5ul, Social.Player.TotalAmount(Item.Lives));
            Assert.False(gifting.AcceptGift(gifting.Gifts[0]));
            Assert.True(Services.RunUntil(() => _server.Gifts.Count == 1));
        }
    }
}
