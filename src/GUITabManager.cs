/*
 * Drives a set of UITab pages each frame. It animates the panel sliding in on open, the slide from
 * tab to tab, the title, the selection marker and the mask, and a screen dim, and it toggles
 * configured objects by the time since the last page change. NotifyTransition runs on each page
 * change: it reorders or toggles the tab buttons, reverts sibling managers and plays a sound.
 * Update derives every animation value from Active, LastActive and their activation timers.
 * Opacity is shared across all instances through a static list, so the camera manager is told only
 * when a manager's opaque state flips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUITabManager : GUISubManager {

	public ColourStack DimStack;
	private ColourStack.Instance dimInstance;

	/// <summary>
	/// Offsets captured in Awake, stored as a Rect with min = offsetMin and max = offsetMax; the
	/// OffsetOpen animation returns to these when closed and derives its open target from them.
	/// </summary>
	private Rect offsetOpenOffset;

	public Text TXT_Title;
    public RectTransform SelectedMarker;
    public RectMask2D TabMask;
    public ComponentEnableData[] ComponentEnable;

	public bool IsOccludeUI;
	/// <summary>
	/// Shared by every GUITabManager and holds those currently reporting opaque, so OpaqueCount is
	/// the number of occluding managers.
	/// </summary>
	private static List<GUITabManager> opaqueManagers = new List<GUITabManager>();
	public static int OpaqueCount {
		get {
			return opaqueManagers.Count;
		}
	}

	public GUIManager[] Siblings;

	public UITab[] Tabs;

	/// <summary>
	/// Zero or more moves the new tab's button to that sibling index and the old one to index 0;
	/// -100 hides the new button and shows the old; -200 makes only the new button
	/// non-interactable; other negative values leave buttons alone.
	/// </summary>
	public int ActiveTabIndex = -1;

	public AudioSourceRandomizer TabOpen;
	public AudioSourceRandomizer TabClose;
	public AudioSourceRandomizer TabSwitch;

	/// <summary>
	/// Direction and distance, in anchor units, that pages slide when switching tabs; zero turns
	/// the slide off.
	/// </summary>
	public Vector2 OffsetSlide = Vector2.zero;
	public Vector2 OffsetOpen = Vector2.zero;

	public new void Awake() {
		base.Awake();

		RectTransform rt = (RectTransform) transform;
		offsetOpenOffset = Rect.MinMaxRect(
			rt.offsetMin.x, rt.offsetMin.y,
			rt.offsetMax.x, rt.offsetMax.y
		);
	}

	public void OnDisable() {
		if (IsOccludeUI)
			NotifOpaque(this, false);
	}

	public bool IsOpaque() {
		// Reaches 1 at 0.2 s after activation (0.1 s delay plus 0.1 s ramp), and is 1 during any
		// switch where both pages are set.
		float activation = GetActivation(0.1f, 0.1f, 0.1f, 0f);
		return activation >= 0.99f;
	}

	public bool IsFullyOpen() {
		// With a 0.4 s ramp after the 0.1 s delay, this reaches 1 only 0.5 s after activation.
		float activation = GetActivation(0.4f, 0.1f, 0.1f, 0f);
		return activation >= 0.99f;
	}

	public new void Update() {
		base.Update();

		// Update background opacity and such.
		for (int i = 0; i < Tabs.Length; i++)
			Tabs[i].BGUpdate();

		// Display/hide/whatever components.
		float sinceDeactive = Active != null ? Active.TimeSinceActivation : LastActive != null ? LastActive.TimeSinceDeactivation : float.MaxValue;

		// sinceDeactive is the time since the active page opened, else since the last page closed,
		// else float.MaxValue. With DisableWhileActive false the raw test is inverted. For
		// example, with DeactiveTime 0.2 and a tab open for 0.3 s the raw test is true, so the
		// object is off; after closing it stays off for ActiveTime seconds, then returns.
		for (int i = 0; i < ComponentEnable.Length; i++) {
			ComponentEnableData entry = ComponentEnable[i];
			bool active = Active != null ? sinceDeactive > entry.DeactiveTime : sinceDeactive < entry.ActiveTime;
			if (!entry.DisableWhileActive)
				active = !active;
			if (entry.GameObject != null)
				entry.GameObject.SetActive(active);
			if (entry.Component != null)
				entry.Component.enabled = active;
		}

		// NOTE: The initial tweak for open offset must be applied to depth values too!
		// NOTE: OffsetOpen requires the RectTransform to be centered in the middle / center stretechd!
		if (OffsetOpen != Vector2.zero) {
			RectTransform rt = (RectTransform) transform;
			Vector2 sizeActive = Vector2.zero;
			if (Active != null) {
				sizeActive = Active.rectTransform.rect.size;
			} else if (LastActive != null) {
				sizeActive = LastActive.rectTransform.rect.size;
			} else {
				sizeActive = rt.rect.size;
			}
			sizeActive.x = Mathf.Round(sizeActive.x);
			sizeActive.y = Mathf.Round(sizeActive.y);
			float diffFactor = 0f;
			// A bouncy ease is used only for a fresh open with no previous page, and a 0.2 s power
			// ease is used otherwise. Both get the previous frame's time as well as this frame's,
			// and the result is the fraction by which current values are lerped toward the targets
			// below.
			if (Active != null && LastActive == null) {
				diffFactor = Easing.MakeStateful(
					Easing.Bounce2(0f, 1f, 3, 1.5f, Mathf.Clamp01((sinceDeactive - Time.deltaTime) / 0.6f), 0.07f),
					Easing.Bounce2(0f, 1f, 3, 1.5f, Mathf.Clamp01((sinceDeactive) / 0.6f), 0.07f)
				);
			} else {
				diffFactor = Easing.StatefulPowerInOut(sinceDeactive, Time.deltaTime, 0.2f, 2f);
			}
			Vector2 offsetMin = offsetOpenOffset.min;
			Vector2 offsetMax = offsetOpenOffset.max;
			// While open, the axis named by OffsetOpen (y wins if both are set) is shifted by the
			// captured span toward OffsetOpen's sign. For example, min.y -50 and max.y 50 with
			// OffsetOpen.y > 0 give targets 50 and 150, and with OffsetOpen.y < 0 they give -150
			// and -50.
			if (Active != null) {
				if (OffsetOpen.y != 0) {
					offsetMin.y = -offsetOpenOffset.max.y + 2f * (OffsetOpen.y > 0 ? offsetOpenOffset.max.y : offsetOpenOffset.min.y);
					offsetMax.y = -offsetOpenOffset.min.y + 2f * (OffsetOpen.y > 0 ? offsetOpenOffset.max.y : offsetOpenOffset.min.y);
				} else {
					offsetMin.x = -offsetOpenOffset.max.x + 2f * (OffsetOpen.x > 0 ? offsetOpenOffset.max.x : offsetOpenOffset.min.x);
					offsetMax.x = -offsetOpenOffset.min.x + 2f * (OffsetOpen.x > 0 ? offsetOpenOffset.max.x : offsetOpenOffset.min.x);
				}
			}
			// Slant the alignment if necessary.
			Vector2 anchorMin = rt.anchorMin;
			Vector2 anchorMax = rt.anchorMax;
			if (OffsetOpen.x != 0) {
				anchorMin = anchorMin.OX(0);
				anchorMax = anchorMax.OX(1f);
			}
			if (OffsetOpen.y != 0) {
				anchorMin = anchorMin.OY(0);
				anchorMax = anchorMax.OY(1f);
			}
			// When closed, the stretched anchors are pushed back by OffsetOpen: (0,1) moves them
			// from 0..1 to -1..0, one parent height below.
			if (Active == null) {
				anchorMin -= OffsetOpen;
				anchorMax -= OffsetOpen;
			}
			rt.offsetMin = Vector2.LerpUnclamped(rt.offsetMin, offsetMin, diffFactor);
			rt.offsetMax = Vector2.LerpUnclamped(rt.offsetMax, offsetMax, diffFactor);
			rt.anchorMin = Vector2.LerpUnclamped(rt.anchorMin, anchorMin, diffFactor);
			rt.anchorMax = Vector2.LerpUnclamped(rt.anchorMax, anchorMax, diffFactor);
		}

		// Taking the old sliding effect with checkers and stuff! Yay!
		float flip = 0f;
		if (OffsetSlide != Vector2.zero) {
			// During a switch the old page slides from 0 to flip and the new one from -flip to 0.
			// flip is 1 when the old page sits at or after the new one among siblings, so with
			// OffsetSlide (1,0) the old page leaves rightward over 0.15 s.
			if (LastActive != null && Active != null && Active != LastActive) {
				flip = LastActive.transform.GetSiblingIndex() >= Active.transform.GetSiblingIndex() ? 1f : -1f;
				float activation = Easing.PowerInOut(0f, flip, 3f, Mathf.Clamp01(sinceDeactive / 0.15f));
				UpdateTabSlide(LastActive, activation);
				UpdateTabSlide(Active, activation - flip);

			} else if (Active != null) {
				UpdateTabSlide(Active, 0f);
			}
		}

		Text title = TXT_Title;
		if (title != null) {
			// The title dips to 0.3 alpha on a change and recovers over 0.1 s; it stays opaque
			// when nothing is open or the page did not change.
			title.color = title.color.SetA(Active == null || Active == LastActive ? 1f : Easing.PowerOut(0.3f, 1f, 2f, Mathf.InverseLerp(0f, 0.1f, sinceDeactive)));
            Vector2 pivot_t = new Vector2(0.5f, 0.5f);
            // flip is zero outside a slide switch, so the pivot only nudges during one, easing
            // back from 0.1 over 0.2 s.
            pivot_t += flip * Easing.PowerOut(0.1f, 0f, 3f, Mathf.InverseLerp(0f, 0.2f, sinceDeactive)) * OffsetSlide;

            // Incredibly shoddy; assumes top and vertical slide.
            if (OffsetSlide.y == 0f && Active is UITab && ((UITab)Active).ScrollRect != null) {
                // Apply the vertical scroll to this thing as well, sigh.
                float scroll = ((UITab)Active).ScrollRect.content.offsetMax.y * -0.003f;
                if (!float.IsNaN(scroll))
                    pivot_t.y += scroll;
            }

            title.rectTransform.pivot = pivot_t;
        }

        if (SelectedMarker != null)
        {
            Vector2 pivot = SelectedMarker.pivot;
            // Same nudge as the title on the marker's y pivot, from 0.2 back to 0 over 0.2 s.
            pivot.y = 0.5f + flip * Easing.PowerOut(0.2f, 0f, 3f, Mathf.InverseLerp(0f, 0.2f, sinceDeactive));
            SelectedMarker.pivot = pivot;
        }

        // NotifyTransition turns the mask on; here it stays on only for the first 0.15 s after the
        // change.
        if (TabMask != null)
            TabMask.enabled = 0f <= sinceDeactive && sinceDeactive < 0.15f;

		// Ramps from 0 to 1 over 0.04 s, starting 0.16 s after activation, and fades over 0.1 s
		// after deactivation. For example, 0.18 s after opening it is (0.18 - 0.16) / 0.04 = 0.5.
		float dimActivation = GetActivation(0.04f, 0.1f, 0.16f, 0f);
		// The dim instance is made the first time dimming is needed and kept afterwards (no fades,
		// endless, as DialogBoxManager's); only its tint changes after that.
		if (dimInstance == null && dimActivation > 0f && DimStack != null)
			dimInstance = DimStack.AddInstance(Color.black, 0f, float.MaxValue, 0f);
		if (dimInstance != null)
			dimInstance.Tint = Color.black * dimActivation;

		if (IsOccludeUI)
			NotifOpaque(this, dimActivation > 0.99f);
	}

	/// <summary>
	/// When flip is set, v0 takes v1's negated component on each axis where scale is non-zero;
	/// otherwise v0 comes back unchanged.
	/// </summary>
	private Vector2 Flip(Vector2 scale, bool flip, Vector2 v0, Vector2 v1) {
		if (flip) {
			if (scale.x != 0)
				v0.x = -v1.x;
			if (scale.y != 0)
				v0.y = -v1.y;
		}
		return v0;
	}

	/// <summary>
	/// Places a page at activation times OffsetSlide in anchor units and keeps its anchor span 1
	/// wide: activation 0.5 with OffsetSlide (1,0) gives anchors x 0.5..1.5. Its Title pivot shifts
	/// by the same amount and fades to alpha 1 - |activation|, here 0.5.
	/// </summary>
	private void UpdateTabSlide(UIPage tab, float activation) {
		// Just Setting up for RTL/LTR based position swapping.
		RectTransform rt = tab.rectTransform;
		Vector2 anchorMin = rt.anchorMin;
		Vector2 anchorMax = rt.anchorMax;
		// The tab (buttons) should always start side by side (X axis).
		if (OffsetSlide.x != 0f) {
			anchorMin.x = activation * OffsetSlide.x;
			anchorMax.x = activation * OffsetSlide.x + 1f;
		}
		if (OffsetSlide.y != 0f) {
			anchorMin.y = activation * OffsetSlide.y;
			anchorMax.y = activation * OffsetSlide.y + 1f;
		}
		rt.anchorMin = anchorMin;
		rt.anchorMax = anchorMax;

		if (tab is UITab && ((UITab) tab).Title != null) {
			UITab uiTab = (UITab) tab;

			RectTransform title = uiTab.Title.rectTransform;
			Vector2 pivot = new Vector2(0.5f, 0.5f) + OffsetSlide * activation;

			if (OffsetSlide.y == 0f && uiTab.ScrollRect != null) {
				// Apply the vertical scroll to this thing as well, sigh.
				RectTransform ScrollContent = uiTab.ScrollRect.content;
				pivot.y += ScrollContent.offsetMax.y * -0.003f;
			}

			title.pivot = pivot;
            uiTab.Title.color = uiTab.Title.color.SetA(1f - Mathf.Abs(activation));
        }
	}

	/// <summary>
	/// Rises from 0 to 1 over inDur after inDelay since the active page opened, falls from 1 to 0
	/// over outDur after outDelay since the last page closed, and clamps the sum to 0..1.
	/// </summary>
	private float GetActivation(float inDur, float outDur, float inDelay, float outDelay) {
		// Recently both activated. Ignore OffsetOpen etc.
		if (LastActive != null && Active != null)
			return 1f;

		// Not recently both activated. Follow standard behaviour.
		float sinceLast = LastActive != null ? Mathf.InverseLerp(
			outDur,
			0f,
			LastActive.TimeSinceDeactivation - outDelay
		) : 0f;
		float sinceCurrent = Active != null ? Mathf.InverseLerp(
			0f,
			inDur,
			Active.TimeSinceActivation - inDelay
		) : 0f;
		return Mathf.Clamp01(sinceCurrent + sinceLast);
	}

	/// <summary>
	/// Opacity, sibling reverts and the RTInfo snapshot happen before base.NotifyTransition;
	/// button, marker, mask and sound updates follow it.
	/// </summary>
	public override void NotifyTransition(UIPage oldPage, UIPage newPage) {
		UITab oldTab = oldPage as UITab;
		UITab newTab = newPage as UITab;

        if (IsOccludeUI)
        {
            if (newTab != null)
                NotifOpaque(this, true);
            else
                NotifOpaque(this, false);
        }

		if (newPage != null) {
			for (int i = 0; i < Siblings.Length; i++)
				Siblings[i].RevertToEntry();
		}

		// Captures the tab's RectTransform layout only the first time it is opened.
		if (newTab != null && newTab.RTInfo == null)
			newTab.RTInfo = new RectTransformInfo(newTab.rectTransform);

		base.NotifyTransition(oldPage, newPage);

		UIButton oldButton = oldTab == null ? null : oldTab.Button;
		UIButton newButton = newTab == null ? null : newTab.Button;
		if (ActiveTabIndex >= 0) {
			if (oldButton != null)
				oldButton.transform.SetSiblingIndex(0);
			if (newButton != null)
				newButton.transform.SetSiblingIndex(ActiveTabIndex);
		} else if (ActiveTabIndex == -100) {
			if (oldButton != null)
				oldButton.gameObject.SetActive(true);
			if (newButton != null)
				newButton.gameObject.SetActive(false);
		} else if (ActiveTabIndex == -200) {
			if (oldButton != null)
				oldButton.interactable = true;
			if (newButton != null)
				newButton.interactable = false;
		}
		if (oldButton != null)
			oldButton.SetState(true, true);
		if (newButton != null)
			newButton.SetState(true, false);

        if (SelectedMarker != null && newButton != null)
            SelectedMarker.position = newButton.transform.position;

        if (TabMask != null)
            TabMask.enabled = true;

        // Opening plays TabOpen, closing plays TabClose and any other change plays TabSwitch;
        // nothing plays when LastNavigation is None or both pages are null.
        if (LastNavigation != Navigation.None) {
			if (newPage != null || oldPage != null)
				(oldPage == null ? TabOpen : newPage == null ? TabClose : TabSwitch).PlayOrNull();
		}

	}

	/// <summary>
	/// Returns early when already in the requested state, so the camera manager hears only of
	/// changes and the list never holds duplicates.
	/// </summary>
	private void NotifOpaque(GUITabManager manager, bool enable) {
		bool hadOpaque = opaqueManagers.Contains(manager);
		if (hadOpaque == enable)
			return;

		Singleton<Scene>.Instance.CameraManager.NotifyOpaqueUI(this, enable);

		if (enable)
			opaqueManagers.Add(manager);
		else
			opaqueManagers.Remove(manager);

	}

	/// <summary>
	/// Per-entry timing for the ComponentEnable toggles in Update; GameObject and Component are
	/// each optional.
	/// </summary>
	[Serializable]
	public struct ComponentEnableData {
		public GameObject GameObject;
		public Behaviour Component;
		public bool DisableWhileActive;
		public float ActiveTime;
		public float DeactiveTime;
	}

}
