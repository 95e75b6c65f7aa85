/*
 * Spawns bursts of small visuals at a point, lets each hop, spin and swing, then flies it into the
 * first active resource pivot, where it pulses that pivot and plays a collect sound. Callers
 * describe a burst with ZoomInitData, built by a constructor and chained setters, and hand it to
 * AddInstance. AddInstance turns it into an InstanceGroup of randomised Instance entries whose
 * visuals come from per-prefab pools. LateUpdate drives every group each frame and recycles
 * visuals as they finish. Awake has to run before AddInstance because it creates the pools.
 */
using System.Collections.Generic;
using UnityEngine;

///<summary> Handles resources flying from the screen position to the respective resource UI. </summary>
public class ResourceZoomer : MonoBehaviour
{

    [System.Serializable]
    public struct ZoomInitData
    {
        /// <summary>
        /// Times are absolute Time.time values; the private constructor puts the hit half a second
        /// after the start and the end one second after it.
        /// </summary>
        public float StartTime, HitTime, EndTime; // Valid: Start <= Hit <= End
        /// <summary>
        /// Camera whose space P0, P1 and PRadius are in; AddInstance falls back to the UI camera
        /// when it is null, and the visuals take this camera's layer.
        /// </summary>
        public Camera ReferenceCamera;

        // The visual will move between to lerp-points in ReferenceCamera-screen-space.
        public Vector3 P0, P1;
        // The points will be randomised within this (world-space sphere radius).
        public float PRadius;

        // The amount of randomness in how the visuals spread
        public Vector3 Spread;
        /// <summary>
        /// Added to every instance's random swing, while Spread scales only the random part, per
        /// axis, together with the component's own Spread.
        /// </summary>
        public Vector3 Swing;
        /// <summary>
        /// BounceOffset plus a random point scaled by BounceSpread gives each instance's sideways
        /// hop; with both zero no hop happens, which the default spread of (1, 0, 1) avoids.
        /// </summary>
        public Vector3 BounceOffset, BounceSpread;

        public Transform VisualsOverride;
        /// <summary>
        /// Number of visuals spawned; the SetCount methods derive it from an amount.
        /// </summary>
        public int Count;
        public AudioSourceRandomizer CollectSound;

