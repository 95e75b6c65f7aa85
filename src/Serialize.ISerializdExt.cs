public static class ISerializdExt
{
	/// <summary>
	/// For arrays whose items carry a char FileId slot.
	/// </summary>
	public static void CheckDuplicatesChar<T>(this T[] items)
		where T : ISerializedItemChar
	{
	}
}
