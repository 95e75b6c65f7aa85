/*
 * Base class for overlay pages. It tells the camera manager when it opens and closes, and once
 * active it adds a screen dim from DimStack that lasts until RemoveDim or Disable is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class Overlay : UIPage
{
    public ColourStack DimStack;
    public Color DimColour = Color.black * 0.5f;

    protected ColourStack.Instance dimInstance;

    public override void Activate()
    {
        Singleton<Scene>.Instance.CameraManager.NotifyOverlay(this, true);
        base.Activate();
    }

    public override void Disable()
    {
        RemoveDim();
        Singleton<Scene>.Instance.CameraManager.NotifyOverlay(this, false);
        base.Disable();
    }

    protected void RemoveDim()
    {
        if (dimInstance != null)
        {
            dimInstance.Duration = 0f;
            // The field is cleared so LateUpdate can add a new dim on a later activation.
            dimInstance.StartTime = Time.time - dimInstance.InFade;
            dimInstance = null;
        }
    }

    public void LateUpdate()
    {
        Singleton<Scene>.Instance.TimeQuality.RequireFrame();
        // Adds at most one dim at a time, and only once Time.time reaches activationTime.
        if (this.IsActive && Time.time >= this.activationTime && this.DimStack != null && this.dimInstance == null)
        {
            this.dimInstance = this.DimStack.AddInstance(this.DimColour, 0.5f, 0.5f, 0.3f);
            // Duration is set to float.MaxValue so the dim holds until RemoveDim sets it to zero.
            this.dimInstance.Duration = float.MaxValue;
        }
    }

    public void NotifyOpaque(bool enable)
    {
        Singleton<Scene>.Instance.CameraManager.NotifyOpaqueOverlay(this, enable);
    }
}
