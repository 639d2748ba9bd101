/*
 * Exercises device storage through DataManager, which the constructor initializes with the local
 * editor server and bundle configs after resetting the engine. One test writes the same dictionary
 * first encrypted and then plain, and reads both back. The other builds the manifest from the
 * shipped bundles, adds two downloaded entries to the device manifest, saves it and rebuilds, then
 * checks how the entries stack for each bundle.
 */
using System.Collections.Generic;
using System.IO;
using Mitosis;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Game.Tests.Data
{
    public class DeviceDataTests
    {
        public DeviceDataTests()
        {
            Engine.Fresh();
            new GameObject("App").AddComponent<DataManager>();
            DataManager.Initialize(Core.EditorServerConfig.Local, Core.EditorBundleConfig.Local);
        }

        [Fact]
        public void JsonSavedToTheDeviceReadsBackEncryptedOrPlain()
        {
            var data = new Dictionary<string, int> { { "Coins", 120 }, { "Lives", 4 } };
            // Encryption is on in the loaded config, so the first save is encrypted and the key
            // "Coins" must not appear in the raw file text.
            Assert.True(DataManager.AppConfigModel.EncryptJsonOnDevice);
            DataManager.SaveJsonToDevice(data, "Encrypted.json");
            Assert.DoesNotContain("Coins", File.ReadAllText(DataManager.GetFullDevicePath("Encrypted.json")));
            Assert.Equal(data, DataManager.LoadJsonFromDevice<Dictionary<string, int>>("Encrypted.json"));

            DataManager.AppConfigModel.EncryptJsonOnDevice = false;
            DataManager.SaveJsonToDevice(data, "Plain.json");
            // With the flag off, the raw file is plain JSON that Json.NET parses directly, and
            // LoadJsonFromDevice still reads it back unchanged.
            Assert.Equal(120, JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(DataManager.GetFullDevicePath("Plain.json")))["Coins"]);
            Assert.Equal(data, DataManager.LoadJsonFromDevice<Dictionary<string, int>>("Plain.json"));
        }

        [Fact]
        public void ManifestJoinsShippedAndDownloadedBundles()
        {
            new GameObject("Manifest").AddComponent<ManifestManager>();
            ManifestManager.Initialize();
            // Initialize leaves a device manifest file on the device even though nothing has been
            // downloaded yet, so its entry list starts empty.
            Assert.True(DataManager.DeviceFileExists(ManifestManager.DEVICE_MANIFEST));
            Assert.Empty(ManifestManager.DeviceManifest.Entries);
            InternalManifest.BundleStack shipped = ManifestManager.Manifest.TryGetBundle("storedata");
            Assert.True(shipped.Stack[0].IsInternal);
            // Before any download, the joined manifest knows only shipped bundles, so eventsale is
            // absent.
            Assert.Null(ManifestManager.Manifest.TryGetBundle("eventsale"));

            // Downloaded: an extension of a shipped bundle, ranked above it, and a bundle of its own.
            ManifestManager.DeviceManifest.Entries.Add(new DeviceManifestModel.BundleEntry("storedata_easter", 5, false, "http://cdn/storedata_easter") { Hash = "a1" });
            ManifestManager.DeviceManifest.Entries.Add(new DeviceManifestModel.BundleEntry("eventsale", 0, false, "http://cdn/eventsale") { Hash = "b2" });
            DataManager.SaveJsonToDevice(ManifestManager.DeviceManifest, ManifestManager.DEVICE_MANIFEST);
            ManifestManager.Rebuild();

            InternalManifest.BundleStack stack = ManifestManager.Manifest.TryGetBundle("storedata");
            // After the rebuild the downloaded extension sits first in the stack, ahead of the
            // shipped storedata. Its extension ID is the part after the base name and underscore,
            // so storedata_easter gives easter.
            Assert.Equal(new[] { "storedata_easter", "storedata" }, stack.Stack.ConvertAll(e => e.FullBundleID));
            Assert.Equal("easter", stack.Stack[0].ExtensionID);
            Assert.False(stack.Stack[0].IsInternal);
            // A downloaded bundle with no shipped counterpart gets a stack of its own, whose top
            // entry carries the hash saved with it.
            Assert.Equal("b2", ManifestManager.Manifest.TryGetBundle("eventsale").Stack[0].Hash);
        }
    }
}
