/*
 * Returns a copy of a colour with only its alpha changed; Color is a struct, so the caller's own
 * value is untouched.
 */
using UnityEngine;


public static class ColorExt
{
	public static Color SetA(this Color c, float a)
	{
		c.a = a;
		return c;
	}
}
