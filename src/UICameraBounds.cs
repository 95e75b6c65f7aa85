/*
 * Crops its own RectTransform horizontally so the width-to-height ratio never exceeds MaxAspect,
 * sizes side borders to the cropped space, and records the resulting viewport rectangles in
 * CurrentRect and FullRect. UpdateBounds does the work and needs the parent Canvas found in
 * OnEnable; the layout overrides do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UICameraBounds : LayoutGroup {
    [NonSerialized]
	private Canvas canvas;
	[NonSerialized]
	public Rect FullRect;
	[NonSerialized]
	public Rect CurrentRect;

	public RectTransform FullRT;

	public RectTransform Trans_BorderL;
	public RectTransform Trans_BorderR;

	public GUIManagerCF.EnableIfScaledData[] EnableIfScale;

	public float MaxAspect = 1f;

	public new void OnEnable() {
		base.OnEnable();
		canvas = GetComponentInParent<Canvas>();
	}

	public void UpdateBounds() {
		if (!Application.isPlaying)
			return;

		if (canvas == null)
			return;

		RectTransform rt = (RectTransform) transform;

		// Crop the bounds in case too much view is revealed.
		Rect rect = rt.rect;
		Vector2 offsetMin = rt.offsetMin;
		Vector2 offsetMax = rt.offsetMax;
		// Get proper size.
		rect.x -= offsetMin.x;
		// Adds the current horizontal offsets back, so the crop is measured from the uncropped
		// width rather than an already cropped one.
		rect.width -= offsetMax.x - offsetMin.x;

		float aspectCur = rect.width / rect.height;
		// Half the excess width goes on each side: height 1000, width 2000 and MaxAspect 1 give
		// aspect 2 and cropTarget 1000 * 1 / 2 = 500, leaving 1000 wide.
		float cropTarget = rect.height * (Mathf.Max(0f, aspectCur - MaxAspect) / 2f);
		float w = rt.rect.width; // Keep track of the current width.
		if (cropTarget != offsetMin.x) {
			rt.offsetMin = offsetMin.OX(cropTarget);
			rt.offsetMax = offsetMax.OX(-cropTarget);
			w = rt.rect.width;

			if (Trans_BorderL != null) {
				Trans_BorderL.offsetMax = Trans_BorderL.offsetMax.OX(-w/2f);
			}
			if (Trans_BorderR != null) {
				Trans_BorderR.offsetMin = Trans_BorderR.offsetMin.OX(w/2f);
			}
		}

		// Enable scale-dependant elements.
		for(int i = 0; i < EnableIfScale.Length;i++) {
			GUIManagerCF.EnableIfScaledData entry = EnableIfScale[i];
			bool active = aspectCur > entry.ReferenceWidth;
			// Stops at the first object already in the wanted state, leaving later ones untouched.
			for(int j = 0; j < entry.Objects.Length;j++) {
				if (entry.Objects[j].activeSelf == active)
					break;
				entry.Objects[j].SetActive(active);
			}
		}

		if (Trans_BorderL != null) {
			// Borders show only when more than half a unit is cropped and the clear camera's
			// background is not near black.
			bool active = cropTarget > 0.5f;
			if (
				active &&
				Singleton<CameraManager>.Instance.ClearCamera.backgroundColor.r < 0.01f &&
				Singleton<CameraManager>.Instance.ClearCamera.backgroundColor.g < 0.01f &&
				Singleton<CameraManager>.Instance.ClearCamera.backgroundColor.b < 0.01f
			)
				// Camera color black. Don't draw borders.
				active = false;

			if (active != Trans_BorderL.gameObject.activeSelf) {
				Trans_BorderL.gameObject.SetActive(active);
				Trans_BorderR.gameObject.SetActive(active);
			}
		}

		CurrentRect = GetViewportRect(rt);
		FullRect = FullRT != null ? GetViewportRect(FullRT) : CurrentRect;
	}

	/// <summary>
	/// Maps the rect's bottom-left and top-right corners through world space into the canvas
	/// camera's viewport, where 0..1 spans the screen.
	/// </summary>
	private Rect GetViewportRect(RectTransform rt) {
		Camera camera = canvas.worldCamera;
		Rect rect = rt.rect;
		// Bottom left
		Vector3 bl = rt.TransformPoint(rect.min);
		// Upper right
		Vector3 tr = rt.TransformPoint(rect.max);
		// Convert to viewport point
		bl = camera.WorldToViewportPoint(bl);
		tr = camera.WorldToViewportPoint(tr);

		return Rect.MinMaxRect(bl.x, bl.y, tr.x, tr.y);
	}

	public override void CalculateLayoutInputVertical() {
	}

	public override void SetLayoutHorizontal() {
	}

	public override void SetLayoutVertical() {
	}
}
