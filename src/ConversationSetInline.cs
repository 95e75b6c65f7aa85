/*
 * Works like ConversationSet but holds its conversations as inline data and fills a missing
 * template from DefaultTemplate. Select picks an index, and Select(int) resolves it by wrapping or
 * by falling back.
 */
using UnityEngine;

public class ConversationSetInline : Conversation
{
	public DDialogTemplate DefaultTemplate;

	public enum Orders {
		Recreation,
		Random,
		Ordered
	}

	public Orders Order = Orders.Ordered;

	public ConversationData[] Conversations;
	public Conversation Fallback;

	public bool Loop;

	private int selectCount;

	public override ConversationData Select() {
		int index = -1;
		switch (Order) {
			case Orders.Ordered:
				index = selectCount;
				break;
			case Orders.Random:
				index = UnityEngine.Random.Range(0, Conversations.Length);
				break;
			case Orders.Recreation:
				// Uses the prestige count directly as the index, so prestige 0 plays the first
				// entry. selectCount still grows in this mode but is not read.
				index = Singleton<Scene>.Instance.Game.Stats.PrestigeCount;
				break;
		}
		// The counter advances on every call, even when the index turns out to be out of range.
		selectCount ++;
		return Select(index);
	}
	public ConversationData Select(int index) {
		if (Loop && index >= Conversations.Length) {
			index %= Conversations.Length;
		}
		ConversationData selected = index < 0 || index >= Conversations.Length ? null : Conversations[index];
		if (selected == null && Fallback != null) {
			selected = Fallback.Select();
		}
		// The returned data is changed in place, so the default template stays on it afterwards,
		// including data that came from the Fallback.
		if (selected != null && selected.Template == null) {
			selected.Template = DefaultTemplate;
		}
		return selected;
	}

	public static void Serialize(Serializer serializer, ConversationSetInline set) {
		byte selectCount = set == null ? (byte)0 : (byte)set.selectCount;
		selectCount = serializer.SerializeInline(selectCount);
		if (set != null) set.selectCount = selectCount;
	}
}
