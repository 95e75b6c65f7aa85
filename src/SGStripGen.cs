/*
 * Keeps a band of strip instances around the X axis ahead of a given angle. RequireStrips destroys
 * strips that have fallen behind, then adds strips in 30-degree steps up to Length degrees past
 * the start. Each new strip's Exit is matched to the previous strip's Entry when a match exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class SGStripGen : MonoBehaviour
{
	public float Offset = 90;
	public float Length = 90 * 2;
	public SGStrip[] StripTypes;

	private List<SGStrip> strips = new List<SGStrip>();

	public void Awake()
	{
		for (int i = 0; i < StripTypes.Length; i++)
			StripTypes[i].gameObject.SetActive(false);
	}

	public void RequireStrips(float ang)
	{
		// Offset is in degrees and the angle in radians; the band starts 0.2 rad ahead of it.
		ang += Offset * Mathf.Deg2Rad;
		float min = ang + 0.2f;
		float max = min + Mathf.Deg2Rad * Length;
		for (int i = 0; i < strips.Count; i++)
		{
			var strip = strips[i];
			float sang = SGStripGen.GetAngle(strip.transform.localRotation);
			// The difference is wrapped into [0, 2π); below π the strip is still ahead, so culling
			// stops at the first such strip.
			float rep = Mathf.Repeat(sang - ang, Mathf.PI * 2);
			if (rep < Mathf.PI)
			{
				min = Mathf.Repeat(sang - ang, Mathf.PI * 2) + ang;
				break;
			}

			Destroy(strip.gameObject);
			strips.RemoveAt(i--);
		}

		// One 30-degree slot is skipped per kept strip, so new strips continue after the last one.
		for (int i = 0; i < strips.Count; i++)
			min += 30 * Mathf.Deg2Rad;

		for (; min < max; min += 30 * Mathf.Deg2Rad)
		{
			var stripType = GetRandomStrip(strips.Count <= 0 ? null : strips[strips.Count - 1].Entry);
			var inst = UnityExt.Instantiate(stripType, stripType.transform.parent, true, true);
			inst.Initialise(UnityEngine.Random.Range(0, int.MaxValue));
			inst.transform.localRotation = Quaternion.AngleAxis(min * Mathf.Rad2Deg, Vector3.right);
			strips.Add(inst);
		}
	}

	private SGStrip GetRandomStrip(string join)
	{
		SGStrip strip = null;
		if (join != null)
		{
			int count = 0;
			for (int i = 0; i < StripTypes.Length; i++)
			{
				var test = StripTypes[i];
				if (test.Exit != join)
					continue;

				count++;
				// Range(0, count) is 0 with chance 1/count, so each matching type ends up equally
				// likely.
				if (UnityEngine.Random.Range(0, count) < 1)
					strip = test;
			}
		}

		// Falls back to any type when there is no previous strip or no type matches it.
		if (strip == null)
			strip = StripTypes.SelectRandom();
		return strip;
	}

	public static float GetAngle(Quaternion rot)
	{
		// Angle of the rotated up vector in the Y–Z plane, i.e. rotation about X.
		var vec = rot * Vector3.up;
		return Mathf.Atan2(vec.z, vec.y);
	}
}
