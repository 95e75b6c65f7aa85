/*
 * Hands each provider operation to delegates supplied by outside code. That code reports its state
 * back through NotifyInitialised and NotifyAdvertReady, and IsReady and IsInitialised only reflect
 * those reports.
 */
using System;
using UnityEngine;

public class RewardProv_External : RewardProvider_OnResult
{
    private bool isInitialised;
    private bool hasAdReady;

    public Action OnInitialise;
    public Action OnRequestAd;
    public Action<Action<bool>> OnShowAd;
    public Action OnSwitchToTest;

    public override bool IsReady
    {
        get
        {
            return hasAdReady;
        }
    }

    public override bool IsInitialised
    {
        get
        {
            return isInitialised;
        }
    }

    public override void Initialise()
    {
        if(OnInitialise != null) {
            OnInitialise();
        }
    }

    public override void Request()
    {
        if(OnRequestAd != null) {
            OnRequestAd();
        }
    }

    /// <summary>
    /// The callback goes straight to OnShowAd, so unlike NotifySuccess it is not queued for
    /// AdvertManager's Update. With no handler, it gets false at once.
    /// </summary>
    public override void Show(Action<bool> onResult)
    {
        if(OnShowAd != null) {
            OnShowAd(onResult);
        } else {
            if(onResult != null) {
                onResult(false);
            }
        }
    }

    public override void SwitchToTest()
    {
        if(OnSwitchToTest != null) {
            OnSwitchToTest();
        }
    }

    public void NotifyInitialised(bool initialised)
    {
        isInitialised = initialised;
    }

    public void NotifyAdvertReady(bool ready)
    {
        hasAdReady = ready;
    }
}
