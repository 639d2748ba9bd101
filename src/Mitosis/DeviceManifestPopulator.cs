/*
 * Reads the shipping manifest first because its epoch time is stamped onto the device manifest,
 * which is saved back before the in-memory manifest is built from both. Shipped entries are
 * converted into InternalManifest entries, downloaded entries are added after them as they are,
 * and the whole is sorted once at the end.
 */
namespace Mitosis
{
    /// <summary>
    /// Builds the InternalManifest from the bundles shipped with the app (Resources
    /// Deployment/ShippingManifest) and those downloaded to the device (DeviceManifest.json, which is
    /// created on first run); a downloaded entry replaces a shipped one of the same id. Sets
    /// ManifestManager.DeviceManifest.
    /// </summary>
    public static class DeviceManifestPopulator
    {
        public static InternalManifest GenerateManifest()
        {
            ShippingManifestModel shippingManifest = DataManager.LoadJsonResource<ShippingManifestModel>(ManifestManager.SHIPPING_MANIFEST);

            DeviceManifestModel deviceManifest = null;
            if (DataManager.DeviceFileExists(ManifestManager.DEVICE_MANIFEST))
            {
                deviceManifest = DataManager.LoadJsonFromDevice<DeviceManifestModel>(ManifestManager.DEVICE_MANIFEST);
            }
            // Covers both a missing file and a file whose load yields null; either way an empty
            // model is used.
            if (deviceManifest == null)
            {
                deviceManifest = new DeviceManifestModel();
            }
            deviceManifest.ShippedEpochTime = shippingManifest.EpochTime;
            // Saved before anything else is built, so the device file carries the current shipped
            // epoch even when nothing has been downloaded.
            DataManager.SaveJsonToDevice(deviceManifest, ManifestManager.DEVICE_MANIFEST);
            ManifestManager.DeviceManifest = deviceManifest;

            InternalManifest manifest = new InternalManifest();
            manifest.ShippedEpochTime = deviceManifest.ShippedEpochTime;
            manifest.ServerEpochTime = deviceManifest.ServerEpochTime;

            foreach (ShippingManifestModel.BundleEntry shipped in shippingManifest.Entries)
            {
                InternalManifest.BundleEntry entry = new InternalManifest.BundleEntry(shipped.BundleId, shipped.Priority, true, DeviceManifestModel.INTERNAL);
                entry.Dependencies = shipped.Dependencies;
                entry.Hash = shipped.Hash;
                // Every shipped entry takes the shipping manifest's single epoch time, not one of
                // its own.
                entry.EpochTime = shippingManifest.EpochTime;
                manifest.AddBundleEntry(entry);
            }

            // Added after all shipped entries, so a downloaded entry is the later of two with the
            // same id.
            foreach (DeviceManifestModel.BundleEntry downloaded in deviceManifest.Entries)
            {
                manifest.AddBundleEntry(downloaded);
            }

            manifest.SortAll();
            return manifest;
        }
    }
}
