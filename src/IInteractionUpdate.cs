/// <summary>
/// A one-method callback that receives the Performance on an interaction's update.
/// </summary>
public interface IInteractionUpdate
{
	void UpdateInteraction(Performance performance);
}
