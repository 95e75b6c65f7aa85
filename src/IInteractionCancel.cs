/// <summary>
/// A one-method callback that receives the Performance when an interaction is cancelled.
/// </summary>
public interface IInteractionCancel
{
	void CancelInteraction(Performance performance);
}
