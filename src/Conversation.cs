/*
 * Defines a conversation as a list of speaker-and-text lines with an optional template, and a base
 * component whose Select returns the lines to play. The base Select returns null and subclasses
 * choose the data. Asset names for the text are built from the object's place in the hierarchy.
 */
using System;
using UnityEngine;

[Serializable]
public class ConversationData {
	public DDialogTemplate Template;
	public Instance[] Instances;

	public override string ToString() {
		string line = string.Empty;
		for (int i = 0; i < Instances.Length; i++) {
			line += Instances[i].Text + "\n";
		}
		return line;
	}

	[Serializable]
	public class Instance {
		public DCharacterVariant Character;
		[Multiline]
		public string Text;
	}
}

public class Conversation : MonoBehaviour
{
	public virtual ConversationData Select() {
		return null;
	}

	[ContextMenu("Show name")]
	public void ShowName() {
		Debug.Log(GetAssetName());
	}
	public string GetPathName() {
		string name = base.name;
		// Climbs the parents up to, but not including, the first one with a Coordinator. Each
		// parent's name is prepended unless the name already starts with it, so "Intro" under
		// "Tavern" becomes "TavernIntro".
		for (Transform node = transform.parent; node != null && node.GetComponent<Coordinator>() == null; node = node.parent) {
			if (name.StartsWith(node.name)) continue;
			name = node.name + name;
		}
		return name;
	}
	protected string GetAssetName() {
		string path = GetPathName();
		return "Assets/UI/Dialog/ENGText/" + path + ".txt";
	}

	public virtual void ReadFromFile() {
		Debug.LogError("Attempted to update " + this + " from file");
	}

	public enum IndexTypes {
		Chronological,
		Index,
	}
}
