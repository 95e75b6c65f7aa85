/*
 * Plays its conversation only while the named coordinator counter is below Count. Selecting it
 * sets the counter to Count, so later calls return null.
 */
using UnityEngine;

public class ConversationOnce : ConversationInstance {
	public string Counter;
	public int Count;

	public void Awake() {
	}
	public override ConversationData Select() {
		Game game = Singleton<Scene>.Instance.Game;
		if (game.Coordinator.GetCounter(Counter) >= Count) {
			return null;
		} else {
			game.Coordinator.SetCounter(Counter, Count);
			return base.Select();
		}
	}
}
