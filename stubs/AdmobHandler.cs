// Stand-in for the game's AdMob wrapper (rewarded videos, interstitials, banner), written for this
// project: a rewarded video is always available, and each ad call prints an "ad: ..." line.
using System;
using UnityEngine;

/// <summary>
/// Ads without AdMob. A rewarded video pays RewardAmount on the next frame, then closes; an
/// interstitial stays visible for two seconds of real time.
/// </summary>
public static class AdmobHandler
{
    public const int RewardAmount = 500;
    private static float mLastInterstitial = -1e6f;
    private static float mInterstitialEnd;

    public static event Action<int> OnRewarded;
    public static event Action OnRewardedVideoClosed;

    /// <summary>
    /// Set by a test: the next video closes without its reward.
    /// </summary>
    public static bool NextVideoUnrewarded;

    public static bool InterstitialVisible
    {
        get { return Time.unscaledTime < mInterstitialEnd; }
    }

    public static float SecondsPassedLastTimeInterstitialShown
    {
        get { return Time.unscaledTime - mLastInterstitial; }
    }

    public static bool IsRewardedVideoAvailable()
    {
        return true;
    }

    public static void ShowRewardedVideo()
    {
        Engine.Print("ad: rewarded video");
        bool rewarded = !NextVideoUnrewarded;
        NextVideoUnrewarded = false;
        Engine.Post(() =>
        {
            if (rewarded && null != OnRewarded)
            {
                OnRewarded(RewardAmount);
            }
            if (null != OnRewardedVideoClosed)
            {
                OnRewardedVideoClosed();
            }
        });
    }

    public static void ShowInterstitial()
    {
        Engine.Print("ad: interstitial");
        ConsiderInterstitialAsShown();
        mInterstitialEnd = mLastInterstitial + 2f;
    }

    public static void ConsiderInterstitialAsShown()
    {
        mLastInterstitial = Time.unscaledTime;
    }

    public static void ShowBanner()
    {
        Engine.Print("ad: banner shown");
    }

    public static void HideBanner()
    {
        Engine.Print("ad: banner hidden");
    }
}
