/*
 * Plays a one-shot door animation timed from Activate. Over 0.7 s the door pivots slide in
 * opposite directions on an eased curve while the dim overlay fades in, the doors wobble until 1.0
 * s, and IsComplete turns true after 1.4 s.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMaxed : MonoBehaviour {

	private float activationTime = -1.0f;

	// Adjustable
	public RectTransform[] Doors;
	public Image Dim;

	public float TimeSinceActivation {
		get { return activationTime != -1.0f ? Time.time - activationTime : -1.0f; }
	}

	public bool IsComplete {
		get { return TimeSinceActivation > 1.4f; }
	}

	// Events
	public void LateUpdate() {
		// Animate
		float t = Easing.PowerIn(0.0f, 1.0f, 2.0f, Mathf.InverseLerp(0.0f, 0.7f, TimeSinceActivation));
		float t2 = Mathf.InverseLerp(0.7f, 1.0f, TimeSinceActivation);
		for ( int i = 0; i < Doors.Length; i++ ) {
			RectTransform rt = Doors[i];
			Vector2 p = rt.pivot;
			// Door 0 moves its pivot from 1 to 0 and every other door from 0 to 1. The tilt
			// bounces, 7 or -5 degrees at most, and dies out as t2 reaches 1.
			p.x = i != 0 ? Mathf.Lerp(0.0f, 1.0f, t) : Mathf.Lerp(1.0f, 0.0f, t);
			rt.pivot = p;
			rt.localRotation = Quaternion.AngleAxis((i != 0 ? -5 : 7) * Mathf.Abs(Mathf.Sin(t2 * 5.0f)) * (1.0f - t2), Vector3.forward);

		}
		if ( Dim != null ) {
			Dim.gameObject.SetActive(TimeSinceActivation>0.0f);
			Dim.color = Dim.color.SetA(t*0.9f);
		}
	}

	[ContextMenu("Activte")]
	public void Activate() {
		this.activationTime = Time.time;
	}

    public Vector2 GetParentPivotOffset() {
		// Returns zero before 0.7 s, because t is clamped to 0 and sin(0) is 0.
		float t = Mathf.InverseLerp(0.7f, 1.4f, TimeSinceActivation);
		return new Vector2(0.007f * Mathf.Sin(t * 35.0f) * (1.0f - t), 0.0f);
    }

}
