public static partial class ISerializedItemExt
{
	/// <summary>
	/// Extension on ISerializedItemChar arrays; the body is empty, so calls do nothing.
	/// </summary>
	public static void CheckDuplicatesChar<T>(this T[] items)
		where T : ISerializedItemChar
	{
	}
}
