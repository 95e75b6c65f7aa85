/// <summary>
/// A one-method callback that receives the Performance when an interaction ends.
/// </summary>
public interface IInteractionEnd
{
	void EndInteraction(Performance performance);
}
