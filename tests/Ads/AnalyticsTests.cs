/*
 * Checks analytics against a local game server started on port 0. A session start must reach both
 * the server's event store and its SignalFox table, and a second start soon after must add
 * nothing. A generic event logged before any session must be held back until the session starts.
 * Each test starts its own server and points the services at it; Dispose stops both.
 */
using System.Linq;
using Mitosis;
using Xunit;
using Game.Tests.Data;

namespace Game.Tests.Ads
{
    public class AnalyticsTests : System.IDisposable
    {
        readonly GameServer.Server _server = new GameServer.Server();

        public AnalyticsTests()
        {
            _server.Start(0);
            Social.Start(_server);
        }

        public void Dispose() { Services.Stop(); _server.Stop(); }

        [Fact]
        public void ASessionStartReachesTheEventsStoreAndSignalFox()
        {
            Services.StartSession();

            AnalyticsHelper.TryLogSessionStart(Social.Player, false);

            // Both stores get the event asynchronously, so frames run until each one holds it.
            Assert.True(Services.RunUntil(() => _server.Events.Any(e => e.Name == "session") && _server.SignalFoxEvents.Any(e => e.Table == "session")));
            GameServer.EventRecord stored = _server.Events.Single(e => e.Name == "session");
            Assert.Equal(Social.PlayerId, stored.UserId);
            Assert.Equal(Social.PlayerId.ToString(), (string)stored.Data["uid"]);
            // 1200 coins and an int_value_2 of 5 are the values the test expects for the fresh
            // default player.
            Assert.Equal(1200, (int)stored.Data["totalCoins"]);
            GameServer.SignalFoxRecord signalFox = _server.SignalFoxEvents.Single(e => e.Table == "session");
            Assert.Equal(Social.PlayerId.ToString(), (string)signalFox.Data["uid"]);
            Assert.Equal(5, (int)signalFox.Data["int_value_2"]);

            // Within 30 minutes of the last one, a start is not a new session.
            AnalyticsHelper.TryLogSessionStart(Social.Player, false);
            // The condition never holds, so this just runs 30 frames, giving any second send time
            // to arrive before the counts are checked.
            Services.RunUntil(() => false, 30);
            Assert.Single(_server.Events, e => e.Name == "session");
            Assert.Single(_server.SignalFoxEvents, e => e.Table == "session");
        }

        [Fact]
        public void EventsLoggedBeforeTheSessionGoOutWhenItStarts()
        {
            AnalyticsHelper.LogGenericEvent("ads", "rewarded", "Coins", "25");
            // Thirty frames with no session must deliver nothing to the server.
            Services.RunUntil(() => false, 30);
            Assert.Empty(_server.Events);

            Services.StartSession();

            Assert.True(Services.RunUntil(() => _server.Events.Any(e => e.Name == "misc")));
            GameServer.EventRecord misc = _server.Events.Single(e => e.Name == "misc");
            Assert.Equal(("ads", "rewarded", "25"), ((string)misc.Data["nameMajor"], (string)misc.Data["nameMinor"], (string)misc.Data["payloadValue"]));
            // Starting the session also sends the install and init events.
            Assert.Contains(_server.Events, e => e.Name == "install");
            Assert.Contains(_server.SignalFoxEvents, e => e.Table == "init");
        }
    }
}
