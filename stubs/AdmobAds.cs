// Stand-in for the AdMob ads SDK (not Google's code): no ad is shown, each call writes what
// would show, and the rewarded video "plays" at once and reports its reward.
using UnityEngine;

public static class AdmobAds
{
    // The reward that the rewarded ad unit reports
    const int RewardAmount = 1;
    const string RewardType = "coins";

    public static void ShowBannerAd()
    {
        Debug.Log("Ad: banner shown");
    }

    public static void HideBannerAd()
    {
        Debug.Log("Ad: banner hidden");
    }

    public static void ShowInterstitialAd()
    {
        Debug.Log("Ad: interstitial shown");
    }

    public static bool IsRewardedLoaded()
    {
        return true;
    }

    /// <summary>
    /// Plays the rewarded video and reports the earned reward, as the SDK's reward event does
    /// </summary>
    public static void ShowRewardAd()
    {
        Debug.Log("Ad: rewarded video played");
        Object.FindObjectOfType<GameManager>().RewardUserVid(RewardAmount, RewardType);
    }
}
