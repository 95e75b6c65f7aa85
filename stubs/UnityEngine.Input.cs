// Stand-in for UnityEngine.Input (mouse and touches), whose state the start and tests set between frames.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static Vector3 mouse;
		static readonly bool[] held = new bool[3];
		static readonly bool[] pressed = new bool[3];
		static readonly bool[] released = new bool[3];
		static readonly List<Touch> touches = new List<Touch>();

		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetMouseButton(int button) { return held[button]; }
		public static bool GetMouseButtonDown(int button) { return pressed[button]; }
		public static bool GetMouseButtonUp(int button) { return released[button]; }

		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		// Not Unity's: the start and tests set input here between frames. A press or release is seen
		// by the next frame only (Down/Up and Began/Ended last that one frame), so a frame must run
		// between a press and its release.

		/// <summary>
		/// A key pressed and released within one frame (the device's back key is Escape).
		/// </summary>
		public static void PressKey(KeyCode key) { keysDown.Add(key); }

		public static void SetMousePosition(Vector3 position) { mouse = position; }

		public static void PressMouse(int button)
		{
			held[button] = true;
			pressed[button] = true;
		}

		public static void ReleaseMouse(int button)
		{
			held[button] = false;
			released[button] = true;
		}

		public static void BeginTouch(int fingerId, Vector2 position)
		{
			touches.Add(new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began });
		}

		/// <summary>
		/// A touch that began this frame stays Began; otherwise it is Moved if the position changed.
		/// </summary>
		public static void MoveTouch(int fingerId, Vector2 position)
		{
			int i = IndexOfTouch(fingerId);
			var touch = touches[i];
			if (touch.phase != TouchPhase.Began && position != touch.position) touch.phase = TouchPhase.Moved;
			touch.position = position;
			touches[i] = touch;
		}

		public static void EndTouch(int fingerId, bool canceled = false)
		{
			int i = IndexOfTouch(fingerId);
			var touch = touches[i];
			touch.phase = canceled ? TouchPhase.Canceled : TouchPhase.Ended;
			touches[i] = touch;
		}

		/// <summary>
		/// Called by the frame loop at the end of each frame: clears the one-frame flags, drops ended
		/// touches and makes the rest Stationary.
		/// </summary>
		public static void NextFrame()
		{
			for (int i = 0; i < held.Length; i++) pressed[i] = released[i] = false;
			keysDown.Clear();
			for (int i = touches.Count - 1; i >= 0; i--)
			{
				var touch = touches[i];
				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) { touches.RemoveAt(i); continue; }
				touch.phase = TouchPhase.Stationary;
				touches[i] = touch;
			}
		}

		/// <summary>
		/// Releases everything at once without events, for a fresh game.
		/// </summary>
		public static void Clear()
		{
			mouse = Vector3.zero;
			for (int i = 0; i < held.Length; i++) held[i] = pressed[i] = released[i] = false;
			touches.Clear();
			keysDown.Clear();
		}

		static int IndexOfTouch(int fingerId)
		{
			for (int i = 0; i < touches.Count; i++)
				if (touches[i].fingerId == fingerId) return i;
			return -1;
		}
	}
}
