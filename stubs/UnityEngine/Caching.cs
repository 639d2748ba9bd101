// Stand-in for Unity's asset bundle cache: caches are folders; the one for writing receives the
// downloaded bundles (see DownloadHandlerAssetBundle).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public partial struct Cache
    {
        public string path { get; internal set; }
        public bool valid { get { return !string.IsNullOrEmpty(path) && Directory.Exists(path); } }
    }

    public static partial class Caching
    {
        /// <summary>
        /// The list starts empty, so cacheCount is 0 until AddCache is called; Unity starts with
        /// its default cache in the list.
        /// </summary>
        static readonly List<Cache> _caches = new List<Cache>();
        static Cache _forWriting;

        public static int cacheCount { get { return _caches.Count; } }

        public static Cache currentCacheForWriting
        {
            get { return _forWriting; }
            set
            {
                if (!_caches.Contains(value)) throw new ArgumentException("The cache is not in the cache list.");
                _forWriting = value;
            }
        }

        public static Cache AddCache(string cachePath)
        {
            string full = Path.GetFullPath(cachePath);
            int index = _caches.FindIndex(c => c.path == full);
            if (index >= 0) return _caches[index];
            if (!Directory.Exists(full)) return default(Cache);
            var cache = new Cache { path = full };
            _caches.Add(cache);
            if (!_forWriting.valid) _forWriting = cache;
            return cache;
        }

        public static Cache GetCacheAt(int cacheIndex) { return _caches[cacheIndex]; }

        public static bool RemoveCache(Cache cache)
        {
            if (cache.path == _forWriting.path) return false;
            return _caches.Remove(cache);
        }
    }

    public partial struct Hash128
    {
        readonly string _hex;
        Hash128(string hex) { _hex = hex; }
        /// <summary>
        /// The trimmed, lower-cased text is stored as is, with no hex check and no conversion to a
        /// 128-bit value as in Unity.
        /// </summary>
        public static Hash128 Parse(string hashString) { return new Hash128(hashString.Trim().ToLowerInvariant()); }
        public override string ToString() { return _hex ?? "00000000000000000000000000000000"; }
    }

    public partial struct CachedAssetBundle
    {
        public string name { get; set; }
        public Hash128 hash { get; set; }
        public CachedAssetBundle(string name, Hash128 hash) { this.name = name; this.hash = hash; }
    }
}
