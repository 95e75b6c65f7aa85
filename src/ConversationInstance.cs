/*
 * A conversation component whose Select returns its one serialized ConversationData as it stands.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ConversationInstance : Conversation
{
	public ConversationData Conversation;

	public override ConversationData Select() {
		return Conversation;
	}
}
