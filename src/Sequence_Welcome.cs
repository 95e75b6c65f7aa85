/*
 * Plays a 3 s welcome: the screen fades in from near-black while the camera settles from a raised,
 * tilted offset, then the page closes itself. The camera modification exists only between Activate
 * and Deactivate.
 */
using UnityEngine;
using UnityEngine.UI;

public class Sequence_Welcome : UIPage
{
    public Image OverlayDim;
    private CameraManager.Modification camModification;

    public override void Activate()
    {
        base.Activate();
        camModification = Scene.Instance.CameraManager.BeginModification();
    }
    public override void Deactivate()
    {
        Scene.Instance.CameraManager.EndModification(ref camModification, 0.0f);
        base.Deactivate();
    }

    void Update()
    {
        float t = Mathf.InverseLerp(0.000f, 3000.0f / 1000.0f, TimeSinceActivation);
        if (t >= 1.0f)
        {
            SendBack();
            return;
        }

        float dim = Easing.PowerOut(0.95f, 0.00f, 7.0f, t);
        OverlayDim.color = Color.black.SetA(dim);
        // The dim image is switched off once it has faded out.
        OverlayDim.enabled = dim > float.Epsilon;

        camModification.Rotation = Quaternion.AngleAxis(Easing.PowerOut(+3.0f, +0.0f, 8.0f, t), Vector3.right);
        camModification.Offset = new Vector3(0, 1, -0.3f) * Easing.PowerOut(+2.0f, +0.0f, 5.0f, t);
    }
}
