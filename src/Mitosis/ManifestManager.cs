/*
 * Keeps the app manifest in static state. Initialize builds the manifest with
 * DeviceManifestPopulator and then runs the singleton's CustomInitialize hook. Rebuild disposes
 * the current manifest and repeats Initialize. DeviceManifest is a separate static slot that is
 * set from outside.
 */
namespace Mitosis
{
    public class ManifestManager : BaseManager<ManifestManager>
    {
        public const string SHIPPING_MANIFEST = "Deployment/ShippingManifest";
        public const string DEVICE_MANIFEST = "DeviceManifest.json";
        private static InternalManifest manifest;
        public static InternalManifest Manifest { get { return manifest; } private set { manifest = value; } }
        private static DeviceManifestModel deviceManifest;
        public static DeviceManifestModel DeviceManifest { get { return deviceManifest; } set { deviceManifest = value; } }

        public static void Initialize()
        {
            Manifest = DeviceManifestPopulator.GenerateManifest();
            ManifestManager.Instance.CustomInitialize();
        }

        /// <summary>
        /// Calls Manifest.Dispose directly, so Initialize must have run first.
        /// </summary>
        public static void Rebuild()
        {
            Manifest.Dispose();
            Manifest = null;
            Initialize();
        }

        protected virtual void CustomInitialize()
        {
        }

        protected override void CustomDispose()
        {
            Manifest.Dispose();
            Manifest = null;
        }
    }
}
