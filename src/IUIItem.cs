/// <summary>
/// An entry of a UI list, shown for one source item: UIListItems clones the template with Create
/// and binds each clone with Initialise, then matches entries to the source by Item.
/// </summary>
/// <typeparam name="T">The type of the UI item.</typeparam>
/// <typeparam name="S">The type of the source item.</typeparam>
public interface IUIItem<T, S> {

	S Item { get; }

	/// <summary>
	/// A clone of this item beside it.
	/// </summary>
	T Create();

	void Initialise(S item);
}
