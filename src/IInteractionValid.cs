/// <summary>
/// Lets a behaviour veto its interactions while it is active and enabled.
/// </summary>
public interface IInteractionValid
{
	bool IsInteractionValid { get; }
}
