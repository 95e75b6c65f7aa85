using System;
using UnityEngine;

/// <summary>
/// Provider that keeps the pending callback and hands it back through AdvertManager's queue.
/// </summary>
public abstract class RewardProvider_OnResult : RewardProvider
{
    protected Action<bool> onResult;

    /// <summary>
    /// The callback is cleared before dispatch, so a rewarded event followed by a closed event
    /// delivers only the first result.
    /// </summary>
    protected void NotifySuccess(bool result)
    {
        Debug.Log("Noted advert success: " + result);
        if(onResult != null) {
            var callback = onResult;
            onResult = null;

            AdvertManager.NotifyAdComplete(callback, result);
        }
    }
}
