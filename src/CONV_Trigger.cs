/*
 * Holds the tower value at which a conversation is offered, and can derive that value from the
 * names of this object and its parent.
 */
using UnityEngine;

public class CONV_Trigger : MonoBehaviour {
	public float RequiredTower;
	public Conversation Conversation;

	public void OnDrawGizmosSelected() {
		// Runs while the object is selected in the editor and overwrites the field with this
		// object's own Conversation component.
		Conversation = GetComponent<Conversation>();
	}

	[ContextMenu("Pull requirement")]
	public void Pull() {
		string name = transform.parent.name + this.name;
		int prefixLength = name.Length;
		// Trailing digits and dots are cut from the joined name and parsed with the invariant
		// culture, so parent "Floor" and child "2.5" give 2.5. A name with no such tail leaves an
		// empty string, which float.Parse rejects.
		while (prefixLength > 0 && (char.IsNumber(name[prefixLength-1]) || name[prefixLength-1] == '.')) {
			prefixLength --;
		}
		RequiredTower = float.Parse(name.Substring(prefixLength), System.Globalization.CultureInfo.InvariantCulture);
	}
}
