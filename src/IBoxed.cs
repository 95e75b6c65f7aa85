/// <summary>
/// Exposes one read-only value of type T to its holder.
/// </summary>
public interface IBoxed<T>
{
	T Value { get; }
}
