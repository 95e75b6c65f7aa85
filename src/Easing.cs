using UnityEngine;


public static class Easing
{
	// The curve eases take t from 0 to 1 and return from at 0 and to at 1; t is clamped to 0..1,
	// except that Bounce carries on below 0 along its first arc.

	public static float PowerIn(float from, float to, float power, float t)
	{
		return from + (to - from) * Mathf.Pow(Mathf.Clamp01(t), power);
	}

	public static float PowerOut(float from, float to, float power, float t)
	{
		return from + (to - from) * (1f - Mathf.Pow(1f - Mathf.Clamp01(t), power));
	}

	public static float PowerInOut(float from, float to, float power, float t)
	{
		return from + (to - from) * PowerInOutN(Mathf.Clamp01(t), power);
	}

	private static float PowerInOutN(float t, float power)
	{
		return t < 0.5f ? 0.5f * Mathf.Pow(2f * t, power) : 1f - 0.5f * Mathf.Pow(2f - 2f * t, power);
	}

	/// <summary>
	/// Backs away from 'to' before it sets off; overshoot is the strength of the back swing (0 gives
	/// a plain cubic).
	/// </summary>
	public static float BackIn(float from, float to, float overshoot, float t)
	{
		t = Mathf.Clamp01(t);
		return from + (to - from) * t * t * ((overshoot + 1f) * t - overshoot);
	}

	/// <summary>
	/// Passes 'to' and swings back onto it; the mirror of BackIn.
	/// </summary>
	public static float BackOut(float from, float to, float overshoot, float t)
	{
		t = Mathf.Clamp01(t) - 1f;
		return from + (to - from) * (1f + t * t * ((overshoot + 1f) * t + overshoot));
	}

	/// <summary>
	/// Falls onto 'to' and bounces three times, each bounce a quarter of the height of the last.
	/// Below t = 0 the first arc is mirrored, so t = -1/2.75 starts at 'to' and rises to 'from' at
	/// t = 0.
	/// </summary>
	public static float Bounce(float from, float to, float t)
	{
		return Bounce2(from, to, 3, 2f, t, 0.25f);
	}

	/// <summary>
	/// Falls onto 'to' along a power curve, then makes the given number of bounces; each bounce
	/// reaches decay times the height of the one before, measured back toward 'from', and lasts
	/// in proportion to its height to the power 1 / power.
	/// </summary>
	public static float Bounce2(float from, float to, int bounces, float power, float t, float decay)
	{
		// The first fall takes one unit of time and each bounce up and down twice its half-width.
		float total = 1f;
		float height = 1f;
		for (int i = 0; i < bounces; i++)
		{
			height *= decay;
			total += 2f * Mathf.Pow(height, 1f / power);
		}

		float u = Mathf.Min(t, 1f) * total;
		if (u < 1f)
		{
			// Beyond the first arc's start the curve would turn back; it is held there.
			return from + (to - from) * Mathf.Pow(Mathf.Min(Mathf.Abs(u), 1f), power);
		}

		u -= 1f;
		height = 1f;
		for (int i = 0; i < bounces; i++)
		{
			height *= decay;
			float halfWidth = Mathf.Pow(height, 1f / power);
			if (u < 2f * halfWidth)
			{
				float n = 1f - height + height * Mathf.Pow(Mathf.Abs(u - halfWidth) / halfWidth, power);
				return from + (to - from) * n;
			}
			u -= 2f * halfWidth;
		}
		return to;
	}

	/// <summary>
	/// Springs onto 'to' and wobbles about it: a turns of a cosine, damped by (1 - t)^b, so it
	/// overshoots more for larger a and smaller b and settles exactly at t = 1.
	/// </summary>
	public static float BubbleEase(float from, float to, float a, float b, float t)
	{
		t = Mathf.Clamp01(t);
		return to + (from - to) * Mathf.Pow(1f - t, b) * Mathf.Cos(2f * Mathf.PI * a * t);
	}

	/// <summary>
	/// Power-out ease of power b with a single swell: it rises about a past 'to' (as a fraction of
	/// the distance) around the middle and settles exactly at t = 1.
	/// </summary>
	public static float BubbleEase2(float from, float to, float a, float b, float t)
	{
		t = Mathf.Clamp01(t);
		return from + (to - from) * (1f - Mathf.Pow(1f - t, b) + a * Mathf.Sin(Mathf.PI * t));
	}

	/// <summary>
	/// Eases current toward target for one frame and lands exactly on it. The distance left, to the
	/// power 1 / power, shrinks by rate each call, so a distance of 1 is covered when the rates
	/// add up to 1, and the approach slows along a power curve. Within snap of the target the
	/// value lands on it at once.
	/// </summary>
	public static float PowerEase(float current, float target, float power, float rate, float snap = 0f)
	{
		float distance = Mathf.Abs(target - current);
		float left = Mathf.Pow(distance, 1f / power) - rate;
		if (distance <= snap || left <= 0f)
		{
			return target;
		}
		left = Mathf.Pow(left, power);
		return current < target ? target - left : target + left;
	}

	/// <summary>
	/// Moves current toward target by at most step.
	/// </summary>
	public static float ConstantRate(float current, float target, float step)
	{
		if (Mathf.Abs(target - current) <= step)
		{
			return target;
		}
		return current < target ? current + step : current - step;
	}

	// The Stateful eases give the factor f for this frame such that x = Lerp(x, target, f), done
	// each frame, follows the curve from where x stood at time 0 to target over duration. time is
	// the time since the ease began, deltaTime this frame's step; f is 1 once time >= duration.

	public static float StatefulPowerIn(float time, float deltaTime, float duration = 1f, float strength = 2f)
	{
		return MakeStateful(
			PowerIn(0f, 1f, strength, (time - deltaTime) / duration),
			PowerIn(0f, 1f, strength, time / duration));
	}

	public static float StatefulPowerOut(float time, float deltaTime, float duration = 1f, float strength = 2f)
	{
		return MakeStateful(
			PowerOut(0f, 1f, strength, (time - deltaTime) / duration),
			PowerOut(0f, 1f, strength, time / duration));
	}

	public static float StatefulPowerInOut(float time, float deltaTime, float duration = 1f, float strength = 2f)
	{
		return MakeStateful(
			PowerInOut(0f, 1f, strength, (time - deltaTime) / duration),
			PowerInOut(0f, 1f, strength, time / duration));
	}

	/// <summary>
	/// Turns last frame's and this frame's values of a 0-to-1 curve into this frame's lerp factor:
	/// the share of the distance still left that the curve covers this frame.
	/// </summary>
	public static float MakeStateful(float previous, float current)
	{
		if (current >= 1f || previous == 1f)
		{
			return 1f;
		}
		return (current - previous) / (1f - previous);
	}
}
