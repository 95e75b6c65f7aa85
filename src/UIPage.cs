using System;
using UnityEngine;

/// <summary>
/// A screen, tab, dialog, overlay or sequence, opened and closed by the GUIManager above it. The
/// manager activates the page it navigates to and deactivates the one it leaves. A page that closes
/// with Deactivate_NoDisable stays enabled so it can animate out, and hides itself later.
/// </summary>
public class UIPage : MonoBehaviour {

	[NonSerialized]
	private bool isActive;
	/// <summary>
	/// Never-opened pages count as opened and closed long ago.
	/// </summary>
	[NonSerialized]
	protected float activationTime = -100f;
	[NonSerialized]
	private float deactivationTime = -100f;
	[NonSerialized]
	private GUIManager manager;

	public bool IsActive {
		get { return isActive; }
	}

	/// <summary>
	/// Negative while a Delay is running.
	/// </summary>
	public float TimeSinceActivation {
		get { return Time.time - activationTime; }
	}

	public float TimeSinceDeactivation {
		get { return Time.time - deactivationTime; }
	}

	/// <summary>
	/// The nearest GUIManager above the page. The search starts at the parent, so a manager on the
	/// page's own object is the one for the pages inside it.
	/// </summary>
	public GUIManager Manager {
		get {
			if (manager == null)
				manager = FindManager();
			return manager;
		}
	}

	public RectTransform rectTransform {
		get { return (RectTransform) transform; }
	}

	public void Awake() {
		manager = FindManager();
	}

	private GUIManager FindManager() {
		for (Transform t = transform.parent; t != null; t = t.parent) {
			GUIManager found = t.GetComponent<GUIManager>();
			if (found != null)
				return found;
		}
		return null;
	}

	/// <summary>
	/// Called by the manager when the page becomes its active page.
	/// </summary>
	public virtual void Activate() {
		isActive = true;
		activationTime = Time.time;
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Called by the manager when it leaves the page; by default the page hides at once.
	/// </summary>
	public virtual void Deactivate() {
		Deactivate_NoDisable();
		Disable();
	}

	/// <summary>
	/// Marks the page closed but leaves its object enabled, so it can animate out.
	/// </summary>
	public void Deactivate_NoDisable() {
		isActive = false;
		deactivationTime = Time.time;
	}

	public virtual void Disable() {
		gameObject.SetActive(false);
	}

	/// <summary>
	/// 0..1: rises over inDur once inDelay has passed since activation, and while closed falls over
	/// outDur once outDelay has passed since deactivation.
	/// </summary>
	public float GetActivation(float inDur, float outDur, float inDelay, float outDelay) {
		if (isActive)
			return Mathf.InverseLerp(0f, inDur, TimeSinceActivation - inDelay);
		return Mathf.InverseLerp(outDur, 0f, TimeSinceDeactivation - outDelay);
	}

	/// <summary>
	/// Pushes the activation time into the future, so TimeSinceActivation runs negative for that
	/// long and the page's timed animation waits.
	/// </summary>
	public void Delay(float seconds) {
		activationTime += seconds;
	}

	public void NavigateToSelf() {
		Manager.NavigateTo(this);
	}

	/// <summary>
	/// Navigates to the page only when its manager is running, that is when the page above it is
	/// open. True when the page is active afterwards.
	/// </summary>
	public bool AttemptNavigateToSelf() {
		if (isActive)
			return true;
		GUIManager manager = Manager;
		if (manager == null || !manager.isActiveAndEnabled)
			return false;
		manager.NavigateTo(this);
		return isActive;
	}

	/// <summary>
	/// Goes back from this page if it is its manager's active page; false otherwise.
	/// </summary>
	public bool SendBack() {
		return Manager.SendBack(this);
	}

	public void ToggleSelf() {
		if (isActive)
			SendBack();
		else
			NavigateToSelf();
	}
}
