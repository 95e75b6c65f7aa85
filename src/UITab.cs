/*
 * A page run by a GUITabManager that keeps its button, notification icon and visibility in step
 * with the manager. The manager calls BGUpdate every frame, and activation and deactivation raise
 * time-quality requirements on the scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UITab : UIPage {

	public GUITabManager Manager {
		get {
			return (GUITabManager) base.Manager;
		}
	}

    public UIButton Button;
    public Button CloseButton;
    public Text Title;
	public ScrollRect ScrollRect;
	public GameObject ICO_Notification;
	public RectTransformInfo RTInfo;
    [NonSerialized]
    private int dismissedNotifC = -1;

	public bool IsAvailable {
		get {
			return Button == null ? true : Button.interactable;
		}
	}

	public string Name {
		get {
			string name = this.name;
			// Strips a TAB_ prefix: TAB_Map gives Map.
			if (name.StartsWith("TAB_"))
				name = name.Substring(4);
			return name;
		}
	}

	public new void Awake() {
		base.Awake();
	}

	public override void Activate() {
		base.Activate();

		Singleton<Scene>.Instance.TimeQuality.Require(Scene.TQ_TabOpen);

		Singleton<Game>.Instance.Coordinator.NotifyButtonPressed(Button);
	}

	public override void Deactivate() {
		Singleton<Scene>.Instance.TimeQuality.Require(Scene.TQ_TabClose);

		// With no page now open or with OffsetSlide set, Deactivate_NoDisable is used instead of
		// the base Deactivate; Update hides the object once 0.12 s have passed.
		if (Manager.Active == null || Manager.OffsetSlide != Vector2.zero) {
			Deactivate_NoDisable();
		} else {
			base.Deactivate();
		}

	}

    public void ClearNotification() {
        dismissedNotifC = GetNotificationCount();
    }

	public new void Update() {
		if (!IsActive && TimeSinceDeactivation >= 0.12f) {
			// We're hiding now! :D
			gameObject.SetActive(false);
		}
	}

	public virtual int GetNotificationCount() {
		return 0;
	}

	public virtual void BGUpdate() {

		if (Button != null)
			Button.SetState(Manager.Active != null, Manager.Active == this);

		if (ICO_Notification != null) {
			if (IsActive || (Button != null && (!Button.isActiveAndEnabled || !Button.interactable))) {
				ICO_Notification.SetActive(false);
			} else {
				int newNotifC = GetNotificationCount();
                // The icon shows only when the count exceeds the count at the last
                // ClearNotification, and a falling count lowers that mark. For example, if cleared
                // at 3, a count of 5 shows the icon, and a drop to 2 resets the mark to 2.
                if (dismissedNotifC == -1) {
                    dismissedNotifC = 0;
                }
                if (newNotifC < dismissedNotifC) {
                    dismissedNotifC = newNotifC;
                }
                ICO_Notification.SetActive(newNotifC > dismissedNotifC);
			}
		}
	}

	public void SetEnabled(bool enable) {
		if (Button != null)
			Button.interactable = enable;
	}

}
