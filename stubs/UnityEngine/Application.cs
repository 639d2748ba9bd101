// Stand-in for Unity's Application: paths set by StandInPlayer, this machine's facts, Quit and the log event.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;

        public static string dataPath { get; internal set; } = Environment.CurrentDirectory + "/Assets";
        public static string persistentDataPath { get; internal set; } = Environment.CurrentDirectory + "/PersistentData";
        public static string streamingAssetsPath { get; internal set; } = Environment.CurrentDirectory + "/Assets/StreamingAssets";
        public static string temporaryCachePath { get; internal set; } = Environment.CurrentDirectory + "/PersistentData/Temp";
        /// <summary>
        /// This is settable here; Unity's version is read-only.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        /// <summary>
        /// These are fixed values on whatever machine runs this; Unity reports the real platform
        /// and system language.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static void Quit() { StandInPlayer.Quit(); }
        /// <summary>
        /// This only logs the address; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback) { return false; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
    }
}
