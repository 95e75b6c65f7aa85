/*
 * Base for reward ad sources. By default a provider is never initialised or ready, and Show
 * reports failure at once.
 */
using System;
using UnityEngine;

public abstract class RewardProvider
{
    public virtual bool IsInitialised { get { return false; } }

    public virtual bool IsReady { get { return false; } }

    public virtual void Initialise() { }

    public virtual void Request() { }

    public virtual void Show(Action<bool> onResult) {
        onResult(false);
    }

    public virtual void SwitchToTest() { }
}
