public static partial class ISerializedItemExt
{
    /// <summary>
    /// Extension on ISerializedItem arrays; the body is empty, so calls do nothing.
    /// </summary>
    public static void CheckDuplicates<T>(this T[] items)
        where T : ISerializedItem
    {
    }
}
