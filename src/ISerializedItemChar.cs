/// <summary>
/// An item saved under a one-letter slot (FileId), as SerializerNotable stores it.
/// </summary>
public interface ISerializedItemChar
{
	bool Serialize(Serializer serializer);

	char FileId { get; }
}
