/*
 * Temporarily sets a GameObject's own active flag (activeSelf, not whether its parents are
 * active). The constructor saves and applies it, and Dispose restores the saved flag, which fits a
 * using block.
 */
using System;
using UnityEngine;

public struct GOEnable : IDisposable
{
    public readonly GameObject Object;
    public readonly bool PreviousState;
    
    public GOEnable(Behaviour cmp, bool state) : this(cmp.gameObject, state) {}
    public GOEnable(GameObject obj, bool state)
    {
        this.Object = obj;
        PreviousState = obj.activeSelf;
        obj.SetActive(state);
    }

    public void Dispose()
    {
        Object.SetActive(this.PreviousState);
    }
}
