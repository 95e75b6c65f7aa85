/*
 * Shows queued character speech in UI templates. Each BeginSpeech adds a SpeechInstance, and every
 * LateUpdate works out how visible each instance is, gives each template its most visible instance
 * and animates it. The instance on the most visible template becomes the active one, whose text is
 * typed out with a beep per word. Taps finish or dismiss the active speech, and fully faded
 * instances are removed. A Scene.Busy marker is held from the first queued speech until the list
 * empties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DialogManager : MonoBehaviour, IPointerDownHandler {
	/// <summary>
	/// Created when the first speech is queued and disposed when the last instance is removed.
	/// </summary>
	private Scene.Busy busy;

	public DDialogTemplate[] Templates;
	public DCharacter[] Characters;

	[NonSerialized]
	private int[] templateActInst;
	/// <summary>
	/// Scratch buffer refilled every LateUpdate with each template's most visible instance.
	/// </summary>
	private TemplateActivation[] _tmpTemplateActive;

	[NonSerialized]
	private int activeInstance = -1;
	/// <summary>
	/// Ordered oldest to newest, and stored indices are shifted down whenever an entry is removed.
	/// </summary>
	private List<SpeechInstance> instances = new List<SpeechInstance>();

	private StringBuilder builder = new StringBuilder();

	public DDialogTemplate GetTemplate(string name) {
		for (int i = 0; i < Templates.Length; i++) {
			if (Templates[i].Name == name) {
				return Templates[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Matches through DCharacter.IsNamed and returns the first match. A miss logs an error and
	/// returns null.
	/// </summary>
	public DCharacter GetCharacter(string name) {
		for (int i = 0; i < Characters.Length; i++) {
			if (Characters[i].IsNamed(name)) {
				return Characters[i];
			}
		}
		Debug.LogError("Character " + name + " not found");
		return null;
	}
	public DCharacterVariant GetCharacterVariant(string name, int variant = -1) {
		DCharacter ch = GetCharacter(name);
		if (ch == null) {
			// A missing character gives an empty pair with no character and variant 0.
			return new DCharacterVariant();
		} else {
			// -1 selects the last avatar sprite, and an index past the end falls back to 0.
			if (variant == -1) variant = ch.AvatarSprites.Length-1;
			if (variant >= ch.AvatarSprites.Length) {
				Debug.LogError("Variant id is out of range for " + name + ", using 0");
				variant = 0;
			}
			return new DCharacterVariant(ch, variant);
		}
	}
	
	private float GetVisActivation(SpeechInstance instance) {
		// Active speech fades in over 0.2 seconds, and inactive speech fades from 1 to 0 over 0.3
		// seconds. Deactivate shifts the start time so the fade-out begins at the current level.
		return instance.IsActive ? Mathf.InverseLerp(0f, 0.2f, instance.TimeSinceActive) :
			Mathf.InverseLerp(0.3f, 0f, instance.TimeSinceActive);
	}

	public SpeechInstance BeginSpeech(DCharacterVariant character, DDialogTemplate template, string text, float duration = -1, bool sound = true) {
		// template must be one of Templates, because its index becomes the instance's TemplateId.
		int i = Array.IndexOf(Templates, template);
		var speech = new SpeechInstance(character, i, text, duration);
		speech.Sound = sound;
		return BeginSpeech(speech);
	}
	public SpeechInstance BeginSpeech(SpeechInstance speech) {
		// The object is switched on before queueing, because LateUpdate hides it while the list is
		// empty.
		gameObject.SetActive(true);
		if (instances.Count == 0) {
			busy = new Scene.Busy(Scene.BusyId_Conversation);
		}
		float lastTime = Time.time;
		for (int i = 0; i < instances.Count; i++) {
			var pinst = instances[i];
			// Each earlier active speech pushes the start to 0.05 seconds from now. An inactive
			// one that has faded for t seconds pushes it only to now + 0.05 - t, so t = 0.02 gives
			// 0.03 seconds ahead. Until then TimeSinceActive is negative and the fade-in stays at
			// zero.
			lastTime = Mathf.Max(lastTime, Time.time + 0.05f - (pinst.IsActive ? 0 : pinst.TimeSinceActive));
		}
		speech.Activate(lastTime);
		instances.Add(speech);
		// Update immediately
		LateUpdate();
		// A disabled manager still registers the speech but force-cancels it at once, and the
		// second pass applies that change.
		if (!this.enabled) {
			CancelSpeech(true);
			LateUpdate();
		}
		return speech;
	}

	public void LateUpdate() {
		if (instances.Count == 0) {
			gameObject.SetActive(false);
			return;
		}

		int i;
		if (_tmpTemplateActive == null) {
			// On the first run every template is hidden and given a reference to this manager.
			templateActInst = new int[Templates.Length];
			for (i = 0; i < Templates.Length; i++) {
				this.templateActInst[i] = 0;
				Templates[i].gameObject.SetActive(false);
				Templates[i].Initialise(this);
			}
			_tmpTemplateActive = new TemplateActivation[templateActInst.Length];
		}
		for (i = 0; i < _tmpTemplateActive.Length; i++) {
			_tmpTemplateActive[i].Id = -1;
			_tmpTemplateActive[i].Amount = 0f;
		}
		float remActive = 0f;
		for (int j = instances.Count-1; j >= 0; j--) {
			var pinst = instances[j];
			float act = GetVisActivation(pinst);
			// Walking from newest to oldest, remActive sums the visibility of the newer instances,
			// and an older active speech is dimmed by that sum. A newest instance at 0.6 leaves an
			// older, fully faded-in one at 0.4.
			if (pinst.IsActive) act *= (1f - remActive);
			int k = pinst.TemplateId;
			// Each template keeps only its most visible instance. Ties keep the newer one, because
			// the walk runs newest first.
			if (act > _tmpTemplateActive[k].Amount) {
				_tmpTemplateActive[k] = new TemplateActivation {
					Id = j,
					Amount = act
				};
			}
			remActive += act;
		}
		for (int j = 0; j < templateActInst.Length; j++) {
			// Swapping a template's instance hides the template for the old one first, then shows
			// and refills it for the new one.
			SetTemplateActiveInstance(j, _tmpTemplateActive[j].Id);
			if (templateActInst[j] >= 0) {
				UpdateInstanceVisuals(templateActInst[j]);
			}
		}
		int topActive = -1;
		for (int j = 0; j < _tmpTemplateActive.Length; j++) {
			// Only a strictly greater amount wins, so on a tie the lower template index keeps the
			// active speech.
			if (topActive == -1 || _tmpTemplateActive[j].Amount > _tmpTemplateActive[topActive].Amount) {
				topActive = j;
			}
		}
		int activeInstId = _tmpTemplateActive[topActive].Id;
		if (this.activeInstance != activeInstId) {
			SetActiveInstance(activeInstId);
		}
		for (int j = 0; j < instances.Count; j++) {
			var pinst = instances[j];
			// Inactive, fully faded instances are dropped. Every stored index above the removed
			// one is shifted down so it keeps pointing at the same instance.
			if (!pinst.IsActive && GetVisActivation(pinst) <= 0f) {
				if (this.activeInstance > j) this.activeInstance --;
				else if (this.activeInstance == j) SetActiveInstance(-1);
				for (int k = 0; k < Templates.Length; k++) {
					if (templateActInst[k] > j) templateActInst[k] --;
					else if (templateActInst[k] == j) SetTemplateActiveInstance(k, -1);
				}
				instances.RemoveAt(j);
				if (instances.Count == 0) {
					// The game object itself is hidden by the next LateUpdate that finds the list
					// empty.
					busy.Dispose();
				}
			}
		}
	}

	private struct TemplateActivation {
		public int Id;
		public float Amount;
	}

	private void SetTemplateActiveInstance(int templateId, int instanceId) {
		// Nothing happens when the template already shows this instance, so the name and text are
		// not reset every frame.
		if (templateActInst[templateId] != instanceId) {
			if (templateActInst[templateId] >= 0) {
				SetInstanceActive(templateActInst[templateId], false);
			}
			templateActInst[templateId] = instanceId;
			if (templateActInst[templateId] >= 0) {
				SetInstanceActive(templateActInst[templateId], true);
			}
		}
	}
	private void UpdateInstanceVisuals(int instanceId) {
		var instance = instances[instanceId];
		var template = Templates[instance.TemplateId];
		float time = instance.TimeSinceActive;
		bool active = instance.IsActive;
		// When a newer instance follows, the animation clock comes from it. An inactive speech
		// uses the larger of the two elapsed times. An active one counts as active only while the
		// newer one is inactive, so a new line pushes the previous one out on the new line's
		// timing.
		if (instanceId != instances.Count-1) {
			var afterInstance = instances[instanceId+1];
			if (!active) {
				time = Mathf.Max(time, afterInstance.TimeSinceActive);
			} else {
				time = afterInstance.TimeSinceActive;
				active = !afterInstance.IsActive;
			}
		}
		var group = template.Group;
		var speechBubble = template.SpeechBubble;
		var picture = template.Avatar;
		Vector3 scale = Vector3.one;
		float textTime = time;
		int charsPerPause = 0;
		// Only the active instance types its text, and the other instances keep the text they last
		// showed.
		if (activeInstance == instanceId) {
			if (active) {
				string str = instance.Text;
				if (!instance.DialogComplete) {
					builder.Length = 0;
					float textTimeStop = 0f;
					bool audioPlay = false;
					// Each character is due once the delays of the characters before it have
					// passed: 0.02 for a space, 0.03 for a comma, 0.10 for '.' or '!' after more
					// than three characters since the last such mark, and 0.01 otherwise. The text
					// is cut after the first character not yet due on the previous frame, so in
					// "Hi there" the 't' is due at 0.04 seconds.
					for (int i = 0; i < str.Length; i++) {
						builder.Append(str[i]);
						if (time - Time.deltaTime < textTimeStop) {
							if (time >= textTimeStop) {
								// A character that became due during this frame and begins a word
								// triggers one beep, so the speech beeps once per word.
								bool isStart = !char.IsWhiteSpace(str[i]) && (i == 0 || char.IsWhiteSpace(str[i-1]));
								if (isStart) audioPlay = true;
							}
							textTime = 0;
							break;
						}
						bool pause = str[i] == '.' || str[i] == '!';
						if (str[i] == ' ') {
							textTimeStop += 0.02f;
						} else if (str[i] == ',') {
							textTimeStop += 0.03f;
						} else if (pause && charsPerPause > 3) {
							textTimeStop += 0.10f;
						} else {
							textTimeStop += 0.01f;
						}
						charsPerPause = pause ? 0 : charsPerPause + 1;
					}
					// Reaching the end without stopping marks the dialog complete, and later
					// frames skip the typing.
					if (str.Length == builder.Length) {
						instance.DialogComplete = true;
					}
					if (audioPlay) {
						PlayAudioBeep(instanceId);
					}
					// textTime becomes the time since the last character was due. While typing it
					// is negative, which holds the AnimateAfterText scale at its start. When
					// DialogComplete was already set, it is the full elapsed time.
					textTime -= textTimeStop;
					str = builder.ToString();
				}
				template.SpeechText.text = str;
			}
		}
		if (template.TapCue != null) {
			// Speech without a duration gets no cue. Otherwise the cue fades in between 3 and 3.5
			// seconds after Duration has elapsed.
			float tcAct = instance.Duration < 0 ? 0 : Mathf2.Unlerp(3f, 3.5f, time - instance.Duration);
			template.TapCue.gameObject.SetActive(tcAct > 0);
			template.TapCue.color = template.TapCue.color.SetA(tcAct);
		}
		if (picture != null) {
			var rt = picture.rectTransform;
			// Templates that allow parent change start the grow-in ease at 0 over a 0.25 second
			// window. Others start at 0.5 over 0.35 seconds, and both use the same shrink window
			// from 0.05 to 0.3 seconds.
			if (template.AllowParentChange) {
				rt.localScale = scale * (!active ?
					Easing.PowerIn(1, 0, 3, Mathf2.Unlerp(0.05f, 0.3f, time)) :
					Easing.BackOut(0, 1f, 0.2f, Mathf2.Unlerp(0f, 0.25f, time)));
			} else {
				rt.localScale = scale * (!active ?
					Easing.PowerIn(1, 0, 3, Mathf2.Unlerp(0.05f, 0.3f, time)) :
					Easing.BackOut(0.5f, 1f, 0.2f, Mathf2.Unlerp(0f, 0.35f, time)));
			}
		}
		if (speechBubble != null) {
			if (active) {
				// Negative eased values slide the bubble down through offsetMin.y, and positive
				// ones stretch its height, where a value of 300 doubles it.
				float value = Easing.BubbleEase(-200f, 0f, 0.5f, 2f, Mathf2.Unlerp(0f, 0.8f, time));
				SetOffsetMin(speechBubble, new Vector2(0, Mathf.Min(0, value)));
				speechBubble.localScale = new Vector3(1f, 1f + Mathf.Max(0, value) / 300f, 1f);
				if (group != null) group.alpha = Mathf2.Unlerp(0f, 0.2f, time);
			} else {
				// Closing slides the bubble toward -200, squashes it toward 0.9 height and fades
				// the group out, all within 0.15 seconds.
				SetOffsetMin(speechBubble, new Vector2(0, Easing.PowerIn(0, -200f, 3, Mathf2.Unlerp(0f, 0.15f, time))));
				speechBubble.localScale = new Vector3(1f, Easing.PowerIn(1, 0.9f, 2, Mathf2.Unlerp(0f, 0.15f, time)), 1f);
				if (group != null) group.alpha = Mathf2.Unlerp(0.15f, 0f, time);
			}
		}
		if (active && template.AnimateAfterText != null) {
			for (int i = 0; i < template.AnimateAfterText.Length; i++) {
				var trans = template.AnimateAfterText[i];
				trans.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf.InverseLerp(0f, 1f, textTime));
			}
		}
	}

	private void PlayAudioBeep(int instanceId) {
		// Speech queued with sound off never beeps.
		if (!instances[instanceId].Sound) return;
		var character = instances[instanceId].Character;
		character.Character.SpeechAudio.PlayOrNull(Vector3.zero, character.Character.Pitch);
	}

	/// <summary>
	/// Implementation of IPointerDownHandler, catch UI interactions
	/// </summary>
	public void OnPointerDown(PointerEventData eventData) {
		// The tap is consumed by this manager even when it changes nothing.
		CancelSpeech(false);
		eventData.Use();
	}

	public void CancelSpeech(SpeechInstance instance) {
		instance.Deactivate();
	}
	/// <summary>
	/// When there is an active instance only that one is considered; otherwise every active
	/// instance is.
	/// </summary>
	public void CancelSpeech(bool force = true) {
		for (int i = 0; i < instances.Count; i++) {
			if (activeInstance >= 0 && i != activeInstance) continue;
			var inst = instances[i];
			if (!inst.IsActive) continue;
			// A soft cancel first finishes the typing, and only a later tap dismisses the speech,
			// once a non-negative Duration has passed. Speech with a negative Duration stays until
			// it is force-cancelled or cancelled directly.
			if (!force) {
				if (!inst.DialogComplete) {
					inst.DialogComplete = true;
					continue;
				}
				if (inst.Duration < 0 || inst.TimeSinceActive < inst.Duration) continue;
			}
			inst.Deactivate();
		}
	}

	private void SetInstanceActive(int instanceId, bool active) {
		var instance = instances[instanceId];
		var template = Templates[instance.TemplateId];
		var character = instance.Character;
		template.gameObject.SetActive(active);
		if (active) {
			template.SetCharacter(character);
			if (template.NameText != null) {
				template.NameText.text = character.Name;
			}
			if (template.SpeechText != null) {
				// Cleared so the typing starts from an empty bubble.
				template.SpeechText.text = string.Empty;
			}
		}
	}
	private void SetActiveInstance(int instanceId) {
		activeInstance = instanceId;
		if (activeInstance >= 0) {
			gameObject.SetActive(true);
			// The newly active speech beeps straight away.
			PlayAudioBeep(activeInstance);
		}
	}

	private Vector2 GetDesiredPivot(Image avatar, DCharacterVariant character) {
		var pivot = avatar.rectTransform.pivot;
		pivot.x = character.Character.Position == DCharacter.Positions.Left ? 0f :
			character.Character.Position == DCharacter.Positions.Right ? 1f : 0.5f;
		return pivot;
	}

	private void SetOffsetMin(RectTransform bubble, Vector2 offMin) {
		// Moves the rect to the new lower-left offset while keeping its size.
		var size = bubble.offsetMax - bubble.offsetMin;
		bubble.offsetMin = (offMin);
		bubble.offsetMax = (offMin) + size;
	}

	public class SpeechInstance {
		public DCharacterVariant Character;
		public int TemplateId;

		public string Text;
		/// <summary>
		/// A negative value means no dismissal by tap and no tap cue.
		/// </summary>
		public float Duration = -1;

		public bool Sound;
		public Vector3 DialogPosition;

		public bool DialogComplete;

		private bool isActive;
		/// <summary>
		/// Start time of the current fade-in or fade-out, which can lie in the future for queued
		/// speech.
		/// </summary>
		private float activeTime;

		public SpeechInstance(DCharacterVariant character, int templateId, string text, float duration = -1) {
			Character = character;
			TemplateId = templateId;
			Text = text;
			Duration = duration;
		}

		public bool IsActive {
			get { return isActive; }
		}
		public float ActiveTime {
			get { return activeTime; }
		}
		public float TimeSinceActive {
			get { return Time.time - activeTime; }
		}
		public void Activate(float startTime = -1) {
			// -1 stands for the current time.
			if (startTime == -1) startTime = Time.time;
			this.activeTime = startTime;
			this.isActive = true;
			Singleton<Scene>.Instance.TimeQuality.Require(0.5f);
		}
		public void Deactivate() {
			if (!isActive) return;
			// par is read with the 0.2 second fade-in length before isActive flips. activeTime is
			// then set back so the 0.3 second fade-out starts at the same level. For example, a
			// speech deactivated 0.1 seconds in gives par 0.5 and activeTime now - 0.15, so the
			// fade-out begins at 0.5.
			float par = Mathf.Clamp01(TimeSinceActive / GetActivationDur());
			this.isActive = false;
			this.activeTime = Time.time - (1f - par) * GetActivationDur();
			Singleton<Scene>.Instance.TimeQuality.Require(0.5f);
		}
		public void SetActiveTime(float time) {
			this.activeTime = time;
		}
		private float GetActivationDur() {
			return IsActive ? 0.2f : 0.3f;
		}

		public void SetWorldPosition(Vector3 wpos) {
			this.DialogPosition = wpos;
		}
	}
}
