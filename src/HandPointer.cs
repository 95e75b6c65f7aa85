using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Screen-space pointer that animates a hand sprite toward targets; all public setters return this
/// so calls can be chained.
/// </summary>
public class HandPointer : MonoBehaviour
{
	//==========[ INSPECTOR VARIABLES ]==========
	public Image HandSprite;

	// Action parameters.
	public HandPointer.Actions Action = Actions.Stop;

	/// <summary>
	/// Press and Drag index into this array every frame, so it must be non-empty while either
	/// action runs; Drag needs at least two entries.
	/// </summary>
	public Component[] Targets;
	/// <summary>
	/// Can lie in the future: while Time.time is below it, Update plays the leave fade instead of
	/// the new action.
	/// </summary>
	public float StartTime;

	//==========[ VARIABLES ]==========
	private Vector3 fromPosition;
	/// <summary>
	/// Applied to the sprite child only, so the hand's own transform keeps the unrotated position
	/// GetTargetPosition relies on.
	/// </summary>
	private Quaternion desiredRotation = Quaternion.identity;

	//==========[ PROPERTIES ]==========
	public Transform Hand
	{
		get { return transform; }
	}

	//==========[ METHODS ]==========
	public void Awake()
	{
		if (HandSprite != null)
		{
			// Starting fully transparent means the first SetAction schedules no fade-out delay.
			HandSprite.color = HandSprite.color.SetA(0);
		}
	}

	public HandPointer SetRotation(float rot)
	{
		desiredRotation = Quaternion.AngleAxis(rot, Vector3.forward);
		return this;
	}

	/// <summary>
	/// Begins a press animation over the given targets.
	/// </summary>
	/// <param name="items">The targets the pointer should press.</param>
	public HandPointer DoPressAnim(params Component[] items)
	{
		Targets = items;
		return SetAction(Actions.Press);
	}

	public HandPointer DoDragAnim(params Component[] items)
	{
		Targets = items;
		return SetAction(Actions.Drag);
	}

	public HandPointer Stop()
	{
		Targets = null;
		return SetAction(Actions.Stop);
	}

	//=========================

	private HandPointer SetAction(Actions action)
	{
		// The hand rotation has to be reset to 0, or else GetTargetPosition() would return something different each frame.
		SetRotation(0);

		// Setting StartTime to now.
		StartTime = Time.time + HandSprite.color.a * 0.3f;

		// Reset hand's start position.
		fromPosition = Action == Actions.Stop && HandSprite.color.a <= 0 ? Vector3.zero : Hand.position;

		// Assigning events.
		Action = action;

		// Returning the handler.
		return this;
	}

	/// <summary>
	/// Shared buffer for GetWorldCorners, so this method is not reentrant across threads.
	/// </summary>
	private static Vector3[] _corners = new Vector3[4];
	private Vector3 GetTargetPosition(Component cmp)
	{
		// Validity check.
		if (cmp == null) return Vector3.zero;

		// If the transform is a rect transform, use bounds as the look target.
		if (cmp.transform is RectTransform)
		{
			// Acquiring the rect and its canvas.
			RectTransform rect = (RectTransform)cmp.transform;
			// The canvas must have a worldCamera; a Screen Space Overlay canvas would leave it
			// null here.
			Canvas canvas = cmp.GetComponentInParent<Canvas>();

			// Getting corners.
			rect.GetWorldCorners(_corners);
			// Averaging the four corners gives the rect centre even when the rect is rotated or
			// scaled.
			var mid = Vector3.zero;
			for (int i = 0; i < _corners.Length; i++)
			{
				mid += _corners[i];
			}

			// Returning rectangle center.
			return canvas.worldCamera.WorldToScreenPoint(mid / 4);
		}

		// Else, treat it as a World Object and return the position relative to the camera.
		else
		{
			// Returning the position.
			Vector3 pos = cmp.transform.position;
			// Entities get the pointer lifted 0.2 units above their pivot; other objects are
			// pulled 0.1 units toward the camera side of their forward axis.
			if (cmp is Entity)
			{
				// If the target is an entity, display the click on the top.
				pos += Vector3.up * 0.2f;
			}
			else
			{
				// Else, push it to the front.
				pos += cmp.transform.forward * -0.1f;
			}

			// Invalid camera.
			Camera camera = Camera.main;
			// Returning zero makes Update keep the hand where it is, because zero is treated as
			// "no target".
			if (camera == null) return Vector3.zero;

			// Returning the screen position.
			return camera.WorldToScreenPoint(pos);
		}
	}

