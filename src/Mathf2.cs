using UnityEngine;


public static class Mathf2
{
	/// <summary>
	/// Inverse of Lerp, clamped to 0..1 like Mathf.InverseLerp; a may be above b. Gives 0 when a
	/// equals b.
	/// </summary>
	public static float Unlerp(float a, float b, float v)
	{
		return a != b ? Mathf.Clamp01((v - a) / (b - a)) : 0f;
	}
}
