// Stand-in for the ad network: the banner is kept as state and shows nothing; there is no ad network
// here, so a rewarded video is never ready.
namespace Ads
{
    public static class AdNetwork
    {
        public static bool bannerShown;
        public static void ShowBanner() { bannerShown = true; }
        public static void HideBanner() { bannerShown = false; }
        public static bool RewardedVideoReady() => false;
    }
}
