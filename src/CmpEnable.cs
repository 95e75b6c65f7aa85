/*
 * Temporarily sets a MonoBehaviour's enabled flag: the constructor records the old flag and
 * applies the new one, and Dispose puts the old one back, which suits a using block.
 */
using System;
using UnityEngine;

public struct CmpEnable : IDisposable
{
    public readonly MonoBehaviour Component;
    public readonly bool PreviousState;
    
    public CmpEnable(MonoBehaviour obj, bool state)
    {
        this.Component = obj;
        PreviousState = obj.enabled;
        obj.enabled = state;
    }

    public void Dispose()
    {
        Component.enabled = this.PreviousState;
    }
}