        /// <summary>
        /// Shared defaults for the public constructors: the zoom and hit phases each last 0.5 s,
        /// starting delay seconds from now.
        /// </summary>
        private ZoomInitData(float delay)
        {
            StartTime = Time.time + delay;
            HitTime = StartTime + 500.0f / 1000.0f;
            EndTime = StartTime + 1000.0f / 1000.0f;
            ReferenceCamera = null;
            P0 = P1 = Vector3.zero;
            PRadius = 0.0f;
            Spread = Vector3.one;
            Swing = Vector3.zero;
            BounceOffset = Vector3.zero;
            BounceSpread = new Vector3(1, 0, 1);
            VisualsOverride = null;
            Count = 1;
            CollectSound = null;
        }
        public ZoomInitData(Camera camera, Vector3 wpos, float delay = 0.0f) : this(delay)
        {
            ReferenceCamera = camera;
            P0 = P1 = wpos;
        }
        public ZoomInitData(Camera camera, Transform transform, float delay = 0.0f) :
            this(camera, transform, Vector3.zero, delay) { }
        /// <summary>
        /// Takes a point in the transform's local space; when another camera, looked up from the
        /// transform's layer, renders the transform, the point is carried over by screen position
        /// so it lands at the same spot on screen in the given camera's space.
        /// </summary>
        public ZoomInitData(Camera camera, Transform transform, Vector3 offset, float delay = 0.0f, float radius = 0.0f) : this(delay)
        {
            ReferenceCamera = camera;

            var mgr = Scene.Instance.CameraManager;
            Camera sCamera = mgr.GetCameraFromLayer(transform.gameObject.layer);
            Vector3 sPos = transform.TransformPoint(offset);

            if (sCamera != camera)
            {
                Vector3 a = sCamera.WorldToScreenPoint(sPos);
                // A second point one radius to the source camera's right is projected the same
                // way, so the distance between the two reprojected points converts radius into the
                // target camera's units.
                Vector3 b = sCamera.WorldToScreenPoint(sPos + sCamera.transform.right * radius);
                sPos = camera.ScreenToWorldPoint(a);
                if (radius > 0.0f)
                {
                    radius = (sPos - camera.ScreenToWorldPoint(b)).magnitude;
                }
            }

            P0 = P1 = sPos;
            PRadius = radius;
        }
        /// <summary>
        /// Takes count and timing from a modifier: the hit happens at the modifier's start and the
        /// last visual lands when its duration is over, while StartTime keeps its constructor
        /// value.
        /// </summary>
        public ZoomInitData SetModifier(ResourceItem.Modifier modifier)
        {
            float mu = modifier.Amount;
            // The count grows linearly up to 5, then by log base 1.5, so large amounts do not
            // spawn huge bursts. For example, 5.2 gives log1.5(1.2) = 0.45, so 5 + 0 = 5, 6 gives
            // log1.5(2) = 1.71, so 5 + 1 = 6, and 15 gives log1.5(11) = 5.91, so 5 + 5 = 10. An
            // amount of exactly 5 gives 5.
            int count = mu <= 5 ? Mathf.CeilToInt(mu) : (int)(Mathf.Log(mu - 4) / Mathf.Log(1.5f)) + 5;

            HitTime = modifier.StartTime;
            EndTime = modifier.StartTime + modifier.Duration;

            Count = count;

            return this;
        }
        /// <summary>
        /// Same idea as SetModifier but flattening above 2: an amount of 10 gives 2 +
        /// floor(log1.5(8)) = 2 + 5 = 7, an amount of 3 gives 2, and 0 gives a count of 0, which
        /// spawns nothing.
        /// </summary>
        public ZoomInitData SetCount_Resource(ResourceSet resource)
        {
            int count = Mathf.CeilToInt(resource.Amount);
            if (count > 2)
            {
                count = (int)(Mathf.Log(count - 2) / Mathf.Log(1.5f)) + 2;
            }

            Count = count;

            return this;
        }
        public ZoomInitData SetCount(int count)
        {
            Count = count;
            return this;
        }
        /// <summary>
        /// Sets all three times from now; with the defaults and no delay, the hit is 0.5 s and the
        /// end 1.0 s after the call. Like the other setters it changes this value and returns a
        /// copy of it, so calls chain on a temporary.
        /// </summary>
        public ZoomInitData SetTimes(float delay = 0.0f, float zoomDuration = 500.0f / 1000.0f, float hitDuration = 500.0f / 1000.0f)
        {
            StartTime = Time.time + delay;
            HitTime = StartTime + zoomDuration;
            EndTime = HitTime + hitDuration;
            return this;
        }
        public ZoomInitData SetSwing(Vector3 swing)
        {
            Swing = swing;
            return this;
        }
        public ZoomInitData SetBounce(Vector3 spread, Vector3 offset)
        {
            BounceSpread = spread;
            BounceOffset = offset;
            return this;
        }
        public void SetCollectSound(AudioSourceRandomizer sound)
        {
            CollectSound = sound;
        }
    }

    /// <summary>
    /// One burst: its settings and the instances still in flight; LateUpdate drops the group once
    /// the list is empty.
    /// </summary>
    [System.Serializable]
    public class InstanceGroup
    {
        public ZoomInitData Data;
        public List<Instance> Instances = new List<Instance>();
    }
    /// <summary>
    /// Per-visual state fixed at spawn; LateUpdate reads a copy of it each frame and only moves
    /// Visuals.
    /// </summary>
    [System.Serializable]
    public struct Instance
    {
        public float StartTime, EndTime;
        public Transform Visuals;
        /// <summary>
        /// Index into VisualsPrefabs and prefabPools, used to reset the visual and return it to the
        /// matching pool.
        /// </summary>
        public int VisualsPrefabId;
        public Vector3 StartPosition, Swing, BounceOffset;
        public Quaternion BounceRotation;
        /// <summary>
        /// Length of the hop at the start; it stays zero when the burst has no bounce, and
        /// LateUpdate then skips every bounce step.
        /// </summary>
        public float BounceDuration;
    }

    /// <summary>
    /// One list of idle visuals per entry of VisualsPrefabs, at the same index.
    /// </summary>
    private List<Transform>[] prefabPools;

