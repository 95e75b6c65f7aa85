/// <summary>
/// A one-method callback that receives the Performance on an interaction's hover.
/// </summary>
public interface IInteractionHover
{
	void HoverInteraction(Performance performance);
}
