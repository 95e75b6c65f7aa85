using UnityEngine;


public static class ArrayExt
{
	public static T SelectRandom<T>(this T[] array)
	{
		return array[Random.Range(0, array.Length)];
	}

	/// <summary>
	/// Picks from the indices min to max - 1; max itself is never chosen.
	/// </summary>
	public static T SelectRandom<T>(this T[] array, int min, int max)
	{
		return array[Random.Range(min, max)];
	}

	/// <summary>
	/// Index of the first element equal to value, or -1.
	/// </summary>
	public static int IndexOf<T>(T[] array, T value)
	{
		return System.Array.IndexOf(array, value);
	}
}
