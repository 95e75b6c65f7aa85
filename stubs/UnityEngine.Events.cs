// Stand-in for UnityEngine.Events: UnityEvent and UnityAction, whose Invoke calls the calls wired as in a scene or prefab, then the listeners added in code.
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

		// The calls wired in a scene or prefab: serialized, so a clone calls its own copy of the target.
		[Serializable]
		class PersistentCall { public Object Target; public string MethodName; }
		List<PersistentCall> persistentCalls = new List<PersistentCall>();

		/// <summary>
		/// Wires a call to a public method of a scene object, as the editor does in a scene or prefab
		/// (not Unity API: the editor's UnityEventTools.AddPersistentListener).
		/// </summary>
		public void AddPersistentListener(UnityAction call)
		{
			persistentCalls.Add(new PersistentCall { Target = (Object)call.Target, MethodName = call.Method.Name });
		}

		public void AddListener(UnityAction call) { Calls.Add(call); }
		public void RemoveListener(UnityAction call) { Calls.Remove(call); }
		public void RemoveAllListeners() { Calls.Clear(); }

		/// <summary>
		/// Calls the listeners in the order they were added; a listener added or removed during the call
		/// takes effect from the next Invoke.
		/// </summary>
		public void Invoke()
		{
			foreach (PersistentCall call in persistentCalls.ToArray())
				if (call.Target != null)
					call.Target.GetType().GetMethod(call.MethodName, Type.EmptyTypes).Invoke(call.Target, null);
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
