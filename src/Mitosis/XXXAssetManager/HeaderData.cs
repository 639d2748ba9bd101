using System;

namespace Mitosis.XXXAssetManager
{
    // One request header of a CDNManager web request.
    [Serializable]
    public class HeaderData
    {
        public string key;
        public string value;
    }
}
