// Stand-in for UnityEngine.Events: UnityEvent and UnityAction, whose Invoke calls the listeners added in code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		// Listeners added at run time are not serialized, so a clone starts without them, as in Unity.
		[NonSerialized]
		List<UnityAction> calls;

		List<UnityAction> Calls { get { return calls ?? (calls = new List<UnityAction>()); } }

		public void AddListener(UnityAction call) { Calls.Add(call); }
		public void RemoveListener(UnityAction call) { Calls.Remove(call); }
		public void RemoveAllListeners() { Calls.Clear(); }

		/// <summary>
		/// Calls the listeners in the order they were added; a listener added or removed during the call
		/// takes effect from the next Invoke.
		/// </summary>
		public void Invoke()
		{
			foreach (UnityAction call in Calls.ToArray())
				call();
		}
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		[NonSerialized]
		List<UnityAction<T0>> calls;

		List<UnityAction<T0>> Calls { get { return calls ?? (calls = new List<UnityAction<T0>>()); } }

		public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Calls.Remove(call); }
		public void RemoveAllListeners() { Calls.Clear(); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in Calls.ToArray())
				call(arg0);
		}
	}
}
