// Stand-in for Unity's SystemInfo: answers from this machine.
using System;

namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                // Unlike Unity's hardware-based id, this hashes machine and user name.
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName))).Replace("-", "").ToLowerInvariant();
            }
        }
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }
}
