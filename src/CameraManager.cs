/*
 * Drives the main game camera each frame by blending a stack of pushed cameras, then layering
 * timed offset and rotation modifications, shake, viewport bounds and a vertical recentring tilt
 * on top. UpdateCamera is the per-frame entry: it applies the blended summation to MainCamera,
 * then UpdateCameraEnableds and UpdateBounds turn cameras on or off and fit the viewport, and last
 * the camera is pitched so its view centre eases toward a target height. Overlay, opaque-overlay
 * and opaque-UI registrations are kept in lists whose counts decide which cameras render, and a
 * reference count governs the clear colour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraManager : Singleton<CameraManager>
{
    public CameraShake CameraShake;

    public Camera ClearCamera;

    public Color RequiredClearColour = Color.black;

    public Camera MainCamera;

    public Camera UICamera;

    public Camera OverlayCamera;

    public UICameraBounds[] CameraBounds;

    /// <summary>
    /// Counts NotifyClearRequired(true) calls not yet matched by a false call; only the crossings
    /// between zero and one change camera state.
    /// </summary>
    private int clearRequiredCount;

    private Color clearColour;

    /// <summary>
    /// Active modifications; UpdateCamera sums their eased weights each frame and drops each one
    /// once its in and out phases have both elapsed.
    /// </summary>
    private List<Modification> modifications = new List<Modification>();
    public float BoundsCorrectionFactor = 1f;
    public float BoundsCorrectionRate = 10f;

    public CameraSummationStack Summation = new CameraSummationStack();

    /// <summary>
    /// Smoothed viewport-space height that UpdateCamera tilts the camera toward; it starts at the
    /// centre of the screen.
    /// </summary>
    private float camCenterY = 0.5f;

    public CameraManager()
    {
    }

    public Modification BeginModification()
    {
        // With an out duration of float.MaxValue the modification never reaches its expiry age, so
        // it lasts until EndModification is called on it.
        return this.BeginModification(Vector3.zero, Quaternion.identity, 0f, float.MaxValue);
    }

    public Modification BeginModification(Vector3 delta, Quaternion rotation, float durIn, float durOut)
    {
        Modification modification = new Modification()
        {
            Offset = delta,
            Rotation = rotation,
            DurationIn = durIn,
            DurationOut = durOut,
            StartTime = Time.time
        };
        // The returned instance is the one held in the list, so a caller may change Offset,
        // Rotation or FOV on it while it runs.
        this.modifications.Add(modification);
        return modification;
    }

    /// <summary>
    /// Starts the fade-out from whatever weight the fade-in has reached, by backdating StartTime so
    /// that (1 - weight) of the out phase counts as already elapsed. Example: DurationIn 1, begun
    /// 0.25 s ago, duration 2 gives weight 0.25 and StartTime of now minus 2.5, so UpdateCamera
    /// sees 1.5 s of the 2 s out phase gone and a quarter left. The caller's reference is nulled,
    /// so it cannot end the same modification twice through it.
    /// </summary>
    public void EndModification(ref Modification modification, float duration = 0f)
    {
        if (modification == null)
        {
            return;
        }
        // A zero or negative DurationIn counts as fully faded in.
        float weight = (modification.DurationIn <= 0f ? 1f : Mathf.Clamp01((Time.time - modification.StartTime) / modification.DurationIn));
        modification.DurationOut = duration;
        modification.StartTime = Time.time - modification.DurationIn - ((1f - weight) * modification.DurationOut);
        modification = null;
    }

    private List<MonoBehaviour> overlays = new List<MonoBehaviour>();

    public bool HasOverlays
    {
        get
        {
            return this.overlays.Count > 0;
        }
    }

    /// <summary>
    /// The Contains check makes repeated calls with the same state do nothing. Enabling turns the
    /// overlay camera on at once, while turning it off is left to UpdateCamera once no overlay of
    /// either kind remains.
    /// </summary>
    public void NotifyOverlay(MonoBehaviour item, bool enabled)
    {
        if (this.overlays.Contains(item) != enabled)
        {
            if (enabled)
            {
                this.overlays.Add(item);
            }
            else
            {
                this.overlays.Remove(item);
            }

            if (enabled)
            {
                OverlayCamera.gameObject.SetActive(true);
            }
        }
    }

    private List<MonoBehaviour> opaqueOverlays = new List<MonoBehaviour>();

    public bool HasOpaqueOverlays
    {
        get
        {
            return this.opaqueOverlays.Count > 0;
        }
    }

    /// <summary>
    /// Same bookkeeping as NotifyOverlay; an opaque overlay also switches off both MainCamera and
    /// UICamera in UpdateCameraEnableds.
    /// </summary>
    public void NotifyOpaqueOverlay(MonoBehaviour item, bool enabled)
    {
        if (this.opaqueOverlays.Contains(item) != enabled)
        {
            if (enabled)
            {
                this.opaqueOverlays.Add(item);
            }
            else
            {
                this.opaqueOverlays.Remove(item);
            }

            if (enabled)
            {
                OverlayCamera.gameObject.SetActive(true);
            }
        }
    }

    private List<MonoBehaviour> opaqueUIs = new List<MonoBehaviour>();

    public bool HasOpaqueUI
    {
        get
        {
            return this.opaqueUIs.Count > 0;
        }
    }

    /// <summary>
    /// Opaque UI only switches off MainCamera in UpdateCameraEnableds and leaves the overlay camera
    /// alone.
    /// </summary>
    public void NotifyOpaqueUI(MonoBehaviour item, bool enabled)
    {
        if (this.opaqueUIs.Contains(item) != enabled)
        {
            if (enabled)
            {
                this.opaqueUIs.Add(item);
            }
            else
            {
                this.opaqueUIs.Remove(item);
            }
        }
    }

    /// <summary>
    /// Uses the first active and enabled entry of CameraBounds, if any. MainCamera renders only
    /// with no opaque UI, no opaque overlay and, when bounds exist, a current rect of positive
    /// width and height; UICamera renders unless an opaque overlay is present.
    /// </summary>
    public void UpdateCameraEnableds()
    {
        UICameraBounds theBounds = null;
        for (int i = 0; i < this.CameraBounds.Length; i++)
        {
            if (this.CameraBounds[i].isActiveAndEnabled)
            {
                theBounds = this.CameraBounds[i];
                break;
            }
        }

        bool cameraHasVisibility = true;
        if (theBounds != null && theBounds.isActiveAndEnabled)
        {
            theBounds.UpdateBounds();
            var rect = theBounds.CurrentRect;
            cameraHasVisibility = rect.width > 0 && rect.height > 0;
        }

        this.MainCamera.enabled = ((this.opaqueUIs.Count == 0) && (this.opaqueOverlays.Count == 0)) && cameraHasVisibility;
        this.UICamera.enabled = this.opaqueOverlays.Count == 0;
    }

    /// <summary>
    /// Fits MainCamera's viewport to the first active bounds, or the full screen when none is
    /// active, and scales the field of view by the ratio of current to full height. Example: a
    /// current rect half the full height halves the field of view. When reached from UpdateCamera
    /// the field of view was just set by Apply, so the scaling does not build up from frame to
    /// frame.
    /// </summary>
    public void UpdateBounds()
    {
        UICameraBounds theBounds = null;
        for (int i = 0; i < this.CameraBounds.Length; i++)
        {
            if (this.CameraBounds[i].isActiveAndEnabled)
            {
                theBounds = this.CameraBounds[i];
                break;
            }
        }

        if ((this.CameraBounds != null) && (this.MainCamera.isActiveAndEnabled))
        {
            Rect currentRect = new Rect(0f, 0f, 1f, 1f);
            Rect fullRect = new Rect(0f, 0f, 1f, 1f);
            if (theBounds != null)
            {
                fullRect = theBounds.FullRect;
                currentRect = theBounds.CurrentRect;
                fullRect = theBounds.FullRect;
            }

            // Make sure our rect isn't zero pixels high
            currentRect.height = Mathf.Max(currentRect.height, 8f / Screen.height);

            // On a 1080-pixel screen the minimum height above is 8/1080, about 0.0074 of the
            // viewport.
            this.MainCamera.rect = currentRect;
            this.MainCamera.fieldOfView *= currentRect.height / fullRect.height;
        }
    }

    /// <summary>
    /// Each true call needs a matching false call. Example: two true calls raise the count to 2 and
    /// switch MainCamera to a solid clear with RequiredClearColour on ClearCamera; the first false
    /// leaves things as they are, and the second restores the saved colour and sets MainCamera to
    /// clear nothing.
    /// </summary>
    public void NotifyClearRequired(bool enable)
    {
        var old = clearRequiredCount > 0;
        this.clearRequiredCount += enable ? 1 : -1;
        var val = clearRequiredCount > 0;
        if (val && !old)
        {
            MainCamera.clearFlags = CameraClearFlags.SolidColor;
            // The clear camera's colour is kept aside while the required colour is shown, and is
            // copied back when the count returns to zero.
            clearColour = ClearCamera.backgroundColor;
            ClearCamera.backgroundColor = RequiredClearColour;
        }

        if(!val)
        {
            if(old)
            {
                ClearCamera.backgroundColor = clearColour;
                MainCamera.clearFlags = CameraClearFlags.Nothing;
            }
        }
    }

    /// <summary>
    /// While a clear is required, the colour saved earlier is what comes back when the count
    /// reaches zero, so a colour set here in that time is overwritten then.
    /// </summary>
    public void SetClearColour(Color color)
    {
        ClearCamera.backgroundColor = color;
    }

    /// <summary>
    /// Checks UICamera, then OverlayCamera, then MainCamera, returning the first whose game object
    /// is on the layer, or null.
    /// </summary>
    public Camera GetCameraFromLayer(int layer)
    {
        if (this.UICamera != null && this.UICamera.gameObject.layer == layer)
        {
            return this.UICamera;
        }

        if (this.OverlayCamera != null && this.OverlayCamera.gameObject.layer == layer)
        {
            return this.OverlayCamera;
        }

        if (this.MainCamera != null && this.MainCamera.gameObject.layer == layer)
        {
            return this.MainCamera;
        }

        return null;
    }

    public void PushCamera(Camera camera, float delay = 0f, float duration = 0.5f)
    {
        if (Time.timeSinceLevelLoad == 0)
            delay = -10f;
        Summation.Add(camera, delay, duration, 0);
    }

    public void PopCamera(Camera camera, float delay = 0f, float duration = -1f)
    {
        Summation.Remove(camera, delay, duration);
    }

    /// <summary>
    /// UpdateCamera copies the culling mask of this camera, the stack's first item, onto
    /// MainCamera.
    /// </summary>
    public Camera GetFirstCamera()
    {
        return this.Summation.Items[0].Value;
    }

    /// <summary>
    /// Order matters: the summation is applied first so every later step adds to freshly set
    /// values, modifications and shake stack onto that pose, the enable and bounds updates then see
    /// this frame's viewport, and the recentring tilt runs last on the final rect and field of
    /// view. A zero-width summed viewport skips all pose changes but still updates enables and the
    /// overlay camera.
    /// </summary>
    public void UpdateCamera()
    {
        CameraSummation summation = this.Summation.GetValue();
        if (summation.ViewportRect.width > 0f)
        {
            Camera camera = this.MainCamera;
            summation.Apply(camera);
            this.MainCamera.backgroundColor = summation.BackgroundColor;
            // A transparent blended background leaves MainCamera clearing nothing.
            this.MainCamera.clearFlags = (summation.BackgroundColor.a > 0f ? CameraClearFlags.SolidColor : CameraClearFlags.Nothing);

            Vector3 offset = Vector3.zero;
            Quaternion rotation = Quaternion.identity;
            // Each live modification's weight is its in-ramp times its out-ramp, each ramp used
            // only when its duration is finite, then eased; offsets add, rotations compose, and
            // FOV deltas add onto the field of view Apply just set.
            for (int i = 0; i < this.modifications.Count; i++)
            {
                Modification modification = this.modifications[i];
                float age = Time.time - modification.StartTime;
                if (age >= modification.DurationIn + modification.DurationOut)
                {
                    // Stepping i back keeps the loop from skipping the item that slides into this
                    // slot.
                    this.modifications.RemoveAt(i);
                    i--;
                }
                else
                {
                    float amount = 1f;
                    if (modification.DurationIn < float.MaxValue)
                        amount *= Mathf2.Unlerp(0f, modification.DurationIn, age);
                    if (modification.DurationOut < float.MaxValue)
                        amount *= Mathf2.Unlerp(modification.DurationOut, 0f, age - modification.DurationIn);
                    amount = Easing.PowerInOut(0f, 1f, 2f, amount);
                    offset += modification.Offset * amount;
                    rotation *= Quaternion.Lerp(Quaternion.identity, modification.Rotation, amount);
                    camera.fieldOfView += modification.FOV * amount;
                }
            }

            camera.transform.position += offset;
            // Pre-multiplying applies the summed modification rotation in world axes on top of the
            // blended orientation.
            camera.transform.rotation = rotation * camera.transform.rotation;
            if (this.CameraShake != null)
                camera.transform.position += this.CameraShake.GetShake(Time.time);
        }

        UpdateCameraEnableds();
        if (summation.ViewportRect.width > 0f)
            UpdateBounds();

        if (summation.ViewportRect.width > 0f && this.MainCamera.isActiveAndEnabled)
        {
            Camera camera = this.MainCamera;
            // The target blends screen centre (0.5) and the viewport's centre by
            // BoundsCorrectionFactor; a rate above 100 snaps to it, otherwise camCenterY eases
            // toward it by a step of deltaTime times the rate, capped at 1.
            float targetCenterY = Mathf.Lerp(0.5f, camera.rect.center.y, this.BoundsCorrectionFactor);
            if (this.BoundsCorrectionRate > 100f)
                this.camCenterY = targetCenterY;
            else
                this.camCenterY = Easing.PowerOut(this.camCenterY, targetCenterY, 1f, Mathf.Clamp01(Time.deltaTime * this.BoundsCorrectionRate));

            // The gap is measured in viewport heights and turned into a pitch about the camera's
            // right axis. Example: camCenterY 0.5, rect centre 0.6 and height 0.8 give -0.125;
            // with a 60 degree field of view that is asin(-0.125 x 1.047), about -7.5 degrees.
            float centerOffset = (this.camCenterY - camera.rect.center.y) / camera.rect.height;
            float angle = Mathf.Asin(centerOffset * camera.fieldOfView * Mathf.Deg2Rad) * Mathf.Rad2Deg;
            camera.transform.rotation = camera.transform.rotation * Quaternion.AngleAxis(angle, Vector3.right);

            Camera firstCamera = GetFirstCamera();
            if (firstCamera != null)
                camera.cullingMask = firstCamera.cullingMask;
        }

        // The overlay camera is only deactivated here, once both overlay lists are empty.
        this.OverlayCamera.gameObject.SetActive(this.HasOverlays || this.HasOpaqueOverlays);
    }

    public void Shake(float intensity, float duration)
    {
        Shake(intensity, duration, Vector3.zero);
    }

    /// <summary>
    /// Does nothing when screen shake is off in the scene settings or no CameraShake is assigned.
    /// </summary>
    public void Shake(float intensity, float duration, Vector3 swing)
    {
        if (!Singleton<Scene>.Instance.Settings.GetScreenShake())
            return;
        if (this.CameraShake != null)
            this.CameraShake.Shake(intensity, duration, swing);
    }

    /// <summary>
    /// Maps a point seen by the UI camera to the point at depth along the main camera's ray through
    /// the same screen position; MainToUI does the reverse.
    /// </summary>
    public Vector3 UIToMain(Vector3 uipos, float depth = 10f)
    {
        Vector3 screenPoint = this.UICamera.WorldToScreenPoint(uipos);
        return RayExt.AtDistance(this.MainCamera.ScreenPointToRay(screenPoint), depth);
    }

    public Vector3 MainToUI(Vector3 uipos, float depth = 10f)
    {
        Vector3 screenPoint = this.MainCamera.WorldToScreenPoint(uipos);
        return RayExt.AtDistance(this.UICamera.ScreenPointToRay(screenPoint), depth);
    }

    /// <summary>
    /// A weighted sum of camera poses: Aggregate adds one camera scaled by its weight and Apply
    /// writes the total to a camera. OrthoSize carries the field of view, not an orthographic size.
    /// </summary>
    [Serializable]
    public struct CameraSummation
    {
        public Vector3 Position;
        public Vector3 Look;
        public Vector3 Up;
        public float OrthoSize;
        public Rect ViewportRect;
        public Color BackgroundColor;

        public static CameraSummation Aggregate(CameraSummation res, Camera camera, float amnt)
        {
            var cpos = camera.transform.position;
            var cfwd = camera.transform.forward;
            // The look target lies along forward at height / |forward.y|, with |forward.y| clamped
            // to 0.3..1, which lands on the y = 0 plane for a downward view. Example: height 10
            // looking 45 degrees down gives 10 / 0.707, about 14.1, reaching the ground; a
            // near-level view is capped at about 3.33 times the height.
            var clok = camera.transform.TransformPoint(Vector3.forward * cpos.y / Mathf.Clamp(Mathf.Abs(cfwd.y), 0.3f, 1f));
            var cosz = camera.fieldOfView;
            // The viewport is scaled from an empty rect toward the camera's rect by the weight
            // before being added, matching the weighting of the other fields.
            var crec = RectEx.Lerp(new Rect(), camera.rect, amnt);
            // A shake on the source camera itself is folded into its position.
            var cshk = camera.GetComponent<CameraShake>();
            if (cshk != null)
                cpos += cshk.GetShake(Time.time);

            res.Position += cpos * amnt;
            res.Look += clok * amnt;
            res.Up += camera.transform.TransformDirection(Vector3.up) * amnt;
            res.OrthoSize += cosz * amnt;
            res.ViewportRect = RectEx.Add(res.ViewportRect, crec);
            res.BackgroundColor += camera.backgroundColor * amnt;
            return res;
        }

        public void Apply(Camera camera)
        {
            var trans = camera.transform;

            trans.position = this.Position;
            trans.LookAt(this.Look, this.Up);
            camera.fieldOfView = this.OrthoSize;
            camera.rect = this.ViewportRect;

        }
    }

    /// <summary>
    /// UpdateCamera reads these fields every frame, so changes to a running instance take effect on
    /// the next update; FOV is added to the field of view and BeginModification leaves it at zero.
    /// </summary>
    [Serializable]
    public class Modification
    {
        public float StartTime;
        public float DurationIn;
        public float DurationOut;
        public float FOV;
        public Vector3 Offset;
        public Quaternion Rotation;
    }

    /// <summary>
    /// Hands the base stack Aggregate as the way to combine cameras and a cubic ease-in-out as its
    /// weighting curve.
    /// </summary>
    public class CameraSummationStack : SummationStack<Camera, CameraManager.CameraSummation>
    {
        public CameraSummationStack() : base(CameraSummation.Aggregate, EaseInOut)
        {
        }

        private static float EaseInOut(float l)
        {
            return Easing.PowerInOut(0f, 1f, 3f, l);
        }
    }
}
