/*
 * A tappable merchant that toggles the offers tab and plays a sound, refusing the tap while that
 * tab is unavailable.
 */
using UnityEngine;

public class EMerchant : Entity
{
	public AudioSourceRandomizer Sound_Tap;
	public EMerchant()
	{
		EnableTapInteract();
	}

	public override bool NotifyTapped(Ray ray)
	{
		if (!Game.WorldUI.TAB_Offers.IsAvailable)
			return false;
		
		Game.WorldUI.TAB_Offers.ToggleSelf();
		
		Sound_Tap.PlayOrNull();
		return base.NotifyTapped(ray);
	}
}
