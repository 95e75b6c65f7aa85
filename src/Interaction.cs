/*
 * Describes one interaction a behaviour can take: its click, button, drag and hold conditions,
 * precedence and interruptibility.
 */
using UnityEngine;

[System.Serializable]
public class Interaction
{
	public MonoBehaviour Behaviour;
	public int RequiredClicks;
	public int RequiredButton = -1;
	public RequiredTypes Drag;
	public RequiredTypes Hold;
	public float Precedence;
	public bool Interruptible;

	/// <summary>
	/// True only when the behaviour exists and is active and enabled, and, if it implements
	/// IInteractionValid, reports the interaction as valid.
	/// </summary>
	public bool Enabled { get
		{ return Behaviour != null && Behaviour.isActiveAndEnabled &&
				(!(Behaviour is IInteractionValid) || ((IInteractionValid)Behaviour).IsInteractionValid); }}

	public enum RequiredTypes { Ignore, Yes, No }
}
