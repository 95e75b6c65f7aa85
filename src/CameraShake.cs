/*
 * Keeps a list of timed shake instances for a camera and sums their offsets whenever GetShake is
 * called, dropping each instance once its end time has passed. Shake adds a fire-and-forget
 * instance, while CreateShake returns an open-ended one that the caller adjusts and later ends
 * with RemoveShake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public List<ShakeInstance> Shakes = new List<ShakeInstance>();

    public CameraShake()
    {
    }

    /// <summary>
    /// Each live shake adds sine noise at 60, 65 and 70 radians per second on x, y and z, with axis
    /// signs flipped by the low three bits of Rnd and amplitude faded from Intensity toward zero,
    /// plus a swing of Swing times p(1-p)^2 / 0.4. Example: the swing term peaks at progress 1/3,
    /// where p(1-p)^2 is 4/27, giving about 0.37 of Swing.
    /// </summary>
    public Vector3 GetShake(float time)
    {
        Vector3 shake = Vector3.zero;
        for (int i = 0; i < this.Shakes.Count; i++)
        {
            ShakeInstance item = this.Shakes[i];
            if (Time.time > this.Shakes[i].EndTime)
            {
                this.Shakes.RemoveAt(i);
                i--;
            }
            else
            {
                float elapsed = Time.time - item.StartTime;
                // On the frame a shake is created elapsed is zero, so it adds nothing until time
                // advances.
                if (elapsed > 0f)
                {
                    float progress = Mathf.Clamp01(elapsed / item.Duration);
                    Vector3 noise = new Vector3(Mathf.Sin(elapsed * 60f), Mathf.Sin(elapsed * 65f), Mathf.Sin(elapsed * 70f));
                    if ((item.Rnd & 1) != 0)
                    {
                        noise.x = noise.x * -1f;
                    }
                    if ((item.Rnd & 2) != 0)
                    {
                        noise.y = noise.y * -1f;
                    }
                    if ((item.Rnd & 4) != 0)
                    {
                        noise.z = noise.z * -1f;
                    }
                    shake += ((((item.Swing * progress) * (1f - progress)) * (1f - progress)) / 0.4f) + (noise * Easing.PowerIn(item.Intensity, 0f, 2f, progress));
                }
            }
        }
        return shake;
    }

    /// <summary>
    /// Zero intensity and a float.MaxValue duration keep this shake from expiring or fading; the
    /// caller sets its fields on the returned object and ends it with RemoveShake, which also nulls
    /// the caller's reference.
    /// </summary>
    public ShakeInstance CreateShake()
    {
        ShakeInstance shakeInstance = new ShakeInstance()
        {
            Intensity = 0f,
            Duration = float.MaxValue,
            StartTime = Time.time,
            Rnd = UnityEngine.Random.Range(0, 16)
        };
        this.Shakes.Add(shakeInstance);
        return shakeInstance;
    }

    public void RemoveShake(ref ShakeInstance shake)
    {
        this.Shakes.Remove(shake);
        shake = null;
    }

    public void Shake(float intensity, float duration)
    {
        Shake(intensity, duration, Vector3.zero);
    }

    public void Shake(float intensity, float duration, Vector3 swing)
    {
        ShakeInstance shakeInstance = new ShakeInstance()
        {
            Intensity = intensity,
            Duration = duration,
            StartTime = Time.time,
            Rnd = UnityEngine.Random.Range(0, 16),
            Swing = swing
        };
        this.Shakes.Add(shakeInstance);
    }

    [Serializable]
    public class ShakeInstance
    {
        public float StartTime;

        public float Duration;

        public float Intensity;

        public int Rnd;

        public Vector3 Swing;

        public float EndTime
        {
            get
            {
                return StartTime + Duration;
            }
        }

        public ShakeInstance()
        {
        }
    }
}
