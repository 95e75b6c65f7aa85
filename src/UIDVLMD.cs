using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// A developer-exclusive UI panel.
/// </summary>
public class UIDVLMD : MonoBehaviour
{
	//==========[ INSPECTOR VARIABLES ]==========
	/// <summary>
	/// Displays the FPS counter.
	/// </summary>
	public Text TXT_FPSCounter;

	/// <summary>
	/// Toggles whether ads are enabled or not.
	/// </summary>
	public Toggle TGL_AdsEnable;

	/// <summary>
	/// Toggle whether fast-forwarding is enabled.
	/// </summary>
	public Toggle TGL_FFwd;

	// FPS Counter.
	List<float> frameTimes = new List<float>();

	//==========[ METHODS ]==========
	/// <summary>
	/// Executed whenever the UI element is loaded into the game.
	/// </summary>
	public void OnEnable()
	{
		// The toggle mirrors the rewarded-ads flag, not the banner ads setting.
		var ads = Singleton<Scene>.Instance.AdvertManager;

		// Updating ad controllers.
		if (TGL_AdsEnable != null)
		{
			TGL_AdsEnable.isOn = ads.EnableReward;
		}
	}

	/// <summary>
	/// Updates the FPS counter (appropriately).
	/// </summary>
	public void Update()
	{
		// Recording the delta
		if (frameTimes.Count >= 30) frameTimes.RemoveAt(0);
		// Holds up to the last 30 timestamps and uses unscaled time, so fast-forward does not skew
		// the reading.
		frameTimes.Add(Time.realtimeSinceStartup);

		// Calculating the FPS.
		float fps = (frameTimes.Count - 1) / (frameTimes[frameTimes.Count - 1] - frameTimes[0]);

		// Reporting the FPS.
		this.TXT_FPSCounter.text = fps.ToString("0.0") + " fps";
	}
	
	/// <summary>
	/// Updates whether ads are enabled or not.
	/// </summary>
	public void SetAdsEnabled(bool value)
	{
		var ads = Singleton<Scene>.Instance.AdvertManager;

		// Updating ads.
		ads.EnableReward = value;
	}

	/// <summary>
	/// Updates whether the game should fast forward or not.
	/// </summary>
	public void SetFFwd(bool value)
	{
		// Fast-forward runs at ten times normal speed and also speeds up animations driven by
		// Time.time.
		Time.timeScale = value ? 10 : 1;
	}

	/// <summary>
	/// Forces an increase in the Standard Currency.
	/// </summary>
	public void GiveScraps()
	{
		// Brings the total up to at least 1000, or adds half the current amount if it is already
		// there.
		GiveResource(Currency.Standard, 1000);
	}

	/// <summary>
	/// Forces an increase in the Premium Currency.
	/// </summary>
	public void GiveGems()
	{
		GiveResource(Currency.Premium, 10);
	}

	/// <summary>
	/// Forces an increase in the Prestige Currency.
	/// </summary>
	public void GiveSouls()
	{
		GiveResource(Currency.Prestige, 100);
	}
	
	/// <summary>
	/// Spawns a particular tower to the designated tile.
	/// </summary>
	public void SpawnTower(int id)
	{
		// Forcefully spawning a tower.
		Singleton<Game>.Instance.ForceSpawnTower(id);
	}

	/// <summary>
	/// Hides the UI.
	/// </summary>
	public void Close()
	{
		var scn = Singleton<Scene>.Instance;

		// Turning off developer mode.
		scn.Settings.SetDeveloperMode(false);
	}

	//==========
	/// <summary>
	/// Brings a resource close to a designated amount.
	/// </summary>
	/// <param name="currency">The currency to lerp.</param>
	/// <param name="min">The expect minimum amount.</param>
	void GiveResource(Currency currency, float min)
	{
		Game game = Singleton<Game>.Instance;
		var res = Singleton<Game>.Instance.GetResource(currency);

		// Below the minimum, the full minimum is delivered as an addition rather than topping up
		// to it, e.g. 300 becomes 1300.
		if (res.Amount < min)
		{
			game.Deliver(new ResourceSet(currency, min), true);
		}
		else
		{
			game.Deliver(new ResourceSet(currency, res.Amount * 5f / 10f), true);
		}
	}
}
