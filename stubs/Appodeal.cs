// Stand-in for the Appodeal ad SDK (AppodealAds.Unity.Api and AppodealAds.Unity.Common), an ad
// service that is not rebuilt. An initialised ad type counts as loaded; a rewarded video plays to its
// end at once, an interstitial only prints a line.
using System.Collections.Generic;
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int REWARDED_VIDEO = 2;
        static int types;
        static IRewardedVideoAdListener listener;
        static readonly List<string> disabled = new List<string>();

        public static void disableNetwork(string network) => disabled.Add(network);
        public static void initialize(string appKey, int adTypes) => types |= adTypes;
        public static bool isLoaded(int adType) => (types & adType) == adType;
        public static bool canShow(int adType) => isLoaded(adType);

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener rewardedVideoListener)
        {
            listener = rewardedVideoListener;
            if (isLoaded(REWARDED_VIDEO)) listener.onRewardedVideoLoaded();
        }

        public static bool show(int adType)
        {
            if (!isLoaded(adType)) return false;
            if (adType == INTERSTITIAL)
            {
                Debug.Log("Appodeal: interstitial shown");
                return true;
            }
            listener?.onRewardedVideoShown();
            listener?.onRewardedVideoFinished(1, "reward");
            listener?.onRewardedVideoClosed(true);
            listener?.onRewardedVideoLoaded();
            return true;
        }
    }
}
