/*
 * Rocks the object by up to 3 degrees about local z. Its phase is seeded from the instance ID, and
 * its speed varies between 0.3 and 2.3, so copies don't move in step.
 */
using UnityEngine;

public class Wobble : MonoBehaviour
{
    float waveTime;

    public void Awake()
    {
        waveTime = (GetInstanceID() % 1000);
    }

    public void Update()
    {
        waveTime += Time.deltaTime * (1.3f + Mathf.Sin(waveTime + Time.time));
        transform.localRotation = Quaternion.AngleAxis(3f * Mathf.Sin(waveTime * 10), Vector3.forward);
    }
}
