/*
 * Runs session start, player data saving, event logging and failure cases against a local game
 * server that each test starts, with Services bringing up the app managers pointed at it. Each
 * test starts a session through StartSessionTask. It then checks the client managers against what
 * the server recorded: users, sessions, player data and events. Before starting a session a second
 * time, tests clear NetworkManager.SessionValid. Dispose stops the services before the server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mitosis;
using Xunit;
using Item = MiderelInventoryConstants.InventoryItemType;

namespace Game.Tests.Data
{
    public class SessionTests : System.IDisposable
    {
        readonly GameServer.Server _server = new GameServer.Server();

        public SessionTests() { _server.Start(0); }

        public void Dispose() { Services.Stop(); _server.Stop(); }

        [Fact]
        public void StartSessionCreatesAUserAndStartsASession()
        {
            Services.Start(_server);
            StartSessionTask task = Services.StartSession();

            Assert.Equal(TaskUtil.FinishingState.Successful, task.FinishingState);
            // A first start with no saved player makes the server create exactly one user, and the
            // player model takes that user's ID and token.
            GameServer.UserRecord user = Assert.Single(_server.Users);
            Assert.Equal(user.Id.ToString(), PlayerDataManager.BasePlayerModel.PlayerID);
            Assert.Equal(user.Token, PlayerDataManager.BasePlayerModel.GetMitosisAccessToken());
            Assert.Equal(user.Id, Assert.Single(_server.Sessions).UserId);
            Assert.Equal(NetworkManager.SessionType.Online, NetworkManager.Session);
            Assert.True(NetworkManager.Online);
        }
    
        /// <summary>
        /// Fetched on each access, so it reflects whatever model the data manager holds after a
        /// load or a new session.
        /// </summary>
        static MiderelPlayerModel Player { get { return PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>(); } }

        [Fact]
        public void SavedPlayerDataReadsBackFromTheDeviceAndFromTheServer()
        {
            Services.Start(_server);
            Services.StartSession();
            Player.IncreaseAmount(Item.Coins, 250);
            PlayerDataManager.Instance.SaveData(false);
            // The upload is asynchronous, so RunUntil keeps running frames until the server holds
            // player data for user 1.
            Services.RunUntil(() => _server.PlayerData(1) != null);

            string file = File.ReadAllText(DataManager.GetFullDevicePath(PlayerDataManager.FILENAME_PLAYER_DATA));
            // Encryption is on by default in Services.Start, so the inventory key never shows as
            // readable text in the device file.
            Assert.DoesNotContain("InventoryData", file);
            ulong saved = Player.TotalAmount(Item.Coins);
            Player.IncreaseAmount(Item.Coins, 1);
            PlayerDataManager.Instance.Load();
            // Load restores the saved amount and discards the extra coin that was never saved.
            Assert.Equal(saved, Player.TotalAmount(Item.Coins));

            // The next session brings the server's copy over a device copy that lost the coins.
            Player.DecreaseAmount(Item.Coins, saved);
            // Only the device copy is overwritten: its coins drop to saved minus saved, which is
            // 0, while the server keeps the saved amount.
            PlayerDataManager.Instance.SaveToLocal();
            NetworkManager.SessionValid.SetValue(false);
            Services.StartSession();
            Assert.Equal(NetworkManager.SessionType.Online, NetworkManager.Session);
            // The second start opens a new session on the server for the same player ID 1, and the
            // coins come back at the server's amount.
            Assert.Equal(2, _server.Sessions.Count);
            Assert.Equal(saved, Player.TotalAmount(Item.Coins));
            Assert.Equal("1", Player.PlayerID);
        }

        [Fact]
        public void BufferedEventsArriveAtTheServer()
        {
            Services.Start(_server);
            NetworkManager.LogEvent("misc", new Dictionary<string, object> { { "nameMinor", "before_session" } });
            // Logged before any session exists, the event is held on the client and not sent to
            // the server.
            Assert.Empty(_server.Events.Where(e => e.Name == "misc" && (string)e.Data["nameMinor"] == "before_session"));

            Services.StartSession();
            NetworkManager.LogEvent("misc", new Dictionary<string, object> { { "nameMinor", "in_session" } });
            Assert.True(Services.RunUntil(() => _server.Events.Any(e => (string)e.Data["nameMinor"] == "in_session")));
            // Once the session has started, the held event reaches the server exactly once, along
            // with the new one.
            Assert.Single(_server.Events, e => (string)e.Data["nameMinor"] == "before_session");
        }
    
        [Fact]
        public void WithNoServerAKnownPlayerPlaysOfflineAndANewOneWaitsForTheServer()
        {
            // ClosedPort binds a free loopback port and releases it at once, so requests to it
            // find no listener. With a known player ID, the session task still succeeds, but
            // offline.
            int port = Services.ClosedPort();
            Services.Start("http://127.0.0.1:" + port);
            Player.PlayerID = "7";
            Assert.Equal(TaskUtil.FinishingState.Successful, Services.StartSession().FinishingState);
            Assert.Equal(NetworkManager.SessionType.Offline, NetworkManager.Session);
            Assert.False(NetworkManager.Online);

            Player.PlayerID = string.Empty;
            NetworkManager.SessionValid.SetValue(false);
            var task = new StartSessionTask("SessionTask");
            task.Start();
            Services.RunUntil(() => false, 900);
            // Without a player ID the task does not settle for offline: after 900 frames it is
            // still unfinished.
            Assert.Equal(TaskUtil.FinishingState.NotFinished, task.FinishingState);

            using (var late = new GameServer.Server())
            {
                late.Start(port);
                // A server started later on the same port lets the waiting task finish online and
                // create the player's user.
                Assert.True(Services.RunUntil(() => task.FinishingState == TaskUtil.FinishingState.Successful));
                Assert.Equal(NetworkManager.SessionType.Online, NetworkManager.Session);
                Assert.Equal(Assert.Single(late.Users).Id.ToString(), Player.PlayerID);
            }
        }
    
        [Fact]
        public void AnExpiredSessionTokenStartsANewSession()
        {
            Services.Start(_server);
            Services.StartSession();
            // The server now rejects the session that was just started, so the next save is
            // refused.
            _server.ExpireSessions();

            PlayerDataManager.Instance.SaveData(false);
            // The refused save makes the client open a second session, but that save is not
            // stored, so a second SaveData is needed before user 1 has player data.
            Assert.True(Services.RunUntil(() => _server.Sessions.Count == 2 && NetworkManager.SessionValid));
            Assert.Null(_server.PlayerData(1));
            PlayerDataManager.Instance.SaveData(false);
            Assert.True(Services.RunUntil(() => _server.PlayerData(1) != null));
        }
    
        [Fact]
        public void AUserTokenTheServerDoesNotKnowIsDroppedAndTheNextStartMakesANewUser()
        {
            Services.Start(_server);
            Player.PlayerID = "9";
            Player.SetMitosisAccessToken("token-of-another-server");

            // A player ID paired with a token this server does not know still finishes the task,
            // but offline, and the token is cleared.
            Assert.Equal(TaskUtil.FinishingState.Successful, Services.StartSession().FinishingState);
            Assert.Equal(NetworkManager.SessionType.Offline, NetworkManager.Session);
            Assert.Equal(string.Empty, Player.GetMitosisAccessToken());

            NetworkManager.SessionValid.SetValue(false);
            // With the token empty, the next start creates a fresh user and an online session that
            // holds that user's token.
            Services.StartSession();
            Assert.Equal(NetworkManager.SessionType.Online, NetworkManager.Session);
            Assert.Equal(Assert.Single(_server.Users).Token, Player.GetMitosisAccessToken());
        }
    }
}
