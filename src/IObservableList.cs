/// <summary>
/// The items from start to start + deleted - 1 are replaced by added items. OnSplicing fires before
/// the change, while deleted items can still be read; OnSpliced fires after it.
/// </summary>
public delegate void SpliceCallback(IObservableList container, int start, int deleted, int added);

/// <summary>
/// Untyped view of an observable list for listeners that do not know its item type.
/// </summary>
public interface IObservableList
{
	object At(int index);

	event SpliceCallback OnSplicing;
	event SpliceCallback OnSpliced;
}
