/*
 * Tracks one pointer gesture: the input devices taking part, the click count, total drag and the
 * Interaction bound to it. The position and distance properties average over the devices chosen by
 * GetActiveTouches. Start, ConfirmStart, Update, Stop and Cancel pass each lifecycle step to the
 * bound behaviour when it implements the matching interface. Defer cancels the current
 * interaction, adds it to Blacklist and clears HasInteracted.
 */
using UnityEngine;
using System.Collections.Generic;

public class Performance
{
	public struct DeviceData
	{
		public int Id;
		public float DownTime;
		public float UpTime;
		public Vector2 ClickPosition;
		public Vector2 Position;
		public Vector2 OldPosition;

		/// <summary>
		/// Down when the last press is newer than the last release.
		/// </summary>
		public bool Down { get { return DownTime > UpTime; } }

		public bool WasDownAt(float time)
		{
			// True if the device was pressed at or before time and released after it.
			return DownTime <= time && UpTime > time;
		}
	}

	public List<DeviceData> Devices = new List<DeviceData>();
	public float TotalDrag;
	public float ClickTime;
	public int ClickCount;
	public int ButtonId;
	public bool HasInteracted = true;
	public Interaction Interaction;
	internal List<Interaction> Blacklist = new List<Interaction>();

	static List<int> _activeTouches = new List<int>();
	/// <summary>
	/// Uses devices held now, or else those released within the last 1 ms, so a release in this
	/// frame still counts, or else every device. The returned list is shared and replaced on each
	/// call.
	/// </summary>
	List<int> GetActiveTouches()
	{
		_activeTouches.Clear();
		for( int i=0; i < Devices.Count; i++ )
		{
			var device = Devices[i];
			if(device.Down) _activeTouches.Add(i);
		}

		if(_activeTouches.Count == 0)
		{
			for( int i=0; i < Devices.Count; i++ )
				if(Devices[i].WasDownAt(Time.time-0.001f)) _activeTouches.Add(i);
		}

		if(_activeTouches.Count == 0)
		{
			for( int i=0; i < Devices.Count; i++ )
				_activeTouches.Add(i);
		}
		return _activeTouches;
	}

	// Ignores released devices
	public Vector2 ClickPosition
	{
		get
		{
			Vector2 pos = Vector2.zero;
			float count = 0;
			var activeTouches = GetActiveTouches();
			for( int i=0; i < activeTouches.Count; i++ )
			{
				pos += Devices[activeTouches[i]].ClickPosition;
				count++;
			}
			// With no devices, count is 0 and the result is NaN.
			return pos / count;
		}
	}

	public Vector2 CurrentPosition
	{
		get
		{
			Vector2 pos = Vector2.zero;
			float count = 0;
			var activeTouches = GetActiveTouches();
			for( int i=0; i < activeTouches.Count; i++ )
			{
				pos += Devices[activeTouches[i]].Position;
				count++;
			}
			return pos / count;
		}
	}

	public Vector2 OldPosition
	{
		get
		{
			Vector2 pos = Vector2.zero;
			float count = 0;
			var activeTouches = GetActiveTouches();
			for( int i=0; i < activeTouches.Count; i++ )
			{
				pos += Devices[activeTouches[i]].OldPosition;
				count++;
			}
			return pos / count;
		}
	}

	/// <summary>
	/// Mean distance of the active devices from their centre; two touches 100 px apart give 50.
	/// </summary>
	public float AverageDistance
	{
		get
		{
			Vector3 pos = CurrentPosition;
			float dist = 0;
			float count = 0;
			var activeTouches = GetActiveTouches();
			for( int i=0; i < activeTouches.Count; i++ )
			{
				dist += Vector2.Distance(pos, Devices[activeTouches[i]].Position);
				count++;
			}
			return dist / count;
		}
	}

	public float OldAverageDistance
	{
		get
		{
			Vector3 pos = OldPosition;
			float dist = 0;
			float count = 0;
			var activeTouches = GetActiveTouches();
			for( int i=0; i < activeTouches.Count; i++ )
			{
				dist += Vector2.Distance(pos, Devices[activeTouches[i]].OldPosition);
				count++;
			}
			return dist / count;
		}
	}

	public Vector2 Delta
	{
		get
		{
			return CurrentPosition - OldPosition;
		}
	}

	public int TouchCount
	{
		get
		{
			int count = 0;
			for( int i=0; i < Devices.Count; i++ )
				if(Devices[i].Down) count++;
			return count;
		}
	}

	public bool IsDown
	{
		get
		{
			for( int i=0; i < Devices.Count; i++ )
				if(Devices[i].Down) return true;
			return false;
		}
	}

	public float TimeDown
	{
		// Measured on the unscaled realtime clock, so ClickTime must be set from that clock and
		// not from Time.time.
		get { return Time.realtimeSinceStartup - ClickTime; }
	}

	public MonoBehaviour Behaviour { get { return Interaction == null? null : Interaction.Behaviour; } }

	public void Reset()
	{
		Devices.Clear();
		TotalDrag = 0;
		ButtonId = 0;
		ClickCount = 0;
		Interaction = null;
		HasInteracted = true;
		Blacklist.Clear();
	}

	public void Start(Interaction interaction)
	{
		// Starting the bound interaction again does nothing. Otherwise the old one is cancelled
		// before BeginInteraction reaches the new one.
		if(Interaction == interaction) return;
		Cancel();
		Interaction = interaction;
		HasInteracted = true;

		if(Behaviour is IInteractionBegin) ((IInteractionBegin)Behaviour).BeginInteraction(this);
	}

	public void ConfirmStart()
	{
		if(Behaviour is IInteractionConfirm) ((IInteractionConfirm)Behaviour).ConfirmInteraction(this);
	}

	public void Update()
	{
		if(Behaviour is IInteractionUpdate) ((IInteractionUpdate)Behaviour).UpdateInteraction(this);
	}

	public void Stop()
	{
		if(Behaviour is IInteractionEnd) ((IInteractionEnd)Behaviour).EndInteraction(this);
		Interaction = null;
	}

	public void Cancel()
	{
		if(Interaction != null)
		{
			// A behaviour gets CancelInteraction if it implements it, otherwise EndInteraction,
			// never both.
			if(Behaviour is IInteractionCancel) ((IInteractionCancel)Behaviour).CancelInteraction(this);
			else if(Behaviour is IInteractionEnd) ((IInteractionEnd)Behaviour).EndInteraction(this);
			Interaction = null;
		}
		HasInteracted = true;
	}

	public void Defer(bool blacklist=true)
	{
		// Blacklisted before Cancel, because Cancel clears Interaction.
		if(Interaction != null) Blacklist.Add(Interaction);
		Cancel();
		HasInteracted = false;
	}

	public void SendHover(MonoBehaviour behaviour)
	{
		if(behaviour is IInteractionHover) ((IInteractionHover)behaviour).HoverInteraction(this);
	}
}
