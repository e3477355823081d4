// Stand-in for the Together ad SDK (TGSDK), written for this build: no ad network is reached.
// No ad is ready unless a test calls SetAdReady(true). A ready ad stays ready for every ShowAd
// until the test turns it off (showing does not use it up). ShowAd on a ready ad returns at once;
// at the next frame (Host.Later) it calls AdShowSuccessCallback and then AdCloseCallback with the
// award chosen by the test, reading the callbacks then, because TGManager sets them after ShowAd.
using System;
using UnityEngine;

namespace Together
{
    public static class TGSDK
    {
        public static Action<string, string> AdShowSuccessCallback;
        public static Action<string, string, bool> AdCloseCallback;
        // Never called: PreloadAd neither loads nor fails here.
        public static Action<string> PreloadAdFailedCallback;

        private static bool ready;
        private static bool award = true;

        static TGSDK()
        {
            Host.Resetting += () =>
            {
                ready = false;
                award = true;
                AdShowSuccessCallback = null;
                AdCloseCallback = null;
                PreloadAdFailedCallback = null;
            };
        }

        /// <summary>For tests: makes an ad ready (or not), and says whether closing it grants the reward.</summary>
        public static void SetAdReady(bool isReady, bool grantsAward = true)
        {
            ready = isReady;
            award = grantsAward;
        }

        public static void Initialize(string appId) { }

        public static void PreloadAd() { }

        public static bool CouldShowAd(string sceneId) => ready;

        public static void ShowAd(string sceneId)
        {
            if (!ready) return;
            bool granted = award;
            Host.Later(() =>
            {
                AdShowSuccessCallback?.Invoke(sceneId, "stand-in");
                AdCloseCallback?.Invoke(sceneId, "stand-in", granted);
            });
        }
    }
}