	/// <summary>
	/// Gets the position inbetween two targets at a given lerp value.
	/// </summary>
	/// <param name="index">The target index in the target array.</param>
	/// <param name="lerp">The lerp value. Use 0.0f for particular targets.</param>
	/// <returns>The interpolated position between targets.</returns>
	private Vector3 GetPosition(int index, float lerp)
	{
		// Getting the target position.
		Vector3 pos = GetTargetPosition(Targets[index]);

		// Offsetting the previous target.
		if (lerp > 0) pos = Vector3.Lerp(pos, GetTargetPosition(Targets[index + 1]), lerp);

		// Returning the final position.
		return pos;
	}

	/// <summary>
	/// Negative time is the leave phase from the previous action; zero or more is the current
	/// action.
	/// </summary>
	public void Update()
	{
		//==========[ STATE ]==========
		// Computing animation timings.
		float time = Time.time - StartTime;
		float animTime = Mathf.Max(time, 0f);
		// Fades in over the first 0.5 s of the action.
		float alphaTime = Mathf.Clamp01(animTime * 2f);

		// Sprite positioning.
		Vector2 finalPosition = Vector2.zero;
		// Only y is used; it lifts the sprite 10 units when released and 0 when fully pressed.
		Vector2 spriteOffset = Vector3.zero;
		float press = 0f;

		switch (Action)
		{
			default: break;
			//==========
			// Press Animation (Move over the object, press it, and move away).
			case Actions.Press:
				{
					//==========[ SETTINGS ]==========
					float cycle = 2f + (Targets.Length > 1 ? 0.5f : 0f);
					// With two targets the cycle is 2.5 s, so at 6 s index is 2, cycleTime is 1 s
					// and the first target (2 % 2) is pressed again.
					int index = Mathf.FloorToInt(animTime / cycle);
					float cycleTime = animTime - index * cycle;

					//==========[ POSITIONING ]==========
					finalPosition = GetPosition(Targets.Length > 1 ? index % Targets.Length : 0, 0f);

					// Simulating press-release effect
					press = Mathf.Lerp(1f, 0f, Mathf.Abs(Mathf.Cos(Mathf.Clamp01((cycleTime - cycle / 2f) * 1.5f + 0.5f) * 3.14f * 4f / 2f)));

					// Sprite offset
					spriteOffset.y = Mathf.Lerp(10, 0, press);

					//==========[ TRANSITION ]==========
					// Better targetting animation.
					if (Targets.Length > 1)
					{
						// Fades the hand out within 0.2 s of each cycle's start and end so it does
						// not visibly jump between targets.
						alphaTime *= Mathf.Clamp01(((cycle / 2f) - Mathf.Abs(cycleTime - cycle / 2f)) / 0.2f);
					}
					break;
				}
			//==========
			// Drag Animation.
			case Actions.Drag:
				{
					//==========[ SETTINGS ]==========
					float cycle = (Targets.Length - 1) + 0.8f;
					// For three targets the cycle is 2.8 s: a 0.5 s hold, then one second per
					// segment, and the rest held at the last target.
					float cycleTime = animTime % cycle;
					float cycleCompletion = (cycleTime - 0.5f) / 1f;
					// Clamped to Length - 2 so GetPosition can always read Targets[index + 1].
					int offset = Mathf.Clamp(Mathf.FloorToInt(cycleCompletion), 0, Targets.Length - 2);

					//==========[ POSITIONING ]==========
					finalPosition = GetPosition(offset, Easing.PowerInOut(0, 1, 3, Mathf.Clamp01(cycleCompletion - offset)));

					// Simulating push-pull effect.
					press = Easing.PowerOut(0, 1, 2, Mathf.Clamp01(((cycle / 2f) - Mathf.Abs(cycleTime - cycle / 2f)) / 0.4f));

					// Sprite offset
					spriteOffset.y = Mathf.Lerp(10, 0, press);

					// Sprite sorting
					press = Mathf.Lerp(-0.3f, 0.7f, press);

					//==========[ TRANSITION ]==========
					// Better targetting animation.
					alphaTime *= Mathf.Clamp01(((cycle / 2f) - Mathf.Abs(cycleTime - cycle / 2f)) / 0.2f);
					break;
				}
			//===========
			// Stop Animation.
			case Actions.Stop:
				{
					// Stop leaves finalPosition at zero, so the hand stays still while it fades.
					alphaTime = 0;
					break;
				}
		}

		//==========
		// Camera disappear detector.
		if (Targets != null && Targets.Length > 0 && Targets[0] is Entity)
		{
			// Entity targets are projected through the main camera; hide the hand when that camera
			// is gone or disabled.
			Camera camera = Camera.main;
			if (camera == null || !camera.isActiveAndEnabled)
			{
				alphaTime = 0;
			}
		}

		//==========[ ANGLE ]==========
		// Finalising position.
		Canvas canvas = Hand.GetComponentInParent<Canvas>();
		// This canvas also needs a worldCamera, since the screen point is turned back into a world
		// point through it.
		Camera worldCamera = canvas.worldCamera;
		Vector3 finalPos = finalPosition == Vector2.zero
			? Hand.position
			: worldCamera.ScreenPointToRay(finalPosition).ProjectTo(Vector3.forward, 10f);
		// The first child holds the visible sprite; the hand must have at least one child.
		Transform spriteTr = Hand.transform.GetChild(0);

		//==========[ FOLLOW ]==========
		if (time >= 0)
		{
			// Calculating the target direction.
			Vector3 offset = (Hand.position - finalPos).normalized * 0.5f;
			// Arrives from 0.5 units back along the approach direction and settles over the first
			// 0.5 s.
			finalPos += offset * Easing.PowerOut(1, 0, 2, Mathf2.Unlerp(0f, 0.5f, time));

			// Resetting sprite rotation.
			spriteTr.localRotation = desiredRotation;

			// Applying sprite position.
			spriteTr.localPosition = spriteOffset.Z(spriteTr.localPosition.z);
			spriteTr.localScale = Vector3.one / (1f + press * 0.5f);
		}

		//==========[ LEAVE ]==========
		else
		{
			// Calculating ease.
			float t = 1f + time / 0.3f;

			// Fading touch.
			alphaTime = Mathf.Lerp(1, 0, t);

			// Offsetting position.
			if (fromPosition != Vector3.zero)
			{
				// Moves at most 0.5 units from where the previous action left off toward the new
				// target during the 0.3 s fade.
				float timeCmp = Easing.PowerIn(0, 1, 2, t);
				Vector3 endOffset = (finalPos - fromPosition).normalized * 0.5f;
				finalPos = fromPosition + endOffset * timeCmp;
			}

			// Sprite position.
			float easeIn = Easing.StatefulPowerInOut(t, Time.deltaTime / 0.3f, 1f, 2f);
			spriteTr.localScale = Vector3.Lerp(spriteTr.localScale, Vector3.one, easeIn);
			spriteTr.localPosition = Vector3.Lerp(spriteTr.localPosition, spriteOffset.Z(spriteTr.localPosition.z), easeIn);

		}

		//==========[ UPDATING ]==========
		// Updating alpha channel.
		if (HandSprite != null)
		{
			Color c = HandSprite.color;
			c.a = alphaTime;
			HandSprite.color = c;
			// Disabling at zero alpha stops a transparent image from catching raycasts or drawing.
			HandSprite.enabled = c.a > 0;
		}

		// Setting position.
		Hand.position = finalPos;
	}

	//==========[ STRUCTURES ]==========
	/// <summary>
	/// The actions the hand pointer can perform.
	/// </summary>
	public enum Actions
	{
		/// <summary>
		/// Presses on a single target.
		/// </summary>
		Press,

		/// <summary>
		/// Drag around n targets.
		/// </summary>
		Drag,

		/// <summary>
		/// Stop any current action.
		/// </summary>
		Stop
	}
}
