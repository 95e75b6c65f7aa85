using UnityEngine;


public static class Mathf2
{
	/// <summary>
	/// Inverse of Lerp, clamped to 0..1 like Mathf.InverseLerp; a may be above b. When a equals b
	/// it is a step, 1 from v = a on: a ramp of no length is done at once (a display modifier or a
	/// fade with duration 0).
	/// </summary>
	public static float Unlerp(float a, float b, float v)
	{
		return a != b ? Mathf.Clamp01((v - a) / (b - a)) : (v >= a ? 1f : 0f);
	}
}
