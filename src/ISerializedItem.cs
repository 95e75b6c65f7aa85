/// <summary>
/// Items checked by ISerializedItemExt.CheckDuplicates.
/// </summary>
public interface ISerializedItem
{
}
