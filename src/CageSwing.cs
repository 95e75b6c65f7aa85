/*
 * Rocks the object about horizontal axes with decaying oscillations layered on the rotation it had
 * in Awake. Each BeginSwing call adds one oscillation, and Update combines the live ones and drops
 * those older than SwingDuration.
 */
using System.Collections.Generic;
using UnityEngine;

public class CageSwing : MonoBehaviour {
	public float PreferredAngle = 90;
	public float AngleRandom = 30;
	public float SwingIntensity = 15;
	public float SwingDuration = 3;

	private Quaternion initialRotation;
	private List<Instance> instances = new List<Instance>();

	private struct Instance {
		public float Time;
		public float Intensity;
	}

	[ContextMenu("Begin rotation")]
	public void BeginSwing(float intensity = 1) {
		instances.Add(new Instance() {
			Time = Time.time,
			Intensity = intensity
		});
	}

	public void Awake() {
		initialRotation = transform.rotation;
	}

	public void Update() {
		var rot = Quaternion.identity;
		for (int i = 0; i < instances.Count; i++) {
			var ins = instances[i];

			float elapsed = Time.time - ins.Time;
			// Strength falls from 1 at start to 0 at SwingDuration; 1.5 s into a 3 s swing with
			// SwingIntensity 15 and intensity 1, the amplitude is 7.5 degrees.
			float str = Mathf.InverseLerp(SwingDuration, 0, elapsed);
			if (str == 0) {
				instances.RemoveAt(i--);
				continue;

			}

			str = str * SwingIntensity * ins.Intensity;
			// Ensure the rotation initially picks up speed
			str *= Mathf.InverseLerp(0, .1f, elapsed);

			// The start time picks the axis, within AngleRandom degrees of PreferredAngle.
			float a = (Mathf.Sin(ins.Time * 5) * AngleRandom + PreferredAngle) * Mathf.Deg2Rad;
			var axis = new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a));

			// Rotations from overlapping swings are multiplied together.
			rot *= Quaternion.AngleAxis(Mathf.Cos(elapsed * 9) * str, axis);
		}

		transform.rotation = rot * initialRotation;
	}

	public void OnDrawGizmosSelected() {
		float a = PreferredAngle * Mathf.Deg2Rad;
		var axis = new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a));
		Gizmos.DrawLine(transform.position, transform.position + axis);
	}
}
