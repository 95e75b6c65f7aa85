using UnityEngine;


public static class RectEx
{
	// Normalised positions are not clamped: values outside 0..1 land outside the rect.

	public static Vector2 Lerp(this Rect rect, Vector2 t)
	{
		return Lerp(rect, t.x, t.y);
	}

	public static Vector2 Lerp(this Rect rect, float tx, float ty)
	{
		return new Vector2(rect.x + rect.width * tx, rect.y + rect.height * ty);
	}

	/// <summary>
	/// Normalised position of p within the rect; the inverse of Lerp.
	/// </summary>
	public static Vector2 Unlerp(this Rect rect, Vector2 p)
	{
		return new Vector2((p.x - rect.x) / rect.width, (p.y - rect.y) / rect.height);
	}

	public static Rect Lerp(Rect a, Rect b, float t)
	{
		t = Mathf.Clamp01(t);
		return new Rect(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t,
			a.width + (b.width - a.width) * t, a.height + (b.height - a.height) * t);
	}

	/// <summary>
	/// Sums position and size, so weighted rects added together make their blend.
	/// </summary>
	public static Rect Add(Rect a, Rect b)
	{
		return new Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height);
	}

	/// <summary>
	/// The part of the rect between the normalised corners (x0, y0) and (x1, y1).
	/// </summary>
	public static Rect MinMaxNormalised(Rect rect, float x0, float y0, float x1, float y1)
	{
		Vector2 min = rect.Lerp(x0, y0);
		Vector2 max = rect.Lerp(x1, y1);
		return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
	}
}
