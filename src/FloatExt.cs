public static class FloatExt
{
	/// <summary>
	/// Adds delta and keeps the result within [min, max], except that it may overshoot either end
	/// by less than 1 / softness: the further past the end, the less a push moves it. The overshoot
	/// a value already carries is undone before delta is added, so pushing back by the same delta
	/// returns to the same place.
	/// </summary>
	public static float SoftClamp(this float value, float delta, float min, float max, float softness)
	{
		// Back from soft form: an overshoot s was stored for a raw overshoot s / (1 - softness * s).
		if (value > max)
		{
			value = max + (value - max) / (1f - softness * (value - max));
		}
		else if (value < min)
		{
			value = min - (min - value) / (1f - softness * (min - value));
		}

		value += delta;

		// A raw overshoot e is stored as e / (1 + softness * e), which stays below 1 / softness.
		if (value > max)
		{
			return max + (value - max) / (1f + softness * (value - max));
		}
		if (value < min)
		{
			return min - (min - value) / (1f + softness * (min - value));
		}
		return value;
	}
}
