// Stand-in for the Heyzap ads SDK (rewarded video): no ad network here. Fetch makes an ad available;
// Show plays it on the next frame, reporting "show", the result (StandInResult, watched to the end
// unless a test sets another) and "hide" to the display listener.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        public static void SetGdprConsent(bool consent) { }
        public static void Start(string publisherId, int options) { }
        public static void ShowMediationTestSuite() { }
    }

    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string state, string tag);

        public static string StandInResult = "incentivized_result_complete";

        static AdDisplayListener _listener;
        static bool _available;

        class Playback : MonoBehaviour
        {
            void Update()
            {
                Report("show");
                Report(StandInResult);
                Report("hide");
                Destroy(gameObject);
            }
        }

        public static void SetDisplayListener(AdDisplayListener listener) { _listener = listener; }
        public static bool IsAvailable() { return _available; }
        public static void Fetch() { _available = true; }

        public static void Show()
        {
            if (!_available) { Report("failed"); return; }
            _available = false;
            new GameObject("~HZIncentivizedAd").AddComponent<Playback>();
        }

        static void Report(string state) { _listener?.Invoke(state, "default"); }
    }
}
