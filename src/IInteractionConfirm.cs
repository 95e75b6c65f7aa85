/// <summary>
/// A one-method callback that receives the Performance when an interaction is confirmed.
/// </summary>
public interface IInteractionConfirm
{
	void ConfirmInteraction(Performance performance);
}
