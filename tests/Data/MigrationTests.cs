/*
 * Feeds old-format player saves through the save data migration and checks the resulting player
 * model. Load starts the services against a closed local port with plain JSON, writes the raw save
 * as the device player file, loads it together with the global meta, match-3 and task data, and
 * returns the concrete player model. The tests then pass that model to MigratePlayerData by
 * reference. The third test instead writes the save and launches the app offline twice on the kept
 * persistent data path, checking both the live model and the file on the device after each launch.
 */
using Mitosis;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Data
{
    public class MigrationTests : System.IDisposable
    {
        /// <summary>
        /// Runs after every test, including the offline test that already stopped its services
        /// once; Stop checks each manager instance before disposing it.
        /// </summary>
        public void Dispose() { Services.Stop(); }

        // A save written by version 0.4: tasks as a tree (current tasks and completed subtasks as
        // objects, with the scores of the boards played for them), no boards of its own, and the
        // unlock of task 1.3, since deleted, still to show.
        const string SaveV04 = @"{
            ""ClientSaveDataVersion"": ""0.4"", ""PlayerID"": ""12"",
            ""PendingUnlockTaskUI"": [ { ""TaskID"": { ""Zone"": 1, ""Task"": 3, ""Key"": ""1.3"" } } ],
            ""CurrentTasks"": [ { ""Key"": ""1.1"", ""Value"": { ""TaskID"": { ""Zone"": 1, ""Task"": 1, ""Key"": ""1.1"" } } } ],
            ""CompletedTasks"": [
                { ""TaskID"": { ""Key"": ""1.0"" }, ""SubTaskID"": { ""SubTask"": 0, ""Key"": ""0"" }, ""HighScore"": 500, ""Stars"": 2 },
                { ""TaskID"": { ""Key"": ""1.1"" }, ""SubTaskID"": { ""SubTask"": 0, ""Key"": ""0"" }, ""HighScore"": 300, ""Stars"": 3 } ]
        }";

        static MiderelPlayerModel Load(string save)
        {
            // No server listens on the closed port, so nothing is fetched from a backend.
            // Encryption is off, so the save below is written as plain JSON.
            Services.Start("http://127.0.0.1:" + Services.ClosedPort(), encrypt: false);
            DataManager.SaveJsonToDevice(JObject.Parse(save), PlayerDataManager.FILENAME_PLAYER_DATA);
            PlayerDataManager.Instance.Load();
            // The global data is loaded after the player, so the migration the tests run next has
            // the meta, match-3 and task tables in place.
            GlobalGameDataManager.LoadMetaGlobalData();
            GlobalGameDataManager.LoadMatch3GlobalData();
            GlobalGameDataManager.LoadMetaTasksData();
            return PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        }

        [Fact]
        public void AVersion04SaveMigratesThroughEveryStep()
        {
            var player = Load(SaveV04);
            // Even before migration the loader reads the old tree into plain task keys: the
            // current task and the pending unlock come back as "1.1" and "1.3".
            Assert.Equal(new[] { "1.1" }, player.CurrentTasks);
            Assert.Equal(new[] { "1.3" }, player.PendingUnlockTaskUI);
            BaseManager<MiderelSaveDataMigrationManager>.Instance.MigratePlayerData(ref player);

            Assert.Equal(Application.version, player.ClientSaveDataVersion);
            Assert.True(player.MigratedToLinear);
            // The first board is always given (3 stars), with the score of the task mapped to it; the next board is active.
            BoardCompleteModel board = player.CompletedBoards["zone01-level-001"];
            Assert.Equal((3, 500), (board.Stars, board.Score));
            // Board 2 becomes active, task 1.1 stays current and quest_1 is the active quest. The
            // pending unlock of the deleted task 1.3 is dropped.
            Assert.Equal("zone01-level-002", player.CurrentActiveBoardGUID);
            Assert.Equal(new[] { "1.1" }, player.CurrentTasks);
            Assert.Equal("quest_1", player.CurrentActiveQuestGUID);
            Assert.Empty(player.PendingUnlockTaskUI);
        }

        [Fact]
        public void ACurrentTaskSinceDeletedMigratesAndLeftoverGoldComesBackOnce()
        {
            // The two replacements turn the current task into the deleted 1.3, in its TaskID and
            // in its key alike. Migration then moves it to 1.2.
            var player = Load(SaveV04.Replace("\"Task\": 1, \"Key\": \"1.1\" }", "\"Task\": 3, \"Key\": \"1.3\" }").Replace("\"Key\": \"1.1\", \"Value\"", "\"Key\": \"1.3\", \"Value\""));
            BaseManager<MiderelSaveDataMigrationManager>.Instance.MigratePlayerData(ref player);
            Assert.Equal(new[] { "1.2" }, player.CurrentTasks);

            // Version 0.5 kept the gold spent on each task: what pays for no further subtask comes back as crystals.
            player = Load("{ \"ClientSaveDataVersion\": \"0.5\", \"PlayerID\": \"12\", \"CompletedTasks\": { \"1.0\": 1, \"1.1\": 1 } }");
            BaseManager<MiderelSaveDataMigrationManager>.Instance.MigratePlayerData(ref player);
            Assert.Equal(1ul, player.TotalAmount("Crystals"));
        }

        [Fact]
        public void AVersion04SaveLaunchedOfflinePlaysMigratedAndStaysMigrated()
        {
            // Encryption is left at its default here, so the old save is written encrypted.
            Services.Start("http://127.0.0.1:" + Services.ClosedPort());
            DataManager.SaveJsonToDevice(JObject.Parse(SaveV04), PlayerDataManager.FILENAME_PLAYER_DATA);
            // The persistent data path is kept so that both launches find the same save after
            // these services stop.
            string saved = Application.persistentDataPath;
            Services.Stop();

            // The second pass reads whatever the first launch left on the device, so it checks
            // that the stored save still holds the migrated values.
            for (int launchNumber = 0; launchNumber < 2; launchNumber++)
            {
                using (var offline = new App.Launch(withServer: false, persistent: saved))
                {
                    offline.Start();
                    Assert.True(offline.Play());
                    // With nothing listening, the session is offline, so the migrated player comes
                    // from the device save alone.
                    Assert.Equal(NetworkManager.SessionType.Offline, NetworkManager.Session);
                    Assert.True(App.Launch.Loaded("Zone_1"));
                    // What plays and what the device holds for the next launch.
                    foreach (var player in new[] { PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>(),
                        DataManager.LoadJsonFromDevice<MiderelPlayerModel>(PlayerDataManager.FILENAME_PLAYER_DATA) })
                    {
                        Assert.Equal(Application.version, player.ClientSaveDataVersion);
                        BoardCompleteModel board = player.CompletedBoards["zone01-level-001"];
                        Assert.Equal((3, 500), (board.Stars, board.Score));
                        Assert.Equal("quest_1", player.CurrentActiveQuestGUID);
                    }
                }
            }
        }
    }
}