    public Transform[] VisualsPrefabs;
    /// <summary>
    /// When DoRotation is true LateUpdate sets the local rotation every frame; when it is false
    /// each visual is turned once at spawn to match the reference camera.
    /// </summary>
    public bool DoBounce, DoRotation = true;
    /// <summary>
    /// Path shapes added to every instance's swing, weighted toward the start and the end of the
    /// flight respectively.
    /// </summary>
    public Vector3 SwingIn, SwingOut;
    public Vector3 Spread = new Vector3(1.5f, 1.5f, 0);
    public ColourStack[] ResourcePivots, ResourceConveyors;
    public Color PulseColour = Color.white;
    /// <summary>
    /// Fade timings passed to the pivot's pulse each time a visual arrives.
    /// </summary>
    public float PulseIn = 0.0f, PulseOut = 200.0f / 1000.0f;
    public AudioSourceRandomizer CollectSound;
    private Scene.Busy busy;

    private List<InstanceGroup> groups = new List<InstanceGroup>();

    [System.NonSerialized]
    public bool canPool = true;

    public void Awake()
    {
        prefabPools = new List<Transform>[VisualsPrefabs.Length];
        for (int i = 0; i < prefabPools.Length; i++)
        {
            prefabPools[i] = new List<Transform>();
        }
    }

