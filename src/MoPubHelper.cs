/*
 * Wraps the Android MoPub plugin: creates one bottom-centered banner, then shows or hides it by
 * passing false or true to hideBanner.
 */
using UnityEngine;

public class MoPubHelper
{
    static string _adUnitIdBanner = "YOUR_MOPUB_BANNER_AD_UNIT_ID";
    static string _adUnitIdLeaderboard = "YOUR_MOPUB_LEADERBOARD_AD_UNIT_ID";

    public static void InitializeAds()
    {
        MoPubAndroid.createBanner(_adUnitIdBanner, MoPubAdPlacement.BottomCenter);
    }

    public static void ShowBanner()
    {
        MoPubAndroid.hideBanner(false);
    }

    public static void HideBanner()
    {
        MoPubAndroid.hideBanner(true);
    }
}
