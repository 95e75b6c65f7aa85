/*
 * Wraps the Google Mobile Ads rewarded video singleton as a RewardProvider. Initialise starts the
 * SDK and hooks its events, Request loads an ad unless a load is already pending, and Show plays a
 * loaded ad. The rewarded and closed events report through NotifySuccess, which queues the result
 * for AdvertManager.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class RewardProv_Admob : RewardProvider_OnResult
{
    private RewardBasedVideoAd rewardBasedVideo;
    /// <summary>
    /// Set while a load is pending so that Request won't start another. It is cleared by a failed
    /// load or by Show.
    /// </summary>
    private bool isRequesting;

    public string AppId = "YOUR_ADMOB_APP_ID";
    public string AdUnitId = "YOUR_REWARDED_AD_UNIT_ID";

    public override bool IsInitialised
    {
        get
        {
            return rewardBasedVideo != null;
        }
    }

    public override bool IsReady
    {
        get
        {
            return rewardBasedVideo != null && rewardBasedVideo.IsLoaded();
        }
    }

    /// <summary>
    /// Returns early on repeat calls, so the event handlers are attached only once.
    /// </summary>
    public override void Initialise()
    {
        if(rewardBasedVideo != null) {
            return;
        }

        MobileAds.Initialize(AppId);
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
        rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailed;
    }

    public override void Request()
    {
        if(rewardBasedVideo == null || isRequesting) {
            return;
        }

        isRequesting = true;
        rewardBasedVideo.LoadAd(new AdRequest.Builder().Build(), AdUnitId);
    }

    /// <summary>
    /// Replaces the unit id with a test one. If the provider is already initialised, it starts a
    /// load with that id right away, without checking or setting isRequesting.
    /// </summary>
    public override void SwitchToTest()
    {
        AdUnitId = "ca-app-pub-3940256099942544/5224354917";
        if(IsInitialised) {
            rewardBasedVideo.LoadAd(new AdRequest.Builder().Build(), AdUnitId);
        }
    }

    public override void Show(Action<bool> onResult)
    {
        if(rewardBasedVideo == null) {
            return;
        }

        // Stored first so the result below, or the rewarded or closed event, can find it.
        this.onResult = onResult;

        // A missing ad reports false through the same queued path that a finished ad uses.
        if(!IsReady) {
            NotifySuccess(false);
            return;
        }

        rewardBasedVideo.Show();
        isRequesting = false;
    }

    private void HandleRewardBasedVideoRewarded(object sender, Reward e)
    {
        NotifySuccess(true);
    }

    /// <summary>
    /// After a reward the callback has already been cleared. So only closing without a reward
    /// reports false here.
    /// </summary>
    private void HandleRewardBasedVideoClosed(object sender, EventArgs e)
    {
        NotifySuccess(false);
    }

    private void HandleRewardBasedVideoFailed(object sender, AdFailedToLoadEventArgs e)
    {
        isRequesting = false;
    }
}
