/*
 * Animates a notification icon every frame. OnEnable records the start time and rotation.
 * LateUpdate then multiplies a pop-in scale, a slow breathing pulse and a recurring damped bounce,
 * and can add a damped wobble around the recorded rotation.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINotificationIcon : MonoBehaviour
{
    #region Data

    private float activationTime;

    #endregion

    #region Inspector

    public float BreatheIntensity = 0.1f; 
    public float BubbleIntensity = 0.5f;
    public float BubbleRotationIntensity;

    #endregion 

    #region Properties

    public float TimeSinceActivation { get { return Time.time - activationTime; } }

    #endregion

    #region Monobehaviour

    private Quaternion initialRotation;

    public void OnEnable()
    {
        activationTime = Time.time;
        initialRotation = transform.localRotation;
    }

    public void LateUpdate()
    {
        var tr = transform;

        // Each instance is offset by up to 149/16 s so icons do not bounce together, and time
        // wraps on a 12 s cycle, with a bounce at the start of each cycle.
        var time = (Time.time + Mathf.Abs(GetInstanceID()%150)/16f) % 12;
        var breatheMod = Mathf.Sin(Time.time * Mathf.PI);
        // The sine is damped by 0.001^time, so at one second into a cycle the bounce is down to
        // 0.001 of its size.
        var bubbleMod = Mathf.Sin((time * 6) * 4) * Mathf.Pow(0.001f, time);
        {
            tr.localScale = Vector3.one * Easing.BubbleEase(0, 1, 1, 3, Mathf2.Unlerp(0, 0.8f, TimeSinceActivation))
                                        * (1 + BreatheIntensity * breatheMod)
                                        * (1 + BubbleIntensity * bubbleMod);
        }

        if (BubbleRotationIntensity > 0)
        {
            // Rotation runs on a 6 s sub-cycle, so the icon wobbles twice per scale cycle.
            var rotPeriod = (time % 6);
            var rotMod = Mathf.Sin((rotPeriod * 6) * 4) * Mathf.Pow(0.001f, rotPeriod);
            tr.localRotation = initialRotation * Quaternion.AngleAxis(BubbleRotationIntensity * rotMod, Vector3.forward);
        }
    }

    #endregion
}
