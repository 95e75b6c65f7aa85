/// <summary>
/// Items checked by ISerializdExt2.CheckDuplicates.
/// </summary>
public interface ISerializedItem
{
}
