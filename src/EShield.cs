/*
 * A tappable shield entity that toggles the tavern prestige tab: tapping sends the tab back when
 * it is active, otherwise initialises it with this shield and navigates to it.
 */
using UnityEngine;

public class EShield : Entity
{
	public MeshRenderer Renderer;

	public EShield()
	{
		EnableTapInteract();
	}

	public Material SharedMaterial
	{
		get { return Renderer.sharedMaterial; }
		set { Renderer.sharedMaterial = value; }
	}

	public override bool NotifyTapped(Ray ray)
	{
		var tavPrestige = Game.Instance.GameUI.TavernUI.TAB_Prestige;

		if (tavPrestige.IsActive)
		{
			tavPrestige.SendBack();
		}
		else
		{
			tavPrestige.Initialise(this);
			tavPrestige.NavigateToSelf();
		}
		
		return true;
	}

	[ContextMenu("Pull")]
	public void Editor_Pull()
	{
		Renderer = GetComponent<MeshRenderer>();
	}
}
