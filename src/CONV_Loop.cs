/*
 * Editor helper for a dialog hierarchy whose context-menu actions collect the child triggers and
 * rewrite speakers to numbered character variants. PushCharacters uses a DialogManager from the
 * scene, or the Coordinator's one when none is found. It visits every ConversationInstance below
 * this object and the four named conversations, then logs how many lines changed.
 */
using UnityEngine;

public class CONV_Loop : MonoBehaviour {
	public CONV_Trigger[] Triggers;
	public Conversation GameStart;
	public Conversation PrestigeBegin;
	public Conversation PrestigeEnd;
	public Conversation TavernVisit;

	public string[] Characters = { "Terratus", "Marshal", "Knight", "Monk" };

	[ContextMenu("Pull")]
	public void Pull() {
		Triggers = GetComponentsInChildren<CONV_Trigger>();
	}
	[ContextMenu("Push characters")]
	public void PushCharacters() {
		DialogManager dlgManager = FindObjectOfType<DialogManager>();
		if (dlgManager == null) {
			Coordinator coordinator = FindObjectOfType<Coordinator>();
			dlgManager = coordinator.DialogManager;
		}
		int chars = 0;
		ConversationInstance[] children = GetComponentsInChildren<ConversationInstance>();
		for (int i = 0; i < children.Length; i++) {
			ConversationInstance conv = children[i];
			chars += PushCharacters(conv, dlgManager);
		}
		chars += PushCharacters(GameStart, dlgManager);
		chars += PushCharacters(PrestigeBegin, dlgManager);
		chars += PushCharacters(PrestigeEnd, dlgManager);
		chars += PushCharacters(TavernVisit, dlgManager);
		Debug.Log(chars + " characters updated");
	}
	/// <summary>
	/// Only ConversationInstance objects carry lines, and any other Conversation counts as zero. A
	/// speaker whose Name sits at index 1 of Characters, "Marshal", is swapped for the character
	/// "Marshal2" at its last avatar variant. A line is counted only when the speaker actually
	/// changes.
	/// </summary>
	int PushCharacters(Conversation conv, DialogManager dlgManager) {
		ConversationInstance inst = conv as ConversationInstance;
		if (inst == null) return 0;
		int pushed = 0;
		foreach (var instance in inst.Conversation.Instances) {
			int index = ArrayExt.IndexOf(Characters, instance.Character.Name);
			if (index >= 0) {
				var nchar = dlgManager.GetCharacterVariant(Characters[index] + (index+1), -1);
				if (instance.Character != nchar) {
					instance.Character = nchar;
					pushed ++;
				}
			}
		}
		return pushed;
	}
}
