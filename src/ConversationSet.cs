/*
 * Picks one child conversation by prestige, at random or in sequence, and uses a fallback when
 * nothing usable is picked. The pick's own Select supplies the data, so sets can nest. Its
 * position counter goes through a Serializer as one byte.
 */
using UnityEngine;

public class ConversationSet : Conversation
{
	public enum Orders {
		PrestigeOnce,
		Random,
		Ordered
	}

	public Orders Order = Orders.Ordered;

	public Conversation[] Conversations;
	public Conversation Fallback;

	public bool Loop;

	private int selectCount;

	public override ConversationData Select() {
		int index = -1;
		switch (Order) {
			case Orders.PrestigeOnce:
				// selectCount is lifted to the current prestige count, so the first call after a
				// prestige picks the entry at that index and moves selectCount past it. Later
				// calls in the same prestige get -1 and the fallback. For example, prestige 2 with
				// selectCount 0 gives index 2 and leaves selectCount at 3.
				int prestigeCount = Singleton<Scene>.Instance.Game.Stats.PrestigeCount;
				if (selectCount < prestigeCount) selectCount = prestigeCount;
				index = prestigeCount != selectCount ? -1 : prestigeCount;
				break;
			case Orders.Random:
				index = UnityEngine.Random.Range(0, Conversations.Length);
				break;
			case Orders.Ordered:
				index = selectCount;
				break;
		}
		if (index >= 0) selectCount ++;
		// With Loop an index past the end wraps, so three entries and index 4 give entry 1.
		// Without Loop, or when the chosen entry is inactive or disabled, the Fallback is used.
		if (Loop && index >= Conversations.Length) {
			index %= Conversations.Length;
		}
		Conversation selected = index < 0 || index >= Conversations.Length ? null : Conversations[index];
		if (selected != null && !selected.isActiveAndEnabled) {
			selected = null;
		}
		if (selected == null) {
			selected = Fallback;
		}
		if (selected is ConversationSet) {
			return (selected as ConversationSet).Select();
		} else {
			return selected != null ? selected.Select() : null;
		}
	}

	public static void Serialize(Serializer serializer, ConversationSet set) {
		// The byte cast keeps only the low eight bits of the counter. With a null set, 0 is passed
		// through and the result is discarded.
		byte selectCount = set == null ? (byte)0 : (byte)set.selectCount;
		selectCount = serializer.SerializeInline(selectCount);
		if (set != null) set.selectCount = selectCount;
	}
}
