/// <summary>
/// Only notable items are written by SerializerNotable.
/// </summary>
public interface ISerializedItemNotable
{
	bool IsNotable { get; }
}
