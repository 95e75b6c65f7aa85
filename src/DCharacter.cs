/*
 * Describes a dialog speaker (name, voice pitch, avatar sprites and screen side) and a value type
 * that pairs a speaker with one avatar sprite index. Name matching ignores a "CHR_" prefix and
 * accepts either the Name field or the GameObject name. The pair's Name returns a fixed localized
 * display name for a listed set of speakers.
 */
using System;
using UnityEngine;

public class DCharacter : MonoBehaviour
{
	public enum Positions {
		Left,
		Right,
		Centre
	}

	public string Name;
	public float Pitch;
	public Sprite[] AvatarSprites;
	public Positions Position;

	public AudioSourceRandomizer SpeechAudio;

	public DDialogTemplate DefaultTemplate;

	private string CleanupString(string name)
	{
		if(name.StartsWith("CHR_"))
			name = name.Substring(4);
		return name;
	}
	public bool IsNamed(string name)
	{
		// "CHR_Monk" matches a character whose Name or object name is "Monk" or "CHR_Monk".
		name = this.CleanupString(name);
		return name == this.CleanupString(this.Name)
		       || name == this.CleanupString(this.name);
	}
}

//	Can specify variant indices defined in DCharacter array
//		for generic characters :P
[Serializable]
public struct DCharacterVariant
{
	public DCharacter Character;
	/// <summary>
	/// Index into the character's AvatarSprites, where a negative value means no avatar sprite.
	/// </summary>
	public int VariantId;
	
	public DCharacterVariant(DCharacter character, int variant = -1)
	{
		this.Character = character;
		this.VariantId = variant;
	}

	public Sprite Sprite {
		get { return VariantId < 0 ? null : Character.AvatarSprites[VariantId]; }
	}
	public string Name {
		get {
			// Only the listed names are replaced, and any other name is returned unchanged.
			if (Character.Name.Equals("Tutorial")) return "引导";
			if (Character.Name.Equals("Godfrey")) return "戈弗雷";
			if (Character.Name.Equals("Terratus")) return "泰拉图斯";
			if (Character.Name.Equals("John")) return "约翰";
			if (Character.Name.Equals("Isobella")) return "伊索贝拉";
			if (Character.Name.Equals("Ranger")) return "兰杰斯";
			if (Character.Name.Equals("Orc")) return "兽人";
			if (Character.Name.Equals("Goblin")) return "哥布林";
			return Character.Name;
		}
	}

	public static bool operator ==(DCharacterVariant c1, DCharacterVariant c2)
	{
		// Two pairs are equal when they refer to the same character object and the same variant
		// index.
		return 	c1.Character == c2.Character &&
				c1.VariantId == c2.VariantId;
	}

	public static bool operator !=(DCharacterVariant c1, DCharacterVariant c2)
	{
		return ! (c1 == c2);
	}

	public override bool Equals(object obj)
	{
		return obj is DCharacterVariant && (DCharacterVariant) obj == this;
	}

	public override int GetHashCode()
	{
		// Consistent with the equality operator: equal pairs share the character and the index, so
		// their sums match.
		return Character.GetHashCode() + VariantId;
	}
}
