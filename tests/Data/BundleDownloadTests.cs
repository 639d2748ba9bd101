/*
 * Checks that a remote bundle download stage completes end to end against a local game server. The
 * constructor registers two stage-0 manifest entries with the same hash, points the server at the
 * test CDN folder and starts it. The test then starts the services and a session, runs a
 * download-stage task until it succeeds, and checks the device manifest and the downloaded
 * bundle's JSON. Dispose stops the services before the server.
 */
using System.Collections.Generic;
using System.IO;
using Mitosis;
using Xunit;

namespace Game.Tests.Data
{
    public class BundleDownloadTests : System.IDisposable
    {
        const string Hash = "5d41402abc4b2a76b9719d911017c592";
        readonly GameServer.Server _server = new GameServer.Server();

        public BundleDownloadTests()
        {
            // The server reads the CDN content it serves from tests/Data/Cdn under the repository
            // root.
            _server.CdnRoot = Path.Combine(Engine.RepoRoot, "tests", "Data", "Cdn");
            _server.Manifests.Add(new GameServer.ManifestEntry { id = 1, bundleId = "m3bzone02", remotePath = "/m3bzone02", downloadStage = 0, hash = Hash });
            _server.Manifests.Add(new GameServer.ManifestEntry { id = 2, bundleId = "m3bzone03", remotePath = "/m3bzone03", downloadStage = 0, hash = Hash });
            _server.Start(0);
        }

        public void Dispose() { Services.Stop(); _server.Stop(); }

        [Fact]
        public void ABundleListedByTheSessionDownloadsAndItsStageCompletes()
        {
            Services.Start(_server);
            RemoteAssetBundleCache cache = MitosisApp.Instance.remoteAssetBundleCache;
            Services.StartSession();
            // Starting a session alone does not complete stage 0; only the stage task below brings
            // it to complete.
            Assert.False(cache.HasDownloadedAllBundlesInStage(0));

            var stage = new WaitForDownloadStageTask("Download Bundles", cache, 0);
            stage.Start();
            Assert.True(Services.RunUntil(() => stage.FinishingState == TaskUtil.FinishingState.Successful));

            // The bundle missing from the CDN does not hold the stage back, and is not recorded.
            Assert.Null(ManifestManager.DeviceManifest.FindEntry("m3bzone03"));
            // The device manifest stores the hash the server's manifest listed for the bundle.
            Assert.Equal(Hash, ManifestManager.DeviceManifest.FindEntry("m3bzone02").Hash);
            AssetManager.LoadBundle("m3bzone02");
            Assert.Equal("Zone_2", AssetManager.LoadJson<Dictionary<string, string>>("m3bzone02", "ZoneInfo")["Zone"]);
        }
    }
}
