using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reads the mouse and touches each frame into one Performance and hands the gesture to the best
/// fitting Interaction: started on the press, updated every frame, stopped on the release.
/// </summary>
public class InteractionManager : MonoBehaviour
{
	public List<Interaction> Interactions = new List<Interaction>();
	/// <summary>
	/// A press this soon after the last one, with the same button, counts as a further click.
	/// </summary>
	public float MultiClickTime = 0.3f;
	/// <summary>
	/// Pixels of total drag for Interaction.Drag, and seconds down for Interaction.Hold.
	/// </summary>
	public float DragThreshold = 16;
	public float HoldTime = 0.5f;

	[System.NonSerialized]
	public Performance Performance = new Performance();

	private const int MouseId = -1;
	private bool isTracking;

	public void Update()
	{
		var performance = Performance;
		for (int i = 0; i < performance.Devices.Count; i++)
		{
			var device = performance.Devices[i];
			device.OldPosition = device.Position;
			performance.Devices[i] = device;
		}

		bool isCancelled = false;
		// Touches come first; the mouse is read only while no finger is on the screen.
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				switch (touch.phase)
				{
					case TouchPhase.Began:
						Press(touch.fingerId, touch.position, 0);
						break;
					case TouchPhase.Ended:
					case TouchPhase.Canceled:
						Move(touch.fingerId, touch.position);
						if (Release(touch.fingerId) && touch.phase == TouchPhase.Canceled) isCancelled = true;
						break;
					default:
						Move(touch.fingerId, touch.position);
						break;
				}
			}
		}
		else
		{
			Vector2 position = Input.mousePosition;
			for (int button = 0; button < 3; button++)
			{
				if (Input.GetMouseButtonDown(button))
				{
					Press(MouseId, position, button);
					break;
				}
			}
			Move(MouseId, position);
			if (!Input.GetMouseButton(performance.ButtonId)) Release(MouseId);
		}

		if (!isTracking) return;

		if (isCancelled) performance.Cancel();
		performance.TotalDrag += performance.Delta.magnitude;
		Choose();
		if (performance.Interaction != null) performance.Update();

		if (!performance.IsDown)
		{
			// The released devices stay for the positions and click count until the next gesture
			// resets them, along with the blacklist.
			performance.Stop();
			isTracking = false;
		}
	}

	public void OnDisable()
	{
		Performance.Cancel();
		Performance.Reset();
		isTracking = false;
	}

	/// <summary>
	/// A press over a UI element is left to the UI: its device is not tracked.
	/// </summary>
	private void Press(int id, Vector2 position, int button)
	{
		var performance = Performance;
		var eventSystem = EventSystem.current;
		if (eventSystem != null && eventSystem.IsPointerOverGameObject(id)) return;

		int index = IndexOfDevice(id);
		if (index >= 0 && performance.Devices[index].Down) return;

		if (!isTracking)
		{
			bool again = performance.ClickCount > 0 && performance.ButtonId == button
				&& performance.TimeDown <= MultiClickTime;
			int clickCount = again ? performance.ClickCount + 1 : 1;
			performance.Reset();
			performance.ClickCount = clickCount;
			performance.ButtonId = button;
			performance.ClickTime = Time.realtimeSinceStartup;
			performance.HasInteracted = false;
			isTracking = true;
			index = -1;
		}

		var device = new Performance.DeviceData()
		{
			Id = id,
			DownTime = Time.time,
			UpTime = float.NegativeInfinity,
			ClickPosition = position,
			Position = position,
			OldPosition = position
		};
		if (index >= 0) performance.Devices[index] = device;
		else performance.Devices.Add(device);
	}

	private void Move(int id, Vector2 position)
	{
		int index = IndexOfDevice(id);
		if (index < 0 || !Performance.Devices[index].Down) return;
		var device = Performance.Devices[index];
		device.Position = position;
		Performance.Devices[index] = device;
	}

	private bool Release(int id)
	{
		int index = IndexOfDevice(id);
		if (index < 0 || !Performance.Devices[index].Down) return false;
		var device = Performance.Devices[index];
		device.UpTime = Time.time;
		Performance.Devices[index] = device;
		return true;
	}

	private int IndexOfDevice(int id)
	{
		for (int i = 0; i < Performance.Devices.Count; i++)
			if (Performance.Devices[i].Id == id) return i;
		return -1;
	}

	/// <summary>
	/// Until the gesture is claimed (or after a Defer), the fitting interaction of highest precedence
	/// takes it. A claimed interaction keeps it unless it is Interruptible: then one of higher
	/// precedence takes over, or another fitting one once it no longer fits itself. A disabled one
	/// is cancelled.
	/// </summary>
	private void Choose()
	{
		var performance = Performance;
		var current = performance.Interaction;
		if (current != null && !current.Enabled)
		{
			performance.Cancel();
			current = null;
		}
		if (performance.HasInteracted && (current == null || !current.Interruptible)) return;

		Interaction best = null;
		for (int i = 0; i < Interactions.Count; i++)
		{
			var interaction = Interactions[i];
			if (performance.Blacklist.Contains(interaction) || !Fits(interaction)) continue;
			if (best == null || interaction.Precedence > best.Precedence) best = interaction;
		}

		if (best == current) return;
		if (best == null)
		{
			performance.Cancel();
			return;
		}
		if (current != null && Fits(current) && best.Precedence <= current.Precedence) return;

		performance.Start(best);
		// Begin may have deferred the input already.
		if (performance.Interaction == best) performance.ConfirmStart();
	}

	private bool Fits(Interaction interaction)
	{
		var performance = Performance;
		return interaction.Enabled
			&& performance.ClickCount >= interaction.RequiredClicks
			&& (interaction.RequiredButton == -1 || interaction.RequiredButton == performance.ButtonId)
			&& Fits(interaction.Drag, performance.TotalDrag >= DragThreshold)
			&& Fits(interaction.Hold, performance.TimeDown >= HoldTime);
	}

	private static bool Fits(Interaction.RequiredTypes required, bool state)
	{
		return required == Interaction.RequiredTypes.Ignore || (required == Interaction.RequiredTypes.Yes) == state;
	}
}
