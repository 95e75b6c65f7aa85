/// <summary>
/// A one-method callback that receives the Performance when an interaction begins.
/// </summary>
public interface IInteractionBegin
{
	void BeginInteraction(Performance performance);
}
