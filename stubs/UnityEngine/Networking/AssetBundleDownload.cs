// Stand-in for Unity's asset bundle download (UnityWebRequestAssetBundle, DownloadHandlerAssetBundle).
// The CDN answers a bundle as a zip of its folder; the handler unpacks it into the cache for writing
// as <cache>/<name>/<hash>/__data/ (with a CachedAssetBundle; a cached version is not fetched again)
// or into a temporary folder, and loads the AssetBundle from there.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine.Networking
{
    public static partial class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) { return GetAssetBundle(uri, 0u); }
        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        }
        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, cachedAssetBundle, crc), null);
        }
    }

    public partial class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string _folder;
        AssetBundle _bundle;

        /// <summary>
        /// This stub ignores the crc argument in both constructors, while Unity checks a nonzero
        /// CRC against the downloaded bundle and fails the download on a mismatch.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc)
        {
            _folder = Path.Combine(Application.temporaryCachePath, "Bundles", Guid.NewGuid().ToString("N"), BundleName(url));
        }

        public DownloadHandlerAssetBundle(string url, CachedAssetBundle cachedBundle, uint crc)
        {
            string cache = Caching.currentCacheForWriting.valid ? Caching.currentCacheForWriting.path : Path.Combine(Application.temporaryCachePath, "UnityCache");
            _folder = Path.Combine(cache, cachedBundle.name, cachedBundle.hash.ToString(), "__data");
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (_bundle == null && isDone && Directory.Exists(_folder)) _bundle = AssetBundle.LoadFromFile(_folder);
                return _bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            DownloadHandlerAssetBundle handler = www.downloadHandler as DownloadHandlerAssetBundle;
            return handler == null ? null : handler.assetBundle;
        }

        internal override bool AnswersLocally()
        {
            return Directory.Exists(_folder) && _folder.EndsWith("__data");
        }

        internal override void Receive(byte[] body, bool success)
        {
            if (success && body != null && body.Length > 0)
            {
                if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
                Directory.CreateDirectory(_folder);
                using (var zip = new ZipArchive(new MemoryStream(body), ZipArchiveMode.Read))
                    zip.ExtractToDirectory(_folder);
            }
            base.Receive(null, success);
        }

        static string BundleName(string url)
        {
            string path = new Uri(url).AbsolutePath.TrimEnd('/');
            return Path.GetFileNameWithoutExtension(path);
        }
    }
}