    /// <summary>
    /// Returns the first item whose object is active in the hierarchy, or null when none is; with
    /// no active pivot, visuals never home in.
    /// </summary>
    private static ColourStack GetItem(ColourStack[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].gameObject.activeInHierarchy)
            {
                return items[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Shortcut for a burst at a main-camera world position, sized and timed by the modifier.
    /// </summary>
    public void AddInstances(Vector3 pos, ResourceItem.Modifier modifier)
    {
        var mgr = Scene.Instance.CameraManager;
        var initData = new ZoomInitData(mgr.MainCamera, pos);
        AddInstance(initData.SetModifier(modifier));
    }
    public void AddInstance(ZoomInitData data)
    {
        var uiCamera = Scene.Instance.CameraManager.UICamera;
        if (data.ReferenceCamera == null)
        {
            data.ReferenceCamera = uiCamera;
        }

        var group = new InstanceGroup();
        group.Data = data;

        int count = data.Count;
        // Per-axis product, e.g. the component's Spread of (1.5, 1.5, 0) with the data's default
        // spread of one gives (1.5, 1.5, 0), so the random swing has no z part.
        Vector3 spread = Vector3.Scale(Spread, data.Spread);

        // Lengths of the zoom phase and the hit phase; dHit also bounds the bounce duration.
        float dHit = data.HitTime - data.StartTime;
        float dEnd = data.EndTime - data.HitTime;

        for (int i = 0; i < count; i++)
        {
            // Runs from 0 up to (count-1)/count, so start points spread evenly from P0 toward P1;
            // the power of 1 keeps it linear.
            float t = 1.0f - Mathf.Pow(1.0f - (float)i / count, 1.0f);

            Instance instance = default(Instance);
            instance.StartTime = data.StartTime;
            // Arrivals are staggered across the hit phase: count 3 with hit 0.5 and end 1.0 gives
            // ends of 0.5, 0.75 and 1.0, and a single visual ends at EndTime.
            instance.EndTime = count <= 1 ? data.EndTime :
                data.HitTime + dEnd * i / Mathf.Max(1, count - 1);

            // The integer overload of Random.Range excludes the upper bound, so id always indexes
            // a valid prefab and pool.
            int id = Random.Range(0, VisualsPrefabs.Length);
            var pool = GetPool(id);
            if (pool != null && pool.Count > 0)
            {
                // Takes the last pooled visual and resets the scale and rotation that LateUpdate
                // changed while it was in use.
                instance.Visuals = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);

                instance.Visuals.localScale = VisualsPrefabs[id].localScale;
                instance.Visuals.localRotation = VisualsPrefabs[id].localRotation;
            }
            else
            {
                instance.Visuals =
                    UnityExt.Instantiate(VisualsPrefabs[id], transform, true);
            }

            if (!DoRotation)
            {
                instance.Visuals.rotation = data.ReferenceCamera.transform.rotation * VisualsPrefabs[id].localRotation;
            }

            instance.VisualsPrefabId = id;
            // Puts the visual on the reference camera's layer so that camera renders it, and hides
            // it until its start time.
            instance.Visuals.gameObject.SetLayer(data.ReferenceCamera.gameObject.layer, false);
            instance.Visuals.gameObject.SetActive(false);

            // Start point on the P0 to P1 line, jittered inside a sphere of radius PRadius.
            instance.StartPosition = Vector3.Lerp(data.P0, data.P1, t) + Random.insideUnitSphere * data.PRadius;
            instance.Visuals.transform.position = instance.StartPosition;
            instance.Swing =
                Vector3.Scale(Random.insideUnitSphere, spread) + data.Swing;

            // Random hop: the offset is jittered by BounceSpread, the spin is -500 to 499 degrees
            // about up after 90 to 359 degrees about right, and the length is 40 to 60 percent of
            // the zoom phase.
            if (data.BounceOffset != Vector3.zero || data.BounceSpread != Vector3.zero)
            {
                instance.BounceOffset = data.BounceOffset + Vector3.Scale(data.BounceSpread, Random.insideUnitSphere);
                instance.BounceRotation =
                    Quaternion.AngleAxis(Random.Range(-500, 500), Vector3.up) * 
                    Quaternion.AngleAxis(Random.Range(+90, +360), Vector3.right);
                instance.BounceDuration = dHit * Random.Range(0.4f, 0.6f);
            }

            group.Instances.Add(instance);
        }

        // With a count of zero the group is empty, and LateUpdate removes it on its next pass.
        groups.Add(group);
    }

    private void InitialisePosition(Transform visuals)
    {
        var mgr = Scene.Instance.CameraManager;
        Camera mCamera = mgr.MainCamera;
        Camera uiCamera = mgr.UICamera;
        mCamera.Transform(visuals, uiCamera);
    }

    /// <summary>
    /// Positions are updated by deltas: the swing and bounce offsets at the previous frame's time
    /// are subtracted and those at the current time added, so the pull toward the pivot applied in
    /// between stays in the position.
    /// </summary>
    public void LateUpdate()
    {
        // Time of the previous frame, used to undo last frame's offsets.
        float tPrev = Time.time - Time.deltaTime;
        float tCurr = Time.time;

        var pivot = GetItem(ResourcePivots);

        var mgr = Scene.Instance.CameraManager;
        Camera uiCamera = mgr.UICamera;
        for (int g = 0; g < groups.Count; g++)
        {
            var group = groups[g];
            var data = group.Data;
            List<Instance> list = group.Instances;

            Camera cCamera = data.ReferenceCamera;

            for (int i = 0; i < group.Instances.Count; i++)
            {
                var instance = group.Instances[i];

                // Not yet started, so the visual stays hidden and untouched.
                if (Time.time < instance.StartTime)
                {
                    continue;
                }

                if (!instance.Visuals.gameObject.activeSelf)
                {
                    instance.Visuals.gameObject.SetActive(true);
                }

                // Finished: the visual goes back to its pool, or is destroyed when no pool exists,
                // then the pivot pulses and a collect sound plays, once per visual.
                if (Time.time > instance.EndTime)
                {
                    var pool = GetPool(instance.VisualsPrefabId);
                    if (pool != null)
                    {
                        instance.Visuals.gameObject.SetActive(false);
                        pool.Add(instance.Visuals);
                    }
                    else
                    {
                        Destroy(instance.Visuals.gameObject);
                    }

                    // The i-- keeps the loop on the entry that moved into this slot.
                    list.RemoveAt(i--);
                    if (pivot != null)
                    {
                        pivot.AddInstance(PulseColour, PulseIn, PulseOut, 0.0f);
                    }
                    if (list.Count == 0)
                    { busy.Dispose(); }

                    // Sound priority: the burst's own sound, then this component's, then the audio
                    // manager's resource collect sound.
                    var collectSound = data.CollectSound != null ? data.CollectSound : CollectSound;
                    if (collectSound != null)
                    { collectSound.PlayOrNull(); }
                    else
                    { Scene.Instance.AudioManager.ResourceCollect.PlayOrNull(); }

                    continue;
                }

                // The swing phase starts when the hop ends and runs to the visual's end time.
                float tSwingEnd = instance.StartTime + instance.BounceDuration;
                float dSwing = instance.EndTime - tSwingEnd;

                Transform vpref = VisualsPrefabs[instance.VisualsPrefabId];
                Vector3 pos = instance.Visuals.position;
                Quaternion rot = vpref.localRotation;
                Vector3 scale = vpref.localScale;

                // Grows from zero to the full prefab scale over the first 0.2 s after start.
                scale *= Mathf.InverseLerp(0.0f, 200.0f / 1000.0f, tCurr - instance.StartTime);

                pos -= GetSwingAt((tPrev - tSwingEnd) / dSwing, instance);

                // Progress toward the pivot from Easing.StatefulPowerIn over the swing phase;
                // while it is not positive the visual only hops and swings.
                float hit = Easing.StatefulPowerIn(Time.time - tSwingEnd, Time.deltaTime, dSwing, 5.0f);
                if (hit > 0.0f && pivot != null)
                {
                    // Visual in another camera's space: its position is replaced outright by an
                    // eased path from the hop landing point to the pivot, converted with UIToMain,
                    // while it shrinks to 40 percent.
                    if (cCamera != uiCamera)
                    {
                        float tt = Easing.PowerInOut(0.0f, 1.0f, 5.0f, Mathf.InverseLerp(0.0f, dSwing, Time.time - tSwingEnd));
                        Vector3 a = instance.StartPosition + instance.BounceOffset;
                        Vector3 b = mgr.UIToMain(pivot.transform.position, 10.0f);
                        pos = Vector3.Lerp(a, b, tt);

                        scale *= Mathf.Lerp(1.0f, 0.4f, tt);
                    }
                    else
                    {
                        // Same space as the pivot: each frame the visual moves the fraction hit of
                        // the remaining distance to it.
                        Vector3 target = pivot.transform.position;
                        pos = Vector3.Lerp(pos, target, hit);
                    }
                }

                // The vertical bounce is applied by delta like the swing; the sideways hop
                // advances only before homing starts, so it adds no drift once the visual flies to
                // the pivot.
                if (instance.BounceDuration > 0.0f)
                {
                    pos -= GetBounceAt((tPrev - instance.StartTime) / instance.BounceDuration);
                    if (hit <= 0.0f)
                    {
                        pos -= GetBounceXAt((tPrev - instance.StartTime) / instance.BounceDuration, instance);
                        pos += GetBounceXAt((tCurr - instance.StartTime) / instance.BounceDuration, instance);
                    }
                    pos += GetBounceAt((tCurr - instance.StartTime) / instance.BounceDuration);

                    // Rotation eases from the prefab rotation to BounceRotation over the hop and
                    // then holds there.
                    rot *= Quaternion.Lerp(Quaternion.identity, instance.BounceRotation,
                        Easing.PowerOut(0.0f, 1.0f, 2.0f, Mathf.InverseLerp(0.0f, instance.BounceDuration, Time.time - instance.StartTime)));
                }

                pos += GetSwingAt((tCurr - tSwingEnd) / dSwing, instance);

                instance.Visuals.position = pos;
                if (DoRotation)
                {
                    instance.Visuals.localRotation = rot;
                }
                instance.Visuals.localScale = scale;
            }

            // Groups emptied this frame are removed, and g-- keeps the index on the next group.
            if (list.Count == 0)
            {
                groups.RemoveAt(g--);
            }
        }
    }

    /// <summary>
    /// Returns null for an id outside the pools, and the expiry step then destroys the visual.
    /// </summary>
    private List<Transform> GetPool(int poolId)
    {
        if (poolId >= 0 && poolId < prefabPools.Length)
        {
            return prefabPools[poolId];
        }
        return null;
    }

    /// <summary>
    /// All three terms are zero at both ends, so swing adds nothing at start or arrival. The Swing
    /// term peaks at exactly 1 halfway, and the SwingIn and SwingOut terms peak at about 0.74 a
    /// third and two thirds of the way. Because of the clamp, once both frames are past the end the
    /// subtracted and added values cancel.
    /// </summary>
    public Vector3 GetSwingAt(float timeN, Instance instance)
    {
        timeN = Mathf.Clamp01(timeN);

        // [0,(0...1),1] = SwingIn * (t*(1-t)^2 / 0.2) + Swing * (t*(1-t) / 0.25) + SwingOut * (t^2*(1-t) / 0.2)
        return SwingIn * (timeN * (1.0f - timeN) * (1.0f - timeN) / 0.2f) +
            instance.Swing * (timeN * (1 - timeN) / 0.25f) +
            SwingOut * (timeN * timeN * (1 - timeN) / 0.2f) + Vector3.zero;
    }
    private Vector3 GetBounceXAt(float timeN, Instance instance)
    {
        return instance.BounceOffset * Easing.PowerOut(0, 1, 2, timeN);
    }
    /// <summary>
    /// The offset is only along y; Mathf.Lerp clamps timeN, so past the hop's duration the value
    /// holds and the frame deltas cancel.
    /// </summary>
    private Vector3 GetBounceAt(float timeN)
    {
        return new Vector3(0, 0.500f, 0) * Easing.Bounce(1.0f, 0.0f, Mathf.Lerp(-0.4f / 1.10f, 1.0f, timeN));
    }
}
