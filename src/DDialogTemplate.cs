/*
 * A dialog box layout that the DialogManager shows for a speech. It records its avatar's starting
 * rect, passes taps on itself to the manager, and moves its avatar and text layout to the
 * speaker's side.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DDialogTemplate : MonoBehaviour, IPointerDownHandler {
	[HideInInspector]
	public DialogManager Manager;

	public CanvasGroup Group;
	public Image Avatar;
	public RectTransform SpeechBubble;
	public Text NameText;
	public Text SpeechText;
	public Text TapCue;
	public Transform[] AnimateAfterText;
	public bool AllowParentChange;

	public RectTransformInfo AvatarInfo;

	public string Name {
		get { return name; }
	}

	public void Initialise(DialogManager manager) {
		if (Avatar != null) {
			// A fresh snapshot of the avatar's rect is taken each time the manager initialises the
			// template.
			AvatarInfo = new RectTransformInfo(Avatar.rectTransform);
		}
		Manager = manager;
	}

	public void OnPointerDown(PointerEventData eventData) {
		Manager.OnPointerDown(eventData);
	}

	public void SetCharacter(DCharacterVariant character) {
		// Left maps to 0, Right to 1 and Centre to 0.5.
		float pivotX = character.Character.Position == DCharacter.Positions.Left ? 0f :
			character.Character.Position == DCharacter.Positions.Right ? 1f : 0.5f;
		if (Avatar != null) {
			var rt = Avatar.rectTransform;
			rt.pivot = rt.pivot.OX(pivotX);
			rt.anchorMin = rt.anchorMin.OX(pivotX);
			rt.anchorMax = rt.anchorMax.OX(pivotX);
			Avatar.sprite = character.Sprite;
			// Variants with no sprite hide the avatar image.
			Avatar.enabled = character.Sprite != null;
		}
		if (NameText != null) {
			SetPivot(NameText.rectTransform, pivotX);
		}
		if (SpeechText != null) {
			SetPivot(SpeechText.rectTransform, pivotX);
		}
	}
	private void SetPivot(RectTransform rt, float pivX) {
		// The two horizontal insets are sorted, so offsetMin.x 20 and offsetMax.x -80 give left 20
		// and right 80. For pivots above 0.5 the larger value is passed through OX into offsetMin;
		// otherwise the smaller one is.
		float left = Mathf.Min(rt.offsetMin.x, -rt.offsetMax.x);
		float right = Mathf.Max(rt.offsetMin.x, -rt.offsetMax.x);
		rt.offsetMin = rt.offsetMin.OX(pivX > 0.5f ? right : left);
		rt.offsetMax = rt.offsetMax.OX(pivX <= 0.5f ? -right : -left);
	}
}
